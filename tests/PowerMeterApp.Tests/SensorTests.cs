/*
 * Drives the program's sensor code against a separate SensorStandIn process that StandIn starts
 * under mono for one port number per test, so tests can run side by side without sharing a link.
 * Each test opens the StandIn, connects a USBSensor or a MainForm to the same port, and checks the
 * replies, and Dispose removes the port link afterwards. Several tests set static MainForm fields,
 * and each of those resets them at its end so later tests do not see them.
 */
namespace PowerMeterApp.Tests
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.IO.Ports;
    using System.Linq;
    using System.Threading;
    using System.Windows.Forms;
    using AxMSFlexGridLib;
    using Xunit;

    // The sensor stand-in from stubs/, answering on COM<port> in the working folder, where the
    // program's serial port looks for it.
    internal sealed class StandIn : IDisposable
    {
        /// <summary>
        /// The StandIn process is kept so Stop can suspend it and Dispose can kill it.
        /// </summary>
        private readonly Process process;
        private readonly int port;
        /// <summary>
        /// Set only by Connect, so Dispose closes it only when a test connected through this
        /// StandIn.
        /// </summary>
        private SerialPort serialPort;

        internal StandIn(int port, string args = "")
        {
            this.port = port;
            FileLoggerTests.LogInWorkingFolder();
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SensorStandIn.exe");
            // Standard output is redirected so the constructor can read the ready line below, and
            // blocking on that line keeps Connect from opening the port before the link exists.
            process = Process.Start(new ProcessStartInfo("mono", exe + " " + port + " " + args) { UseShellExecute = false, RedirectStandardOutput = true });
            // It says "COM<port> -> /dev/pts/N" once the link is made.
            process.StandardOutput.ReadLine();
        }

        // A USBSensor on the stand-in's port, made as MainForm makes it.
        internal USBSensor Connect()
        {
            serialPort = new SerialPort();
            bool bOk = false;
            // The constructor takes the port by ref and reports through bOk whether the sensor
            // answered.
            USBSensor sensor = new USBSensor(ref serialPort, port, ref bOk);
            Assert.True(bOk);
            return sensor;
        }

        /// <summary>
        /// Lets a test write raw commands on the same port the USBSensor uses.
        /// </summary>
        internal SerialPort SerialPort
        {
            get { return serialPort; }
        }

        // Stops the stand-in without closing its port: commands are taken and not answered.
        internal void Stop()
        {
            // SIGSTOP suspends the process instead of ending it, so the port stays open but
            // nothing is answered, which is how the timeout test gets reads that go unanswered.
            Process.Start("kill", "-STOP " + process.Id).WaitForExit();
        }

        /// <summary>
        /// The client port is closed before the process is killed, and the COM&lt;port&gt; link is
        /// deleted last so a later opening of that port finds nothing.
        /// </summary>
        public void Dispose()
        {
            if (serialPort != null)
            {
                serialPort.Close();
            }
            process.Kill();
            process.WaitForExit();
            process.Dispose();
            File.Delete("COM" + port);
        }
    }

    public class SensorTests
    {
        [Fact]
        public void MainFormConnectsAndShowsThePowerWithTheTableOffsetAtTheSetFrequency()
        {
            // The StandIn reports model MA24106A with a power of -10.00 dBm.
            using (new StandIn(60, "MA24106A -10.00"))
            using (MainForm main = new MainForm(60))
            using (OffsetEntryForm offsetForm = StartTests.OpenOffsetTable(main))
            {
                StatusBar status = main.Controls.OfType<StatusBar>().Single();
                Assert.Equal("Connected: MA24106A, serial 10023456", status.Text);

                // The offset screen's ranges follow the model: 5 GHz is outside the other family's.
                AxMSFlexGrid grid = StartTests.Grid(offsetForm);
                // With 1 GHz at 0.2 dB and 5 GHz at 1 dB, 3 GHz falls between the two points: 0.2
                // + (3-1)/(5-1)*0.8 = 0.6 dB, so the shown power is -10.00 + 0.6 = -9.40 dBm.
                OffsetTableTests.SetCell(grid, 1, 1, "1");
                OffsetTableTests.SetCell(grid, 1, 2, "0" + MainForm.DECIMAL_SEPERATOR + "2");
                OffsetTableTests.SetCell(grid, 2, 1, "5");
                OffsetTableTests.SetCell(grid, 2, 2, "1");
                offsetForm.AcceptButton.PerformClick();
                // Accepting a valid table hides the offset form.
                Assert.False(offsetForm.Visible);

                // A button clicks only while its window is shown.
                main.Show();
                main.Controls.OfType<TextBox>().Single().Text = "3";
                main.Controls.OfType<Button>().Single(b => b.Text == "Set").PerformClick();
                // The power label is picked by its text, which is either a reading ending in dBm
                // or the "---" placeholder.
                Label power = main.Controls.OfType<Label>().Single(l => l.Text.EndsWith("dBm") || l.Text == "---");
                string expected = "-9" + MainForm.DECIMAL_SEPERATOR + "40 dBm";
                Stopwatch watch = Stopwatch.StartNew();
                // Polls for up to 5 s, and DoEvents lets queued window messages run so the label
                // can change while the test thread waits.
                while (power.Text != expected && watch.ElapsedMilliseconds < 5000)
                {
                    Application.DoEvents();
                    Thread.Sleep(20);
                }
                Assert.Equal(expected, power.Text);

                // File > Connect again on the open port.
                main.Menu.MenuItems[0].MenuItems[0].PerformClick();
                Assert.Equal("Connected: MA24106A, serial 10023456", status.Text);
            }
            // sensorFamily is static and the connection set it, so it is cleared for the tests
            // that follow.
            MainForm.sensorFamily = "";
        }

        [Fact]
        public void ConstructorOpensAPortThatAnswersAndReportsOneThatIsMissing()
        {
            SerialPort serialPort = new SerialPort();
            // bOk starts true so the assertion proves the constructor clears it for the missing
            // COM98.
            bool bOk = true;
            new USBSensor(ref serialPort, 98, ref bOk);
            Assert.False(bOk);

            using (new StandIn(61))
            {
                new USBSensor(ref serialPort, 61, ref bOk);
                Assert.True(bOk);
                // No Connect was made here, so StandIn.Dispose would not close this port and the
                // test does it itself.
                serialPort.Close();
            }
        }

        [Fact]
        public void ReadIDNTakesTheFieldsAndRefusesAReplyWithTooFew()
        {
            using (StandIn standIn = new StandIn(62, "MA24106A"))
            {
                USBSensor sensor = standIn.Connect();
                string sResult = "";

                Assert.True(sensor.ReadIDN(ref sResult));
                Assert.Equal(new[] { "MA24106A", "10023456", "M0457", "1.04" },
                    new[] { sensor.ModelNo, sensor.SerialNo, sensor.ModuleSerialNo, sensor.FirmwareVersionNo });

                // A reply still waiting from an earlier command is read in place of the identity.
                standIn.SerialPort.WriteLine("TMP?");
                // Gives the StandIn time to answer TMP? so that reply is already waiting when
                // ReadIDN reads.
                Thread.Sleep(100);
                Assert.False(sensor.ReadIDN(ref sResult));
            }
        }

        [Theory]
        [InlineData(0, "", 0)]
        [InlineData(1 + 8 + 16 + 64, " Zero invalid as temperature changed by more than 10°C. Input power exceeds max limit. ZERO_ERROR Temperature out of operating range.", 1)]
        [InlineData(32, " ZERO_ERROR", 1)]
        public void ReadPowerGivesTheLevelAndTheStatusErrors(int status, string errors, int zeroFailedBoxes)
        {
            using (StandIn standIn = new StandIn(63, "MA24106A -12.50 " + status))
            {
                USBSensor sensor = standIn.Connect();
                string first = "", second = "";

                // The messages raised during the two reads are gathered, so a box repeated on the
                // second reading would show up as a second entry.
                System.Collections.Generic.List<string> messages = OffsetTableTests.Answer(() =>
                {
                    Assert.True(sensor.ReadPower(ref first));
                    Assert.True(sensor.ReadPower(ref second));
                });

                // The sensor's "." form, whatever the culture.
                Assert.Equal(-12.5f, Convert.ToSingle(first, CultureInfo.InvariantCulture));
                Assert.Equal(-12.5f, Convert.ToSingle(second, CultureInfo.InvariantCulture));
                Assert.Equal(errors, sensor.SensorErrors);
                // Shown once until a reading comes without "E".
                Assert.Equal(Enumerable.Repeat("Sensor zero failed.", zeroFailedBoxes), messages);
            }
        }

        [Fact]
        public void SetFrequencyChoosesTheOffsetBelowBetweenAndAboveTheTable()
        {
            using (StandIn standIn = new StandIn(64))
            {
                USBSensor sensor = standIn.Connect();
                // Writes a two-point table directly: 1 GHz at 0.2 dB and 3 GHz at 0.6 dB.
                sensor.freqArray[0] = 1;
                sensor.freqArray[1] = 3;
                sensor.offsetArray[0] = 0.2f;
                sensor.offsetArray[1] = 0.6f;
                string sResult = "";
                string sep = MainForm.DECIMAL_SEPERATOR;

                // 0.5 GHz is below the first point, so the first offset, 0.2, is used unchanged.
                Assert.True(sensor.SetFrequency(ref sResult, "0" + sep + "5"));
                Assert.Equal(0.2f, sensor.GetOffsetFromTable());
                // 2 GHz lies between the points: 0.2 + (2-1)/(3-1)*(0.6-0.2) = 0.4, compared to 5
                // decimals because of float rounding.
                Assert.True(sensor.SetFrequency(ref sResult, "2"));
                Assert.Equal(0.4f, sensor.GetOffsetFromTable(), 5);
                // The sensor refuses what is not a number, and the frequency stays.
                Assert.False(sensor.SetFrequency(ref sResult, "abc"));
                Assert.Equal(0.4f, sensor.GetOffsetFromTable(), 5);
                // 5.5 GHz is above the last point, so the last offset, 0.6, is used.
                Assert.True(sensor.SetFrequency(ref sResult, "5" + sep + "5"));
                Assert.Equal(0.6f, sensor.GetOffsetFromTable());

                Assert.True(sensor.ReadFrequency(ref sResult));
                // The sensor returns the frequency in its "." form with a newline, even though it
                // was set with the local separator.
                Assert.Equal("5.5\n", sResult);
            }
        }

        [Fact]
        public void TheOtherCommandsGetTheirAnswers()
        {
            using (StandIn standIn = new StandIn(65))
            {
                USBSensor sensor = standIn.Connect();
                string sResult = "";

                Assert.True(sensor.ReadTemperature(ref sResult));
                Assert.Equal("25.3\n", sResult);
                Assert.True(sensor.VersionNO(ref sResult));
                Assert.Equal("1.04\n", sResult);
                Assert.True(sensor.ReadDetectorVoltages(ref sResult));
                // Unlike the other replies, the detector voltages come back without a trailing
                // newline.
                Assert.Equal("0.2514,0.2497", sResult);
                Assert.True(sensor.StartSensor(ref sResult));
                Assert.True(sensor.StopSensor(ref sResult));
                Assert.True(sensor.UpgradeFirmware(ref sResult));
                Assert.Equal("OK\n", sResult);

                // Each mode switch changes WaitTime, and the read between the two checks that
                // commands still get answers after the change.
                Assert.True(sensor.SetHAT(ref sResult));
                Assert.Equal(USBSensor.HAT_WAIT_TIME, sensor.WaitTime);
                Assert.True(sensor.ReadTemperature(ref sResult));
                Assert.True(sensor.SetLAT(ref sResult));
                Assert.Equal(USBSensor.LAT_WAIT_TIME, sensor.WaitTime);
            }
        }

        [Fact]
        public void ZeroSensorWaitsForTheZeroReply()
        {
            using (StandIn standIn = new StandIn(66))
            {
                USBSensor sensor = standIn.Connect();
                string sResult = "";

                Assert.True(sensor.ZeroSensor(ref sResult));
                Assert.Equal("OK\n", sResult);
                // ZeroState is set once the zero reply has arrived.
                Assert.True(sensor.ZeroState);
            }
        }

        [Fact]
        public void ReadPowerFailsAtTheThirdUnansweredReadAndSaysTheSensorTimedOut()
        {
            using (StandIn standIn = new StandIn(67))
            {
                USBSensor sensor = standIn.Connect();
                string sResult = "";
                // The first read is answered, so there is a last reading for the unanswered reads
                // to hand back.
                Assert.True(sensor.ReadPower(ref sResult));
                standIn.Stop();

                // An unanswered read hands back the last reading; MainForm asks with "" each time.
                sResult = "";
                Assert.True(sensor.ReadPower(ref sResult));
                Assert.Equal("-10.00\n", sResult);
                Assert.True(sensor.ReadPower(ref sResult));
                // After the StandIn is stopped, the first and second unanswered reads still
                // succeed, and the third fails and sets the static status string.
                Assert.False(sensor.ReadPower(ref sResult));
                Assert.Equal("Sensor timeout. Please disconnect and reconnect sensor.", MainForm.displayStatusString);

                // The port is let go: later commands fail without an exception.
                Assert.False(sensor.ReadPower(ref sResult));
                Assert.False(sensor.ZeroSensor(ref sResult));
            }
            // displayStatusString is static, so it is cleared for the tests that follow.
            MainForm.displayStatusString = "";
        }
    }
}
