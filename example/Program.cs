using System;
using astorino_lib;

namespace Example
{
    /// <summary>
    /// Connects to a robot, reads what it is, moves it to one joint target and disconnects.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // One argument only, handed to Connect as either an IPv4 address or a serial port
            // name.
            if (args.Length != 1)
            {
                Console.WriteLine("usage: dotnet run --project example -- <robot IPv4 address or serial port name>");
                return;
            }
            astorino robot = new astorino();
            Console.WriteLine("Connect: " + robot.Connect(args[0]));

            astorino.retVal sn = robot.serialNumber();
            Console.WriteLine("serialNumber: " + sn.ReturnCode + " " + sn.Name);
            astorino.retVal firmware = robot.firmwareVersion();
            Console.WriteLine("firmwareVersion: " + firmware.ReturnCode + " " + firmware.Name);
            astorino.retVal jt = robot.JT();
            Console.WriteLine("JT: " + jt.ReturnCode + " " + string.Join(", ", jt.Values));

            Console.WriteLine("setMotorOn: " + robot.setMotorOn());
            double[] target = { 10, -20, 30, 0, 45, 90 };
            Console.WriteLine("JMOVE: " + robot.JMOVE(0, 50, 50, 50, target));
            // Read again after the move, so the printed joints can be set against target.
            jt = robot.JT();
            Console.WriteLine("JT: " + jt.ReturnCode + " " + string.Join(", ", jt.Values));

            Console.WriteLine("Disconnect: " + robot.Disconnect());
        }
    }
}
