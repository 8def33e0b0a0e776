// Stand-in for the USB power sensor, a device that can't be attached on these machines; it is not
// the sensor's firmware. It opens a pseudo-terminal, links COM<n> in the working folder to the
// slave side (Mono's SerialPort opens a port name as a path) and answers each "\n"-ended
// command line with one "\n"-ended line, so that USBSensor's commands run against it.
//
// Usage: mono SensorStandIn.exe <port number> [model] [power] [status byte]
// The model defaults to MA24106A, the power level to -10.00 and the status byte to 0. While the
// status byte is not 0, PWR? puts "E" in front of the level and STATUS? gives the byte as one
// character. FREQ with anything but a number written with "." is answered ERR.
namespace SensorStandIn
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;

    public static class Program
    {
        private const int O_RDWR = 2;
        private const int O_NOCTTY = 256;
        private const int TCSANOW = 0;
        private const string Maker = "Rendalor";
        private const string SerialNo = "10023456";
        private const string ModuleSerialNo = "M0457";
        private const string FirmwareVersion = "1.04";
        private const int ZeroTimeMs = 3000;

        [DllImport("libc", SetLastError = true)]
        private static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)]
        private static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)]
        private static extern int unlockpt(int fd);
        [DllImport("libc")]
        private static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)]
        private static extern int open(string path, int flags);
        [DllImport("libc")]
        private static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc")]
        private static extern void cfmakeraw(byte[] termios);
        [DllImport("libc")]
        private static extern int tcsetattr(int fd, int when, byte[] termios);
        [DllImport("libc", SetLastError = true)]
        private static extern int symlink(string target, string link);
        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr write(int fd, byte[] buffer, IntPtr count);

        // Latin-1 keeps every status byte as the one byte it is.
        private static readonly Encoding Bytes = Encoding.GetEncoding(28591);
        private static int master;

        public static int Main(string[] args)
        {
            string link = "COM" + args[0];
            string model = args.Length > 1 ? args[1] : "MA24106A";
            string power = args.Length > 2 ? args[2] : "-10.00";
            int status = args.Length > 3 ? int.Parse(args[3]) : 0;
            string frequency = "0.05";

            master = posix_openpt(O_RDWR | O_NOCTTY);
            if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
            {
                Console.Error.WriteLine("No pseudo-terminal: error " + Marshal.GetLastWin32Error());
                return 1;
            }
            string slave = Marshal.PtrToStringAnsi(ptsname(master));
            // The stand-in keeps the slave side open, so the master stays readable while the
            // program opens and closes the port, and sets it raw: no echo, no line editing.
            int slaveFd = open(slave, O_RDWR | O_NOCTTY);
            byte[] termios = new byte[256];
            tcgetattr(slaveFd, termios);
            cfmakeraw(termios);
            tcsetattr(slaveFd, TCSANOW, termios);
            File.Delete(link);
            if (symlink(slave, link) != 0)
            {
                Console.Error.WriteLine("Cannot link " + link + ": error " + Marshal.GetLastWin32Error());
                return 1;
            }
            Console.WriteLine(link + " -> " + slave);

            StringBuilder line = new StringBuilder();
            byte[] buffer = new byte[256];
            int count;
            while ((count = (int)read(master, buffer, (IntPtr)buffer.Length)) > 0)
            {
                foreach (char c in Bytes.GetString(buffer, 0, count))
                {
                    if (c != '\n')
                    {
                        line.Append(c);
                        continue;
                    }
                    string command = line.ToString().Trim();
                    line.Clear();
                    if (command == "IDN?")
                    {
                        Reply(Maker + "," + model + "," + SerialNo + "," + ModuleSerialNo + "," + FirmwareVersion);
                    }
                    else if (command == "PWR?")
                    {
                        Reply((status != 0 ? "E" : "") + power);
                    }
                    else if (command == "STATUS?")
                    {
                        Reply(((char)status).ToString());
                    }
                    else if (command.StartsWith("FREQ "))
                    {
                        // Only a number written with "." is taken; anything else keeps the frequency.
                        double value;
                        string argument = command.Substring(5).Trim();
                        if (double.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                        {
                            frequency = argument;
                            Reply("OK");
                        }
                        else
                        {
                            Reply("ERR");
                        }
                    }
                    else if (command == "FREQ?")
                    {
                        Reply(frequency);
                    }
                    else if (command == "TMP?")
                    {
                        Reply("25.3");
                    }
                    else if (command == "VER?")
                    {
                        Reply(FirmwareVersion);
                    }
                    else if (command == "MAB")
                    {
                        Reply("0.2514,0.2497");
                    }
                    else if (command == "START" || command == "STOP" || command == "HAT" || command == "LAT" || command == "UPGRADE")
                    {
                        Reply("OK");
                    }
                    else if (command == "ZERO")
                    {
                        // Zeroing takes a few seconds; commands sent meanwhile are answered after it.
                        Thread.Sleep(ZeroTimeMs);
                        Reply("OK");
                    }
                    else
                    {
                        Reply("BAD CMD");
                    }
                }
            }
            return 0;
        }

        private static void Reply(string text)
        {
            byte[] bytes = Bytes.GetBytes(text + "\n");
            write(master, bytes, (IntPtr)bytes.Length);
        }
    }
}
