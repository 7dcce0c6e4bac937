using System.Diagnostics;
using System.IO;
using System.Threading;
using astorino_lib;
using RobotStandIn;
using Xunit;

// Every test talks to the one robot stand-in on port 23, so no two run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The robot stand-in, started once for the whole run, and the links the tests open to it.
    /// </summary>
    public static class StandIn
    {
        public static readonly Robot Robot = Start();

        private static Robot Start()
        {
            Robot robot = new Robot { SerialNumber = "SN-7", FirmwareVersion = "2.5.1" };
            robot.Programs.Add("main");
            robot.Programs.Add("pick");
            robot.Start();
            return robot;
        }

        /// <summary>
        /// A library linked over TCP, with motors on and no emergency stop.
        /// </summary>
        public static astorino Ready()
        {
            // Touching Robot starts the stand-in on first use.
            Robot.ToString();
            astorino robot = new astorino();
            Assert.Equal(0, robot.Connect("127.0.0.1"));
            Assert.Equal(0, robot.reset());
            Assert.Equal(0, robot.setMotorOn());
            return robot;
        }

        /// <summary>
        /// Starts socat with the given addresses and waits until the pty link it makes exists.
        /// </summary>
        public static Process Socat(string link, string addresses)
        {
            File.Delete(link);
            Process socat = Process.Start("socat", addresses);
            for (int i = 0; i < 100 && !File.Exists(link); i++)
                Thread.Sleep(50);
            return socat;
        }
    }
}
