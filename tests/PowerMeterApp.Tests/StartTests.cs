/*
 * Opens MainForm with no sensor present and checks its status bar and the offset table screen it
 * opens from the File menu. The helpers here find that screen, its single grid and a cell's text,
 * and SensorTests uses them as well.
 */
namespace PowerMeterApp.Tests
{
    using System.Linq;
    using System.Windows.Forms;
    using AxMSFlexGridLib;
    using Xunit;

    public class StartTests
    {
        // The offset screen the main form opens from File > Offset Table...
        internal static OffsetEntryForm OpenOffsetTable(MainForm main)
        {
            // Second item of the first menu. Single throws when no OffsetEntryForm is open or when
            // one left open by another test is still there.
            main.Menu.MenuItems[0].MenuItems[1].PerformClick();
            return Application.OpenForms.OfType<OffsetEntryForm>().Single();
        }

        internal static AxMSFlexGrid Grid(Form form)
        {
            // Expects exactly one GroupBox that holds exactly one grid.
            return form.Controls.OfType<GroupBox>().Single().Controls.OfType<AxMSFlexGrid>().Single();
        }

        internal static string Cell(AxMSFlexGrid grid, int row, int col)
        {
            // Setting Row and Col moves the grid's current cell, so reading a cell leaves the grid
            // positioned there.
            grid.Row = row;
            grid.Col = col;
            return grid.Text;
        }

        [Fact]
        public void StartWithoutSensorSaysSoAndOpensTheOffsetGrid()
        {
            using (MainForm main = new MainForm(99))
            using (OffsetEntryForm offsetForm = OpenOffsetTable(main))
            {
                Assert.Equal("No sensor answered on COM99.", main.Controls.OfType<StatusBar>().Single().Text);

                AxMSFlexGrid grid = Grid(offsetForm);
                Assert.True(offsetForm.Visible);
                // One header row plus 15 numbered rows, and a row-number column before frequency
                // and offset.
                Assert.Equal(16, grid.Rows);
                Assert.Equal(3, grid.Cols);
                Assert.Equal("Frequency(GHz)", Cell(grid, 0, 1));
                Assert.Equal("Offset(dB)", Cell(grid, 0, 2));
                for (int i = 1; i <= 15; i++)
                {
                    Assert.Equal(i.ToString(), Cell(grid, i, 0));
                }
            }
        }
    }
}
