using System;
using System.Threading.Tasks;
using astorino_lib;
using Xunit;
using static Tests.StandIn;
using Codes = RobotStandIn.Robot;

namespace Tests
{
    /// <summary>
    /// The error paths and decoding rules that the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Five elements, one fewer than the six joint values used in the successful calls below,
        /// so every array argument built from it is too short.
        /// </summary>
        private static readonly double[] Five = { 1, 2, 3, 4, 5 };

        [Fact]
        public void An_index_out_of_range_gives_0x08()
        {
            astorino robot = new astorino();
            // Index 0 and index 59 both fail, so inputs are bounded on both sides. readInput(1)
            // gives 0xFF in No_link_gives_0xFF, which shows the index is checked before the link.
            Assert.Equal(0x08, robot.readInput(0).ReturnCode);
            Assert.Equal(0x08, robot.readInput(59).ReturnCode);
            Assert.Equal(0x08, robot.readOutput(59).ReturnCode);
            Assert.Equal(0x08, robot.readInternal(17).ReturnCode);
            Assert.Equal(0x08, robot.isHallSensorOn(0).ReturnCode);
            Assert.Equal(0x08, robot.isHallSensorOn(8).ReturnCode);
            Assert.Equal(0x08, robot.setTool(4));
            Assert.Equal(0x08, robot.setWork(3));
            Assert.Equal(0x08, robot.readToolData(4).ReturnCode);
            Assert.Equal(0x08, robot.readJointPoint(100).ReturnCode);
            Assert.Equal(0x08, robot.readTransformationPoint(-1).ReturnCode);
        }

        [Fact]
        public async Task A_short_array_gives_0x22()
        {
            astorino robot = new astorino();
            // There is no connection here, yet 0x22 comes back instead of 0xFF, so the array
            // length is checked first.
            Assert.Equal(0x22, robot.JMOVE(0, 10, 10, 10, Five));
            Assert.Equal(0x22, robot.LMOVE(0, 10, 10, 10, Five));
            Assert.Equal(0x22, robot.CMOVE(0, 10, 10, 10, Five, Five));
            Assert.Equal(0x22, robot.JAPPRO(0, 10, 10, 10, Five, 1));
            Assert.Equal(0x22, robot.LAPPRO(0, 10, 10, 10, Five, 1));
            Assert.Equal(0x22, robot.RTC_move(0, 10, Five));
            Assert.Equal(0x22, await robot.JMOVEAsync(0, 10, 10, 10, Five));
            Assert.Equal(0x22, await robot.LMOVEAsync(0, 10, 10, 10, Five));
            Assert.Equal(0x22, await robot.CMOVEAsync(0, 10, 10, 10, Five, Five));
            Assert.Equal(0x22, await robot.JAPPROAsync(0, 10, 10, 10, Five, 1));
            Assert.Equal(0x22, await robot.LAPPROAsync(0, 10, 10, 10, Five, 1));
            Assert.Equal(0x22, await robot.RTC_moveAsync(0, 10, Five));
            Assert.Equal(0x22, robot.ForwardKinematics(Five).ReturnCode);
            // An eight-element array also gives 0x22, so the check rejects arrays that are too
            // long, not only ones that are too short.
            Assert.Equal(0x22, robot.ForwardKinematics(new double[8]).ReturnCode);
            Assert.Equal(0x22, robot.InverseKinematics(Five).ReturnCode);
            Assert.Equal(0x22, robot.setHome(Five));
            Assert.Equal(0x22, robot.setRTC_OffsetData(Five));
        }

        [Fact]
        public void No_link_gives_0xFF()
        {
            astorino robot = new astorino();
            Assert.Equal(0xFF, robot.setMotorOn());
            Assert.Equal(0xFF, robot.JT().ReturnCode);
            Assert.Equal(0xFF, robot.readInput(1).ReturnCode);
            Assert.Equal(0xFF, robot.setOutput(1, 1));
            Assert.Equal(0xFF, robot.JMOVE(0, 1, 10, 10, 10));
            Assert.Equal(0xFF, robot.ForwardKinematics(1, 2, 3, 4, 5, 6).ReturnCode);
            Assert.Equal(0xFF, robot.executeASCommand("HOME"));
            Assert.Equal(0xFF, robot.Disconnect());
            // Connect gives 0xFF for a host name, an octet above 255 and an address with only
            // three parts.
            Assert.Equal(0xFF, robot.Connect("robot-arm"));
            Assert.Equal(0xFF, robot.Connect("256.0.0.1"));
            Assert.Equal(0xFF, robot.Connect("127.0.0"));
        }

        [Fact]
        public void A_NACK_code_comes_back_and_stays_readable_until_reset()
        {
            astorino robot = Ready();
            Assert.Equal(0, robot.setMotorOff());
            Assert.Equal(Codes.MotionRefused, robot.JMOVE(0, 10, 10, 10, new double[] { 1, 2, 3, 4, 5, 6 }));
            // The refusal stays readable through readErrorCode after the failing call and is
            // cleared only by the reset on the next line.
            Assert.Equal(Codes.MotionRefused, robot.readErrorCode().iVal);

            Assert.Equal(0, robot.reset());
            Assert.Equal(0, robot.readErrorCode().iVal);
            Assert.Equal(0, robot.setMotorOn());
            Assert.Equal(0, robot.emergencyStop());
            // The emergency stop set on the previous line makes Zero fail, even though the motors
            // are on.
            Assert.Equal(Codes.MotionRefused, robot.Zero());
            Assert.Equal(Codes.MotionRefused, robot.readErrorCode().iVal);
            Assert.Equal(0, robot.reset());

            Assert.Equal(Codes.NoSuchProgram, robot.setMainProgram("missing"));
            Assert.Equal(Codes.NoSuchProgram, robot.selectProgram("missing"));
            Assert.Equal(Codes.NoSuchPoint, robot.readJointPoint(98).ReturnCode);
            Assert.Equal(0, robot.setMotorOn());
            Assert.Equal(Codes.NoSuchPoint, robot.JMOVE(0, 98, 10, 10, 10));
            Assert.Equal(0, robot.reset());
        }

        [Fact]
        public void Tool_teach_speed_and_teach_mode_decode_from_their_status_bits()
        {
            astorino robot = Ready();
            Array.Clear(Robot.Status);
            Assert.Equal(1, robot.readSelectedToolNumber().iVal);
            Assert.Equal(1, robot.readSelectedTeachSpeed().iVal);
            Assert.Equal(-1, robot.readSelectedTeachMotionMode().iVal);

            // S3 bits 5 to 7 = 0b101 (tool 6), bits 2 to 4 = 0b011 (speed 4).
            Robot.Status[3] = 0b1010_1100;
            // Bits 5 to 7 hold 0b101 = 5, and the decoder adds one, so the result is tool 6.
            Assert.Equal(6, robot.readSelectedToolNumber().iVal);
            Assert.Equal(4, robot.readSelectedTeachSpeed().iVal);

            // The lowest of bits 0 to 3 wins, and bit 7 counts only alone.
            Robot.Status[4] = 0b1000_1010;
            // Bits 1 and 3 are both set in the low nibble; the lower one, bit 1, gives mode 2.
            Assert.Equal(2, robot.readSelectedTeachMotionMode().iVal);
            Robot.Status[4] = 0b1000_1000;
            Assert.Equal(4, robot.readSelectedTeachMotionMode().iVal);
            Robot.Status[4] = 0b1000_0000;
            // With bits 0 to 3 all clear, bit 7 alone gives mode 5.
            Assert.Equal(5, robot.readSelectedTeachMotionMode().iVal);
            Robot.Status[4] = 0b1000_0001;
            Assert.Equal(1, robot.readSelectedTeachMotionMode().iVal);
            // Clears Status again so later tests start from zeroes.
            Array.Clear(Robot.Status);
        }

        [Fact]
        public void Internal_signals_and_output_groups_read_their_own_bytes()
        {
            astorino robot = Ready();
            Array.Clear(Robot.IO);
            // Byte 17 holds internals 1 to 8, so bit 0 is internal 1 and internal 9 stays off
            // (-1).
            Robot.IO[17] = 0x01;
            Assert.Equal(1, robot.readInternal(1).iVal);
            Assert.Equal(-1, robot.readInternal(9).iVal);
            Robot.IO[17] = 0;
            // Bit 7 of byte 16 is internal 16, and byte 16 has no effect on internal 8.
            Robot.IO[16] = 0x80;
            Assert.Equal(1, robot.readInternal(16).iVal);
            Assert.Equal(-1, robot.readInternal(8).iVal);

            Array.Clear(Robot.IO);
            Robot.IO[7] = 0x02;
            // Input 58 is bit 1 of byte 7 and output 58 is bit 1 of byte 15, so setting one side
            // leaves the other side's signal off.
            Assert.Equal(1, robot.readInput(58).iVal);
            Assert.Equal(-1, robot.readOutput(58).iVal);
            Robot.IO[7] = 0;
            Robot.IO[15] = 0x02;
            Assert.Equal(1, robot.readOutput(58).iVal);
            Assert.Equal(-1, robot.readInput(58).iVal);
            Array.Clear(Robot.IO);
        }
    }
}
