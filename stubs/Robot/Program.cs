// Stand-in for the robot, not the robot: starts the plain robot state of Robot.cs on TCP port 23 and on mDNS
// and serves until it is stopped.
using System;
using System.Threading;

namespace RobotStandIn
{
    public static class Program
    {
        public static void Main()
        {
            Robot robot = new Robot { SerialNumber = "SN-0001", FirmwareVersion = "1.0.0" };
            robot.Programs.Add("main");
            robot.Programs.Add("pick");
            robot.Start();
            Console.WriteLine("Robot stand-in: TCP port 23 and mDNS name " + Robot.Name + ". Ctrl+C stops it.");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
