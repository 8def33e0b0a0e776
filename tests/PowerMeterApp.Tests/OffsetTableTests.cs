namespace PowerMeterApp.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Forms;
    using AxMSFlexGridLib;
    using Xunit;

    public class OffsetTableTests
    {
        private static readonly string Sep = MainForm.DECIMAL_SEPERATOR;
        // The offset files' type follows the separator.
        private static readonly string Ext = Sep == "," ? ".xls" : ".csv";

        internal static USBSensor Sensor(MainForm main)
        {
            return (USBSensor)typeof(MainForm).GetField("Sensor", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(main);
        }

        internal static void SetCell(AxMSFlexGrid grid, int row, int col, string text)
        {
            grid.Row = row;
            grid.Col = col;
            grid.Text = text;
        }

        private static void Click(Form form, string button)
        {
            form.Controls.OfType<Control>().Concat(form.Controls.OfType<GroupBox>().Single().Controls.OfType<Control>())
                .OfType<Button>().Single(b => b.Text == button).PerformClick();
        }

        private static MenuItem FileMenu(Form form, string item)
        {
            return form.Menu.MenuItems[0].MenuItems.Cast<MenuItem>().Single(m => m.Text.Replace("&", "") == item);
        }

        // Runs the action while a timer on this thread answers the modal windows it opens: a file
        // dialog gets the path and its Open or Save button, a message box is closed. Returns the
        // messages shown.
        internal static List<string> Answer(Action action, string path = null)
        {
            List<string> messages = new List<string>();
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().ToList())
                    {
                        if (box.GetType().Name.Contains("MessageBox"))
                        {
                            messages.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box));
                            box.Close();
                        }
                        else if (box.GetType().Name == "DialogForm" && path != null)
                        {
                            box.Controls.OfType<ComboBox>().Single(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                            path = null;
                            // Clicked after this tick, so that the timer can tick again for what the click shows.
                            box.BeginInvoke((Action)((Button)box.AcceptButton).PerformClick);
                        }
                    }
                };
                timer.Start();
                action();
            }
            return messages;
        }

        [Fact]
        public void ApplyStoresTheSortedRowsInTheSensorAndHides()
        {
            using (MainForm main = new MainForm(99))
            using (OffsetEntryForm offsetForm = StartTests.OpenOffsetTable(main))
            {
                AxMSFlexGrid grid = StartTests.Grid(offsetForm);
                SetCell(grid, 1, 1, "3");
                SetCell(grid, 1, 2, "0" + Sep + "6");
                SetCell(grid, 3, 1, "1");
                SetCell(grid, 3, 2, "-0" + Sep + "2");
                // Ordered by number: as text, "0.7" would come after ".9".
                SetCell(grid, 4, 1, Sep + "9");
                SetCell(grid, 4, 2, "2");
                SetCell(grid, 5, 1, "0" + Sep + "7");
                SetCell(grid, 5, 2, "1");

                Click(offsetForm, "Apply");

                Assert.False(offsetForm.Visible);
                USBSensor sensor = Sensor(main);
                Assert.Equal(new float[] { 0.7f, 0.9f, 1, 3, 0 }, sensor.freqArray.Take(5));
                Assert.Equal(new float[] { 1, 2, -0.2f, 0.6f, 0 }, sensor.offsetArray.Take(5));
                Assert.True(sensor.bOffsetTableApplied);
            }
        }

        [Theory]
        [InlineData("MA24106A", "6.01", "1", "Frequency should be between 0.05 GHz to 6 GHz.")]
        [InlineData("", "0.59", "1", "Frequency should be between 0.6 GHz to 4 GHz.")]
        [InlineData("MA24106A", "2", "", "Offset must be entered for each frequecy entry.")]
        [InlineData("MA24106A", "2", "-100.5", "Offsets should be between -100dBm and +100dBm.")]
        [InlineData("MA24106A", "-", "1", "Frequency should be between 0.05 GHz to 6 GHz.")]
        [InlineData("MA24106A", "2", "5-", "Offsets should be between -100dBm and +100dBm.")]
        public void ApplyRefusesABadRowAndStaysOpen(string family, string freq, string offset, string message)
        {
            MainForm.sensorFamily = family;
            using (MainForm main = new MainForm(99))
            using (OffsetEntryForm offsetForm = StartTests.OpenOffsetTable(main))
            {
                AxMSFlexGrid grid = StartTests.Grid(offsetForm);
                SetCell(grid, 2, 1, "2");
                SetCell(grid, 2, 2, "1");
                Click(offsetForm, "Apply");
                StartTests.OpenOffsetTable(main);
                SetCell(grid, 1, 1, freq.Replace(".", Sep));
                SetCell(grid, 1, 2, offset.Replace(".", Sep));

                List<string> messages = Answer(() => Click(offsetForm, "Apply"));

                Assert.Equal(new[] { message.Replace("0.", "0" + Sep) }, messages);
                Assert.True(offsetForm.Visible);
                // The table applied before stays applied.
                Assert.Equal(new float[] { 2, 0 }, Sensor(main).freqArray.Take(2));
                Assert.Equal(new float[] { 1, 0 }, Sensor(main).offsetArray.Take(2));
            }
            MainForm.sensorFamily = "";
        }

        [Fact]
        public void CancelAndExitHideTheFormAndKeepTheGrid()
        {
            using (MainForm main = new MainForm(99))
            using (OffsetEntryForm offsetForm = StartTests.OpenOffsetTable(main))
            {
                SetCell(StartTests.Grid(offsetForm), 1, 1, "2");

                Click(offsetForm, "Cancel");
                Assert.False(offsetForm.Visible);

                StartTests.OpenOffsetTable(main);
                FileMenu(offsetForm, "Exit").PerformClick();
                Assert.False(offsetForm.Visible);

                StartTests.OpenOffsetTable(main);
                Assert.Equal("2", StartTests.Cell(StartTests.Grid(offsetForm), 1, 1));
                Assert.False(Sensor(main).bOffsetTableApplied);
            }
        }

        [Fact]
        public void SaveWritesTheSortedRows()
        {
            // Typed without its type, which the dialog adds.
            string path = Path.Combine(Path.GetTempPath(), "offsets-save");
            File.Delete(path + Ext);
            MainForm.sensorFamily = "MA24106A";
            using (MainForm main = new MainForm(99))
            using (OffsetEntryForm offsetForm = StartTests.OpenOffsetTable(main))
            {
                AxMSFlexGrid grid = StartTests.Grid(offsetForm);
                SetCell(grid, 1, 1, "5");
                SetCell(grid, 1, 2, "1" + Sep + "5");
                SetCell(grid, 2, 1, "0" + Sep + "1");
                SetCell(grid, 2, 2, "-3");

                Assert.Empty(Answer(() => FileMenu(offsetForm, "Save").PerformClick(), path));
            }
            MainForm.sensorFamily = "";
            string d = MainForm.FILE_DELIMITER;
            Assert.Equal(new[] { "0" + Sep + "1" + d + "-3", "5" + d + "1" + Sep + "5" }, File.ReadAllLines(path + Ext));
        }

        [Fact]
        public void OpenFillsTheGridAndRefusesALineWithoutTwoFields()
        {
            string d = MainForm.FILE_DELIMITER;
            string good = Path.Combine(Path.GetTempPath(), "offsets-open" + Ext);
            string bad = Path.Combine(Path.GetTempPath(), "offsets-bad" + Ext);
            File.WriteAllLines(good, new[] { "1" + d + "0" + Sep + "5", "2" + d + "-1" });
            File.WriteAllLines(bad, new[] { "3" + d + "1", "4" + d + "1" + d + "2" });
            using (MainForm main = new MainForm(99))
            using (OffsetEntryForm offsetForm = StartTests.OpenOffsetTable(main))
            {
                AxMSFlexGrid grid = StartTests.Grid(offsetForm);

                Assert.Empty(Answer(() => FileMenu(offsetForm, "Open").PerformClick(), good));
                Assert.Equal(new[] { "1", "0" + Sep + "5", "2", "-1", "" },
                    new[] { StartTests.Cell(grid, 1, 1), StartTests.Cell(grid, 1, 2), StartTests.Cell(grid, 2, 1), StartTests.Cell(grid, 2, 2), StartTests.Cell(grid, 3, 1) });

                // The grid is emptied and the first line read in before the second is refused.
                Assert.Equal(new[] { "File is not in correct format.", "File is not in the correct format." },
                    Answer(() => FileMenu(offsetForm, "Open").PerformClick(), bad));
                Assert.Equal("3", StartTests.Cell(grid, 1, 1));
                Assert.Equal("", StartTests.Cell(grid, 2, 1));
            }
        }

        // |S21| runs from 0.55 at 1 GHz to 0.8 at 6 GHz in steps of 0.1 GHz, written in the given
        // unit and format, or in GHz and MA without an option line; every calibration frequency
        // from 1 GHz up is a row of the file.
        [Theory]
        [InlineData("", 1, "MA")]
        [InlineData("GHZ", 1, "MA")]
        [InlineData("MHZ", 1000, "MA")]
        [InlineData("GHZ", 1, "RI")]
        [InlineData("GHZ", 1, "DB")]
        public void ImportS2PFillsTheGridWithTheCalibrationFrequencies(string unit, int perGHz, string format)
        {
            string path = Path.Combine(Path.GetTempPath(), "cable.s2p");
            List<string> lines = new List<string> { "! cable", unit == "" ? "! no option line" : "# " + unit + " S " + format + " R 50" };
            for (int i = 10; i <= 60; i++)
            {
                double mag = 0.5 + 0.005 * i;
                double s21 = format == "DB" ? 20 * Math.Log10(mag) : mag;
                lines.Add(string.Join(" ", i * perGHz / 10.0, 0.1, 0, s21, 0, s21, 0, 0.1, 0) + " ! row");
            }
            File.WriteAllLines(path, lines);
            MainForm.sensorFamily = "MA24106A";
            using (MainForm main = new MainForm(99))
            using (OffsetEntryForm offsetForm = StartTests.OpenOffsetTable(main))
            {
                AxMSFlexGrid grid = StartTests.Grid(offsetForm);

                Assert.Empty(Answer(() => FileMenu(offsetForm, "Import S2P file").PerformClick(), path));

                Assert.Equal(new[] { "1", "5" + Sep + "192746" }, new[] { StartTests.Cell(grid, 1, 1), StartTests.Cell(grid, 1, 2) });
                Assert.Equal(new[] { "1" + Sep + "5", "4" + Sep + "806643" }, new[] { StartTests.Cell(grid, 2, 1), StartTests.Cell(grid, 2, 2) });
                Assert.Equal(new[] { "6", "1" + Sep + "938200" }, new[] { StartTests.Cell(grid, 11, 1), StartTests.Cell(grid, 11, 2) });
                Assert.Equal("", StartTests.Cell(grid, 12, 1));
            }
            MainForm.sensorFamily = "";
        }

        [Fact]
        public void ImportS2PInterpolatesTheFirstFrequencyAndRefusesDataAboveTheRange()
        {
            string path = Path.Combine(Path.GetTempPath(), "edge.s2p");
            MainForm.sensorFamily = "MA24106A";
            using (MainForm main = new MainForm(99))
            using (OffsetEntryForm offsetForm = StartTests.OpenOffsetTable(main))
            {
                AxMSFlexGrid grid = StartTests.Grid(offsetForm);

                // 0.05 GHz lies halfway between rows with |S21| 0.5 and 0.6.
                File.WriteAllLines(path, new[] { "# GHZ S MA R 50", "0.04 0 0 0.5 0 0.5 0 0 0", "0.06 0 0 0.6 0 0.6 0 0 0" });
                Assert.Empty(Answer(() => FileMenu(offsetForm, "Import S2P file").PerformClick(), path));
                Assert.Equal(new[] { "0" + Sep + "05", "5" + Sep + "192746", "" },
                    new[] { StartTests.Cell(grid, 1, 1), StartTests.Cell(grid, 1, 2), StartTests.Cell(grid, 2, 1) });

                File.WriteAllLines(path, new[] { "# GHZ S MA R 50", "7 0 0 0.5 0 0.5 0 0 0" });
                List<string> messages = Answer(() => FileMenu(offsetForm, "Import S2P file").PerformClick(), path);
                Assert.Equal(new[] { "Process Failed Line 2: Input Frequencies out of range" }, messages);
            }
            MainForm.sensorFamily = "";
        }

        [Fact]
        public void ClearTableEmptiesTheGridAndTheSensorArrays()
        {
            using (MainForm main = new MainForm(99))
            using (OffsetEntryForm offsetForm = StartTests.OpenOffsetTable(main))
            {
                AxMSFlexGrid grid = StartTests.Grid(offsetForm);
                SetCell(grid, 1, 1, "1");
                SetCell(grid, 1, 2, "2");
                SetCell(grid, 15, 2, "3");
                Click(offsetForm, "Apply");
                StartTests.OpenOffsetTable(main);

                Click(offsetForm, "Clear Table");

                Assert.Equal(new[] { "", "", "" }, new[] { StartTests.Cell(grid, 1, 1), StartTests.Cell(grid, 1, 2), StartTests.Cell(grid, 15, 2) });
                Assert.Equal(new float[15], Sensor(main).freqArray);
                Assert.Equal(new float[15], Sensor(main).offsetArray);
                Assert.True(Sensor(main).bOffsetTableApplied);

                // An empty grid applies an empty table.
                Click(offsetForm, "Apply");
                Assert.False(Sensor(main).bOffsetTableApplied);
            }
        }
    }
}
