namespace PowerMeterApp.Tests
{
    using System.Reflection;
    using System.Windows.Forms;
    using AxMSFlexGridLib;
    using Xunit;

    public class GridEntryTests
    {
        private static void Type(AxMSFlexGrid grid, string keys)
        {
            MethodInfo onKeyPress = typeof(Control).GetMethod("OnKeyPress", BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (char key in keys)
            {
                onKeyPress.Invoke(grid, new object[] { new KeyPressEventArgs(key) });
            }
        }

        private static void KeyDown(AxMSFlexGrid grid, Keys key)
        {
            MethodInfo onKeyDown = typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic);
            onKeyDown.Invoke(grid, new object[] { new KeyEventArgs(key) });
        }

        [Fact]
        public void KeysBuildTheCellTextAndEnterMovesDown()
        {
            using (MainForm main = new MainForm(99))
            using (OffsetEntryForm offsetForm = StartTests.OpenOffsetTable(main))
            {
                AxMSFlexGrid grid = StartTests.Grid(offsetForm);
                string sep = MainForm.DECIMAL_SEPERATOR;
                string otherSep = sep == "." ? "," : ".";

                // One separator and one minus at most; the other separator and letters are ignored.
                Type(grid, "1" + sep + "5" + sep + otherSep + "a--");
                Assert.Equal("1" + sep + "5-", grid.Text);

                Type(grid, "\b\b");
                Assert.Equal("1" + sep, grid.Text);

                Type(grid, "\r");
                Assert.Equal(2, grid.Row);
                Type(grid, "42");
                Assert.Equal("42", grid.Text);
                Assert.Equal("1" + sep, StartTests.Cell(grid, 1, 1));

                grid.Row = 2;
                KeyDown(grid, Keys.Delete);
                Assert.Equal("", grid.Text);

                // Enter stops at the last row.
                grid.Row = 15;
                Type(grid, "\r");
                Assert.Equal(15, grid.Row);
            }
        }
    }
}
