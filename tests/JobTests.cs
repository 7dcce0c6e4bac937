using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using astorino_lib;
using Xunit;
using static Tests.StandIn;

namespace Tests
{
    /// <summary>
    /// One test a job, through the library's public calls against the robot stand-in.
    /// </summary>
    public class JobTests
    {
        private static readonly double[] A = { 12.5, -7.25, 0.125, 90, -45.5, 33.375, 0 };
        private static readonly double[] B = { -100.75, 20, 5.5, -0.5, 15, 170.25, 250 };

        /// <summary>
        /// Requires return code 0 and an exact, element-by-element match, so it checks precisely
        /// where the last move ended.
        /// </summary>
        private static void AssertAt(astorino robot, double[] expected)
        {
            astorino.retVal jt = robot.JT();
            Assert.Equal(0, jt.ReturnCode);
            Assert.Equal(expected, jt.Values);
        }

        /// <summary>
        /// p with its third value raised by dz, where the APPRO forms end.
        /// </summary>
        private static double[] Raised(double[] p, double dz)
        {
            double[] raised = (double[])p.Clone();
            raised[2] += dz;
            return raised;
        }

        [Fact]
        public async Task Job01_findEthernet_finds_the_robot_by_its_mDNS_name()
        {
            Robot.ToString();
            Assert.Equal(new[] { "127.0.0.1" }, await new astorino().findEthernet());
        }

        [Fact]
        public void Job02_findUSB_returns_the_dev_path_of_the_matching_device()
        {
            // Lays out two USB devices as sysfs entries: 1-1 with product id 0478 and tty ttyACM0,
            // and 1-2 with 0483 and ttyACM1. Only the first comes back, as /dev/ttyACM0. That pins
            // which product id matches, shows the trailing newline does not stop the match, and
            // shows the tty folder name becomes the /dev path.
            Directory.CreateDirectory("/sys/bus/usb/devices/1-1/1-1:1.0/tty/ttyACM0");
            File.WriteAllText("/sys/bus/usb/devices/1-1/idProduct", "0478\n");
            Directory.CreateDirectory("/sys/bus/usb/devices/1-2/1-2:1.0/tty/ttyACM1");
            File.WriteAllText("/sys/bus/usb/devices/1-2/idProduct", "0483\n");
            Assert.Equal(new[] { "/dev/ttyACM0" }, new astorino().findUSB());
        }

        [Fact]
        public void Job03_connect_and_disconnect_over_TCP()
        {
            Robot.ToString();
            astorino robot = new astorino();
            Assert.Equal("1.0.0", robot.getLibVersion());
            Assert.Equal(0, robot.Connect("127.0.0.1"));
            Assert.Equal(0, robot.Disconnect());
        }

        [Fact]
        public void Job05_ConnectViaUART_reaches_the_robot_over_a_serial_line()
        {
            Robot.ToString();
            using Process socat = Socat("/tmp/robot-uart", "pty,link=/tmp/robot-uart,raw,echo=0 tcp:127.0.0.1:23");
            try
            {
                astorino robot = new astorino();
                Assert.Equal(0, robot.ConnectViaUART("/tmp/robot-uart"));
                Assert.Equal("SN-7", robot.serialNumber().Name);
            }
            finally
            {
                // Kill ends socat even when an assertion throws. Disposing the Process at the end
                // of the using scope frees the handle but leaves the process running.
                socat.Kill();
            }

            // A robot whose ACK arrives in two pieces
            using Process pair = Socat("/tmp/robot-slow", "pty,link=/tmp/robot-slow,raw,echo=0 pty,link=/tmp/robot-slow-end,raw,echo=0");
            try
            {
                using FileStream end = new FileStream("/tmp/robot-slow-end", FileMode.Open, FileAccess.ReadWrite);
                // The test plays the robot on /tmp/robot-slow-end, the other end of the linked
                // pair. It does so on its own thread because ConnectViaUART blocks the caller
                // until it has a reply.
                Thread answer = new Thread(() =>
                {
                    // Reads and discards the first four bytes the library writes, the length of a
                    // frame with no payload.
                    end.ReadExactly(new byte[4]);
                    // Sends the ACK frame without its checksum, waits 100 ms, then sends the
                    // checksum 0x09 = 0x01 + 0x02 + 0x06. The connect gives 0 only if the library
                    // keeps reading after a short read.
                    end.Write(new byte[] { 0x01, 0x02, 0x06 });
                    end.Flush();
                    Thread.Sleep(100);
                    end.Write(new byte[] { 0x09 });
                    end.Flush();
                });
                answer.Start();
                byte result = new astorino().ConnectViaUART("/tmp/robot-slow");
                // Joining before the assertion lets the answering thread finish with end before
                // end is disposed and socat is killed.
                answer.Join();
                Assert.Equal(0, result);
            }
            finally
            {
                pair.Kill();
            }
        }

        [Fact]
        public void Job06_a_silent_robot_gives_0x20_after_the_set_time_outs()
        {
            using Process socat = Socat("/tmp/robot-silent", "pty,link=/tmp/robot-silent,raw,echo=0 pty,link=/tmp/robot-unread,raw,echo=0");
            try
            {
                // /tmp/robot-silent is linked to a second pseudo-terminal that nothing opens, so
                // no reply ever comes back.
                astorino robot = new astorino();
                // The window rejects a connect that fails at once (under 250 ms) and one that
                // ignores the 300 ms set here (over 900 ms).
                robot.setTimeOut(300);
                Stopwatch watch = Stopwatch.StartNew();
                Assert.Equal(0x20, robot.ConnectViaUART("/tmp/robot-silent"));
                Assert.InRange(watch.ElapsedMilliseconds, 250, 900);

                // The window for Zero starts at 350 ms, above the 300 ms general time-out. So a
                // motion must wait for the 400 ms motion time-out, not the general one.
                robot.setMotionTimeOut(400);
                watch.Restart();
                Assert.Equal(0x20, robot.Zero());
                Assert.InRange(watch.ElapsedMilliseconds, 350, 900);
            }
            finally
            {
                socat.Kill();
            }
        }

        [Fact]
        public void Job07_state_commands_set_and_clear_their_status_bits()
        {
            astorino robot = Ready();
            // Queries report a set bit as iVal 1 and a clear bit as -1, not 0. The test expects
            // the motors already on when it starts.
            Assert.Equal(1, robot.isMotorOn().iVal);
            Assert.Equal(0, robot.setMotorOff());
            Assert.Equal(-1, robot.isMotorOn().iVal);
            Assert.Equal(0, robot.Hold());
            Assert.Equal(1, robot.isHoldOn().iVal);
            Assert.Equal(0, robot.Run());
            Assert.Equal(-1, robot.isHoldOn().iVal);
            Assert.Equal(0, robot.turnDryRunOn());
            Assert.Equal(1, robot.isDryRunOn().iVal);
            Assert.Equal(0, robot.turnDryRunOff());
            Assert.Equal(-1, robot.isDryRunOn().iVal);
            Assert.Equal(0, robot.setRepeatCont());
            Assert.Equal(1, robot.isRepeatContOn().iVal);
            Assert.Equal(0, robot.setRepeatOnce());
            Assert.Equal(-1, robot.isRepeatContOn().iVal);
            Assert.Equal(0, robot.setStepOnce());
            Assert.Equal(1, robot.isStepOnceOn().iVal);
            Assert.Equal(0, robot.setStepCont());
            Assert.Equal(-1, robot.isStepOnceOn().iVal);
            Assert.Equal(0, robot.cycleStart());
            Assert.Equal(1, robot.isCycleOn().iVal);
            Assert.Equal(0, robot.cycleStop());
            Assert.Equal(-1, robot.isCycleOn().iVal);
            Assert.Equal(0, robot.cancelMotion());
            Assert.Equal(0, robot.nextStep());
            Assert.Equal(0, robot.skipWait());

            Assert.Equal(0, robot.setMotorOn());
            Assert.Equal(0, robot.emergencyStop());
            Assert.Equal(1, robot.isEstopOn().iVal);
            Assert.Equal(1, robot.isErrorOn().iVal);
            Assert.Equal(-1, robot.isMotorOn().iVal);
            Assert.Equal(0, robot.reset());
            Assert.Equal(-1, robot.isEstopOn().iVal);
            Assert.Equal(-1, robot.isErrorOn().iVal);
        }

        [Fact]
        public void Job08_status_queries_read_their_own_bit()
        {
            astorino robot = Ready();
            // Away from home, so that the stand-in leaves the in-home bit clear.
            Assert.Equal(0, robot.JMOVE(0, 10, 10, 10, A));
            Assert.Equal(0, robot.setHome(B));
            (Func<astorino.retVal> query, int statusByte, int bit)[] queries =
            {
                (robot.isReadyOn, 0, 0), (robot.isErrorOn, 0, 1), (robot.isEstopOn, 0, 2), (robot.isCycleOn, 0, 3),
                (robot.isHoldOn, 0, 4), (robot.isRepeatModeOn, 0, 5), (robot.isMotorOn, 0, 6),
                (robot.isInMotion, 1, 0), (robot.isZeroingDone, 1, 1), (robot.isDryRunOn, 1, 2), (robot.isStepWaitingOn, 1, 3),
                (robot.isStepOnceOn, 1, 4), (robot.isRepeatContOn, 1, 5), (robot.isSafetyFenceOn, 1, 6), (robot.isExternalHoldOn, 1, 7),
                (() => robot.isHallSensorOn(1), 2, 0), (() => robot.isHallSensorOn(7), 2, 6), (robot.isIOActive, 2, 7),
                (robot.isCollisionDetectionActive, 3, 0), (robot.isModbusConnected, 3, 1),
                (robot.isMotionCommand, 4, 4), (robot.isTeachMotionActive, 4, 5), (robot.isZeroingRunning, 4, 6),
            };
            // For each query, all five status bytes are cleared and the query must give -1. Then
            // only its own bit is set and it must give 1, so a query reading another bit fails.
            // Hall sensor n sits at bit n - 1 of byte 2: sensor 7 is bit 6, 0x40.
            foreach ((Func<astorino.retVal> query, int statusByte, int bit) in queries)
            {
                Array.Clear(Robot.Status);
                Assert.Equal(-1, query().iVal);
                Robot.Status[statusByte] = (byte)(1 << bit);
                Assert.Equal(1, query().iVal);
            }

            Robot.Status[0] = 0x21;
            Robot.Status[1] = 0x40;
            Robot.Status[2] = 0x05;
            Robot.Status[3] = 0x4C;
            Robot.Status[4] = 0x04;
            astorino.retVal status = robot.readStatusBytes();
            Assert.Equal(0, status.ReturnCode);
            Assert.Equal(new byte[] { 0x21, 0x40, 0x05, 0x4C, 0x04 }, status.bValues);
            Assert.Equal(3, robot.readSelectedTeachMotionMode().iVal);
            Assert.Equal(3, robot.readSelectedToolNumber().iVal);
            Assert.Equal(4, robot.readSelectedTeachSpeed().iVal);
            Array.Clear(Robot.Status);
        }

        [Fact]
        public void Job09_inputs_outputs_and_internal_signals()
        {
            astorino robot = Ready();
            // Bit 1 of IO byte 1 must read as input 10 and not input 9. This pins input n at byte
            // (n - 1) / 8, bit (n - 1) % 8: input 10 is byte 1, bit 1, and input 9 is bit 0.
            Robot.IO[1] = 0x02;
            Assert.Equal(1, robot.readInput(10).iVal);
            Assert.Equal(-1, robot.readInput(9).iVal);
            Robot.IO[1] = 0;

            Assert.Equal(0, robot.setOutput(5, 1));
            Assert.Equal(1, robot.readOutput(5).iVal);
            Assert.Equal(0, robot.setOutput(5, -1));
            Assert.Equal(-1, robot.readOutput(5).iVal);

            Assert.Equal(0, robot.setInternal(12, 1));
            Assert.Equal(1, robot.readInternal(12).iVal);
            Assert.Equal(0, robot.setInternal(12, 0));
            Assert.Equal(-1, robot.readInternal(12).iVal);
        }

        [Fact]
        public void Job10_telemetry_reads_the_robot_values()
        {
            astorino robot = Ready();
            Assert.Equal(0, robot.JMOVE(0, 10, 10, 10, A));
            Assert.Equal(A, robot.Pose().Values);
            AssertAt(robot, A);
            Robot.JointVelocity = B;
            Robot.TcpVelocity = A;
            Robot.Accelerometer = new[] { -9.75, 0.5, 1.25 };
            Robot.CpuTemperature = 47;
            Assert.Equal(B, robot.JT_Velocity().Values);
            Assert.Equal(A, robot.TCP_Velocity().Values);
            Assert.Equal(new[] { -9.75, 0.5, 1.25 }, robot.AccelerometerData().Values);
            Assert.Equal(47, robot.cpuTemp().iVal);
            Assert.Equal(0, robot.readErrorCode().iVal);
            Assert.Equal("SN-7", robot.serialNumber().Name);
            Assert.Equal("2.5.1", robot.firmwareVersion().Name);
        }

        [Fact]
        public void Job11_controller_settings()
        {
            astorino robot = Ready();
            // Two different speeds show that the read follows the latest set rather than a fixed
            // value.
            Assert.Equal(0, robot.setMonitorSpeed(40));
            Assert.Equal(40, robot.readMonitorSpeed().iVal);
            Assert.Equal(0, robot.setMonitorSpeed(75));
            Assert.Equal(75, robot.readMonitorSpeed().iVal);
            Assert.Equal(0, robot.setUartTimeout(50));
            Assert.Equal(50, Robot.UartTimeout);
        }

        [Fact]
        public void Job12_kinematics_send_and_read_back_values()
        {
            astorino robot = Ready();
            Assert.Equal(A, robot.ForwardKinematics(A[0], A[1], A[2], A[3], A[4], A[5], A[6]).Values);
            Assert.Equal(B.Take(6).Append(0), robot.ForwardKinematics(B[0], B[1], B[2], B[3], B[4], B[5]).Values);
            Assert.Equal(B, robot.ForwardKinematics(B).Values);
            Assert.Equal(B, robot.InverseKinematics(B[0], B[1], B[2], B[3], B[4], B[5], B[6]).Values);
            Assert.Equal(A.Take(6).Append(0), robot.InverseKinematics(A[0], A[1], A[2], A[3], A[4], A[5]).Values);
            Assert.Equal(A.Take(6).Append(0), robot.InverseKinematics(A.Take(6).ToArray()).Values);
            Assert.Equal(new[] { 10.5, -20.25, 30 }, robot.toOAT(10.5, -20.25, 30).Values);
            Assert.Equal(new[] { -1.5, 2.75, 179 }, robot.toRPY(-1.5, 2.75, 179).Values);
        }

        [Fact]
        public void Job13_taught_points_are_saved_read_streamed_and_removed()
        {
            astorino robot = Ready();
            Assert.Equal(0, robot.JMOVE(0, 10, 10, 10, A));
            Assert.Equal(0, robot.saveCurrentJointsAsPoint(3));
            Assert.Equal(0, robot.JMOVE(0, 10, 10, 10, B));
            Assert.Equal(0, robot.saveCurrentPoseAsPoint(7));

            // A second link reads them, so that nothing comes from the first one's own cache.
            astorino reader = new astorino();
            Assert.Equal(0, reader.Connect("127.0.0.1"));
            Assert.Equal(A, reader.readJointPoint(3).Values);
            Assert.Equal(B, reader.readTransformationPoint(7).Values);
            reader = new astorino();
            Assert.Equal(0, reader.Connect("127.0.0.1"));
            astorino.JointPoints joints = reader.readJointPointsData();
            Assert.Equal(0, joints.ReturnCode);
            Assert.Equal(A.Append(1), Enumerable.Range(0, 8).Select(i => joints.points[3, i]));
            astorino.TransformationPoints trans = reader.readTransPointsData();
            Assert.Equal(0, trans.ReturnCode);
            Assert.Equal(B.Append(1), Enumerable.Range(0, 8).Select(i => trans.points[7, i]));

            Assert.Equal(0, robot.removePoint(3, 0));
            Assert.Equal(RobotStandIn.Robot.NoSuchPoint, reader.readJointPoint(3).ReturnCode);
            Assert.Equal(0, robot.removePoint(7, 1));
            Assert.Equal(RobotStandIn.Robot.NoSuchPoint, reader.readTransformationPoint(7).ReturnCode);
        }

        [Fact]
        public void Job14_tools_and_work_frames()
        {
            astorino robot = Ready();
            Assert.Equal(0, robot.setTool(2));
            Assert.Equal(2, robot.readSelectedToolNumber().iVal);
            Assert.Equal(0, robot.setTool(3));
            Assert.Equal(3, robot.readSelectedToolNumber().iVal);
            double[] tool = { 0.5, -1.25, 80, 0, 90, -180 };
            Assert.Equal(0, robot.sendToolData(2, tool));
            Assert.Equal(tool, robot.readToolData(2).Values);
            Assert.Equal(new double[6], robot.readToolData(1).Values);
            Assert.Equal(0, robot.setWork(2));
            Assert.Equal(2, Robot.Work);
        }

        [Fact]
        public async Task Job15_home_position()
        {
            astorino robot = Ready();
            Assert.Equal(0, robot.setHome(A));
            Assert.Equal(0, robot.HOME(20, 20, 20));
            AssertAt(robot, A);
            Assert.Equal(1, robot.isInHome().iVal);

            // Moving home to B without moving the arm must turn in-home off; HOMEAsync then has to
            // end at B.
            Assert.Equal(0, robot.setHome(B[0], B[1], B[2], B[3], B[4], B[5], B[6]));
            Assert.Equal(-1, robot.isInHome().iVal);
            Assert.Equal(0, await robot.HOMEAsync(20, 20, 20));
            AssertAt(robot, B);

            Assert.Equal(0, robot.setHome(A[0], A[1], A[2], A[3], A[4], A[5]));
            Assert.Equal(0, robot.HOME(20, 20, 20));
            AssertAt(robot, A.Take(6).Append(0).ToArray());

            // setHomeHere copies the current position, B, into home, so in-home turns on without a
            // move.
            Assert.Equal(0, robot.JMOVE(0, 10, 10, 10, B));
            Assert.Equal(0, robot.setHomeHere());
            Assert.Equal(1, robot.isInHome().iVal);
        }

        [Fact]
        public void Job16_programs()
        {
            astorino robot = Ready();
            Assert.Equal(new[] { "main", "pick" }, robot.readProgramsName().Names);
            Assert.Equal(0, robot.setMainProgram("pick"));
            Assert.Equal("pick", robot.mainProgram().Name);
            Assert.Equal(0, robot.selectProgram("main"));
            Assert.Equal("main", robot.selectedProgram().Name);
        }

        [Fact]
        public void Job17_blocking_motions_end_at_their_targets()
        {
            astorino robot = Ready();
            Assert.Equal(0, robot.Zero());
            Assert.Equal(1, robot.isZeroingDone().iVal);
            Assert.Equal(0, robot.JMOVE(0, 10, 10, 10, A));
            // Joint point 1 and transformation point 1 are both saved at A. Joint point 2, below,
            // is saved at B and has no transformation point at index 2.
            Assert.Equal(0, robot.saveCurrentJointsAsPoint(1));
            Assert.Equal(0, robot.saveCurrentPoseAsPoint(1));
            Assert.Equal(0, robot.LMOVE(1, 10, 10, 10, B));
            AssertAt(robot, B);
            Assert.Equal(0, robot.saveCurrentJointsAsPoint(2));

            Assert.Equal(0, robot.JMOVE(0, 1, 10, 10, 10));
            AssertAt(robot, A);
            // Index 2 holds only a joint point, so reaching B here depends on 0 naming the joint
            // table.
            Assert.Equal(0, robot.LMOVE(0, 2, 10, 10, 10));
            AssertAt(robot, B);
            Assert.Equal(0, robot.CMOVE(0, 10, 10, 10, B, A));
            AssertAt(robot, A);
            Assert.Equal(0, robot.CMOVE(0, 1, 2, 10, 10, 10));
            AssertAt(robot, B);
            // Transformation point 1, saved at A, is raised by 25.5 on its third value.
            Assert.Equal(0, robot.JAPPRO(1, 1, 10, 10, 10, 25.5));
            AssertAt(robot, Raised(A, 25.5));
            // A negative offset lowers the point: B's third value becomes 5.5 - 4.75 = 0.75.
            Assert.Equal(0, robot.LAPPRO(0, 2, 10, 10, 10, -4.75));
            AssertAt(robot, Raised(B, -4.75));
            Assert.Equal(0, robot.JAPPRO(0, 10, 10, 10, B, 10));
            AssertAt(robot, Raised(B, 10));
            Assert.Equal(0, robot.LAPPRO(0, 10, 10, 10, A, -2.5));
            AssertAt(robot, Raised(A, -2.5));
        }

        [Fact]
        public async Task Job18_async_motions_end_at_their_targets()
        {
            astorino robot = Ready();
            // Each awaited form must give the same 0 and the same end position as its blocking
            // form in the test before.
            Assert.Equal(0, await robot.ZeroAsync());
            Assert.Equal(0, await robot.JMOVEAsync(0, 10, 10, 10, A));
            AssertAt(robot, A);
            // Joint points 4 and 5 are indexes that no other test writes, saved here at A and B.
            Assert.Equal(0, robot.saveCurrentJointsAsPoint(4));
            Assert.Equal(0, await robot.LMOVEAsync(0, 10, 10, 10, B));
            AssertAt(robot, B);
            Assert.Equal(0, robot.saveCurrentJointsAsPoint(5));

            Assert.Equal(0, await robot.JMOVEAsync(0, 4, 10, 10, 10));
            AssertAt(robot, A);
            Assert.Equal(0, await robot.LMOVEAsync(0, 5, 10, 10, 10));
            AssertAt(robot, B);
            Assert.Equal(0, await robot.CMOVEAsync(0, 10, 10, 10, B, A));
            AssertAt(robot, A);
            Assert.Equal(0, await robot.CMOVEAsync(0, 4, 5, 10, 10, 10));
            AssertAt(robot, B);
            Assert.Equal(0, await robot.JAPPROAsync(0, 4, 10, 10, 10, 25.5));
            AssertAt(robot, Raised(A, 25.5));
            Assert.Equal(0, await robot.LAPPROAsync(0, 5, 10, 10, 10, -4.75));
            AssertAt(robot, Raised(B, -4.75));
            Assert.Equal(0, await robot.JAPPROAsync(0, 10, 10, 10, B, 10));
            AssertAt(robot, Raised(B, 10));
            Assert.Equal(0, await robot.LAPPROAsync(0, 10, 10, 10, A, -2.5));
            AssertAt(robot, Raised(A, -2.5));
        }

        [Fact]
        public async Task Job19_real_time_moves_add_the_offsets()
        {
            astorino robot = Ready();
            Assert.Equal(0, robot.RTC_ON());
            Assert.Equal(0, robot.setRTC_OffsetData(new[] { 1.5, -2, 0.25, 0, 0, -10 }));
            Assert.Equal(0, robot.RTC_move(0, 100, A));
            AssertAt(robot, new[] { A[0] + 1.5, A[1] - 2, A[2] + 0.25, A[3], A[4], A[5] - 10, A[6] });
            // New offsets replace the old ones rather than adding to them, so B rises only by 5 on
            // its third value.
            Assert.Equal(0, robot.setRTC_OffsetData(0, 0, 5, 0, 0, 0));
            Assert.Equal(0, await robot.RTC_moveAsync(0, 100, B));
            AssertAt(robot, Raised(B, 5));
            Assert.Equal(0, robot.RTC_OFF());
            Assert.Equal(RobotStandIn.Robot.RtcOff, robot.RTC_move(0, 100, A));
        }

        [Fact]
        public async Task Job20_robot_script_lines_are_sent()
        {
            astorino robot = Ready();
            Assert.Equal(0, robot.executeASCommand("SPEED 50"));
            Assert.Equal(0, await robot.executeASCommandAsync("HOME"));
            Assert.Equal(RobotStandIn.Robot.EmptyLine, robot.executeASCommand(""));
        }
    }
}
