// Stand-in for the robot, not the robot: it has no arm and no controller. It speaks the library's framed
// protocol over TCP port 23 (or over any Stream, such as a serial line bridged by socat), keeps one plain
// robot state that every connection shares, and answers mDNS questions for the robot's name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Makaretu.Dns;

namespace RobotStandIn
{
    public class Robot
    {
        /// <summary>
        /// The mDNS name that findEthernet resolves.
        /// </summary>
        public const string Name = "astorino.local";

        // NACK codes of the stand-in. The last one stays readable through 0x62 until reset.
        public const byte BadChecksum = 0x11;
        public const byte UnknownCommand = 0x12;
        public const byte MotionRefused = 0x13;
        public const byte NoSuchPoint = 0x14;
        public const byte NoSuchProgram = 0x15;
        public const byte RtcOff = 0x16;
        public const byte EmptyLine = 0x17;
        public const byte OutOfRange = 0x18;

        private const byte ACK = 0x06;
        private const byte NACK = 0xCC;
        private const byte MC = 0xAA;

        // Set by the outside world only: status bits that no command sets (hall sensors among them),
        // inputs, sensors and texts.
        public byte[] Status = new byte[5];
        public byte[] IO = new byte[18];
        public double[] JointVelocity = new double[7];
        public double[] TcpVelocity = new double[7];
        public double[] Accelerometer = new double[3];
        public byte CpuTemperature;
        public string SerialNumber = "";
        public string FirmwareVersion = "";
        public List<string> Programs = new List<string>();

        // Kept as sent; nothing reads them back.
        public byte UartTimeout;
        public int Work;

        private readonly object _lock = new object();
        private double[] position = new double[7];
        private double[] home = new double[7];
        private double[][] tools = { null, new double[6], new double[6], new double[6] };
        private double[][] jointPoints = new double[100][];
        private double[][] transPoints = new double[100][];
        private double[] rtcOffsets = new double[6];
        private bool rtcOn;
        private byte monitorSpeed;
        private byte errorCode;
        private string mainProgram = "";
        private string selectedProgram = "";

        /// <summary>
        /// Listens on TCP port 23 of every address, serving each connection on its own, and answers
        /// mDNS questions for Name with this machine's IPv4 addresses.
        /// </summary>
        public void Start()
        {
            TcpListener listener = new TcpListener(IPAddress.Any, 23);
            listener.Start();
            OnThread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    OnThread(() => Serve(client.GetStream()));
                }
            });

            DomainName name = new DomainName(Name);
            MulticastService mdns = new MulticastService();
            mdns.QueryReceived += (sender, e) =>
            {
                if (!e.Message.Questions.Any(q => q.Name == name && (q.Type == DnsType.A || q.Type == DnsType.ANY)))
                    return;
                Message answer = e.Message.CreateResponse();
                foreach (IPAddress address in MulticastService.GetIPAddresses().Where(a => a.AddressFamily == AddressFamily.InterNetwork))
                    answer.Answers.Add(new ARecord { Name = name, Address = address });
                mdns.SendAnswer(answer, false);
            };
            mdns.Start();
        }

        private static void OnThread(ThreadStart work)
        {
            new Thread(work) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Reads requests from stream and writes one reply frame for each until the stream ends.
        /// </summary>
        public void Serve(Stream stream)
        {
            // Frames of a streamed list still to send, one after each ACK of the library.
            Queue<byte[]> pending = new Queue<byte[]>();
            try
            {
                byte[] request;
                while ((request = ReadFrame(stream)) != null)
                {
                    byte[] reply;
                    lock (_lock)
                    {
                        reply = Answer(request, pending);
                    }
                    Console.WriteLine("0x{0:X2} -> {1}", request[2], Describe(reply));
                    if (reply != null)
                        stream.Write(reply, 0, reply.Length);
                }
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Total length of a request with a fixed layout, as the library's senders build it.
        /// </summary>
        private static int FrameLength(byte cmd)
        {
            switch (cmd)
            {
                case 0x39: case 0x3F: case 0x41: case 0x56: case 0x5F: case 0x60: case 0x6F:
                    return 5;
                case 0x3A: case 0x49: case 0x4C:
                    return 6;
                case 0x2F:
                    return 7;
                case 0x4D: case 0x4F:
                    return 9;
                case 0x65:
                    return 10;
                case 0x68: case 0x69:
                    return 13;
                case 0x58: case 0x59:
                    return 16;
                case 0x48: case 0x53:
                    return 29;
                case 0x23: case 0x54: case 0x55:
                    return 32;
                case 0x5C:
                    return 34;
                case 0x4E: case 0x50:
                    return 36;
                case 0x6A: case 0x6B:
                    return 40;
                case 0x61:
                    return 64;
                default:
                    return 4;
            }
        }

        /// <summary>
        /// Skips to the start bytes 01 02 and reads one request. Returns null when the stream ends.
        /// </summary>
        private static byte[] ReadFrame(Stream stream)
        {
            int previous = -1;
            int current;
            while ((current = stream.ReadByte()) >= 0 && !(previous == 0x01 && current == 0x02))
                previous = current;
            int cmd = current < 0 ? -1 : stream.ReadByte();
            if (cmd < 0)
                return null;
            List<byte> frame = new List<byte> { 0x01, 0x02, (byte)cmd };
            int b;
            bool text = cmd == 0x43 || cmd == 0x44 || cmd == 0x4B;
            if (text)
            {
                // Text ends with ETX 0x03, then the checksum.
                do
                {
                    if ((b = stream.ReadByte()) < 0)
                        return null;
                    frame.Add((byte)b);
                }
                while (b != 0x03);
            }
            int length = text ? frame.Count + 1 : FrameLength((byte)cmd);
            while (true)
            {
                while (frame.Count < length)
                {
                    if ((b = stream.ReadByte()) < 0)
                        return null;
                    frame.Add((byte)b);
                }
                // Tool data carries six or more values: one more value follows while the sum fails.
                if (cmd != 0x48 || Sum(frame, frame.Count - 1) == frame[frame.Count - 1] || length >= 4 + 4 * 16 + 1)
                    return frame.ToArray();
                length += 4;
            }
        }

        private static byte Sum(IList<byte> frame, int count)
        {
            int sum = 0;
            for (int i = 0; i < count; i++)
                sum += frame[i];
            return (byte)sum;
        }

        private static byte[] Frame(byte cmd, IEnumerable<byte> payload)
        {
            List<byte> frame = new List<byte> { 0x01, 0x02, cmd };
            frame.AddRange(payload);
            frame.Add(Sum(frame, frame.Count));
            return frame.ToArray();
        }

        private static byte[] Reply(byte code)
        {
            return Frame(code, new byte[0]);
        }

        private static string Describe(byte[] reply)
        {
            if (reply == null)
                return "no reply";
            if (reply[2] == ACK)
                return "ACK";
            if (reply[2] == MC)
                return "motion complete";
            if (reply[2] == NACK)
                return string.Format("NACK 0x{0:X2}", reply[3]);
            return "data";
        }

        /// <summary>
        /// Values as big-endian int32 thousandths.
        /// </summary>
        private static IEnumerable<byte> Values(double[] values)
        {
            foreach (double value in values)
            {
                int v = (int)Math.Round(value * 1000);
                yield return (byte)(v >> 24);
                yield return (byte)(v >> 16);
                yield return (byte)(v >> 8);
                yield return (byte)v;
            }
        }

        private static double[] Read(byte[] frame, int offset, int count)
        {
            double[] values = new double[count];
            for (int i = 0; i < count; i++)
            {
                int at = offset + i * 4;
                values[i] = (frame[at] << 24 | frame[at + 1] << 16 | frame[at + 2] << 8 | frame[at + 3]) / 1000.0;
            }
            return values;
        }

        private static IEnumerable<byte> Text(string text)
        {
            return Encoding.ASCII.GetBytes(text).Concat(new byte[] { 0x03 });
        }

        private static string Text(byte[] frame)
        {
            return Encoding.ASCII.GetString(frame, 3, frame.Length - 5);
        }

        private byte[] Nack(byte code)
        {
            errorCode = code;
            return Frame(NACK, new[] { code });
        }

        private void SetBit(int statusByte, int bit, bool on)
        {
            if (on)
                Status[statusByte] |= (byte)(1 << bit);
            else
                Status[statusByte] &= (byte)~(1 << bit);
        }

        private double[][] Table(byte type)
        {
            if (type == 0)
                return jointPoints;
            if (type == 1)
                return transPoints;
            return null;
        }

        /// <summary>
        /// A copy of a stored point, or null when the type or index holds none.
        /// </summary>
        private double[] Point(byte type, byte index)
        {
            double[][] table = Table(type);
            if (table == null || index >= table.Length || table[index] == null)
                return null;
            return (double[])table[index].Clone();
        }

        private static double[] Approach(double[] point, double offset)
        {
            if (point != null)
                point[2] += offset;
            return point;
        }

        /// <summary>
        /// Moves at once to target with motors on and no emergency stop.
        /// </summary>
        private byte[] Move(double[] target)
        {
            if ((Status[0] & 0x40) == 0 || (Status[0] & 0x04) != 0)
                return Nack(MotionRefused);
            if (target == null)
                return Nack(NoSuchPoint);
            position = target;
            return Reply(MC);
        }

        private byte[] List(Queue<byte[]> pending, IEnumerable<byte[]> frames)
        {
            foreach (byte[] frame in frames)
                pending.Enqueue(frame);
            pending.Enqueue(Reply(ACK));
            return pending.Dequeue();
        }

        private IEnumerable<byte[]> Points(byte cmd, double[][] table)
        {
            for (int i = 0; i < table.Length; i++)
            {
                if (table[i] != null)
                    yield return Frame(cmd, new[] { (byte)i }.Concat(Values(table[i])));
            }
        }

        private byte[] Answer(byte[] f, Queue<byte[]> pending)
        {
            byte cmd = f[2];
            if (Sum(f, f.Length - 1) != f[f.Length - 1])
                return Nack(BadChecksum);
            if (cmd == ACK)
                return pending.Count > 0 ? pending.Dequeue() : null;
            pending.Clear();
            switch (cmd)
            {
                case 0x19: case 0x24: case 0x25: case 0x45: case 0x6C: case 0x6D:
                    break;
                case 0x20: SetBit(0, 6, true); break;
                case 0x21: SetBit(0, 6, false); break;
                case 0x22:
                    SetBit(0, 2, false);
                    SetBit(0, 1, false);
                    errorCode = 0;
                    break;
                case 0x5A:
                    SetBit(0, 2, true);
                    SetBit(0, 1, true);
                    SetBit(0, 6, false);
                    break;
                case 0x30: SetBit(0, 4, true); break;
                case 0x31: SetBit(0, 4, false); break;
                case 0x2B: SetBit(0, 3, true); break;
                case 0x3C: SetBit(0, 3, false); break;
                case 0x32: SetBit(1, 2, true); break;
                case 0x33: SetBit(1, 2, false); break;
                case 0x34: SetBit(1, 5, true); break;
                case 0x35: SetBit(1, 5, false); break;
                case 0x36: SetBit(1, 4, true); break;
                case 0x37: SetBit(1, 4, false); break;
                case 0x2C: case 0x2D: case 0x2E:
                    Status[3] = (byte)((Status[3] & 0x1F) | (cmd - 0x2C) << 5);
                    break;
                case 0x63: case 0x64: Work = cmd - 0x62; break;
                case 0x6F: UartTimeout = f[3]; break;
                case 0x39: monitorSpeed = f[3]; break;
                case 0x23: home = Read(f, 3, 7); break;
                case 0x5D: home = (double[])position.Clone(); break;
                case 0x51: rtcOn = true; break;
                case 0x52: rtcOn = false; break;
                case 0x53: rtcOffsets = Read(f, 3, 6); break;
                case 0x3A: case 0x4C:
                    // Outputs n: bit (n - 1) % 8 of byte 8 + (n - 1) / 8. Internal 1 to 8: byte 17, 9 to 16: byte 16.
                    int n = f[3] - 1;
                    int at = cmd == 0x3A ? 8 + n / 8 : n < 8 ? 17 : 16;
                    if (n < 0 || (cmd == 0x3A ? n >= 64 : n >= 16))
                        return Nack(OutOfRange);
                    if (f[4] != 0)
                        IO[at] |= (byte)(1 << n % 8);
                    else
                        IO[at] &= (byte)~(1 << n % 8);
                    break;
                case 0x3F: case 0x41:
                    if (f[3] >= 100)
                        return Nack(OutOfRange);
                    Table((byte)(cmd == 0x3F ? 0 : 1))[f[3]] = (double[])position.Clone();
                    break;
                case 0x49:
                    if (Table(f[4]) == null || f[3] >= 100)
                        return Nack(OutOfRange);
                    Table(f[4])[f[3]] = null;
                    break;
                case 0x48:
                    if (f[3] < 1 || f[3] > 3)
                        return Nack(OutOfRange);
                    tools[f[3]] = Read(f, 4, 6);
                    break;
                case 0x43: case 0x44:
                    if (!Programs.Contains(Text(f)))
                        return Nack(NoSuchProgram);
                    if (cmd == 0x43)
                        mainProgram = Text(f);
                    else
                        selectedProgram = Text(f);
                    break;
                case 0x4B:
                    if (Text(f).Length == 0)
                        return Nack(EmptyLine);
                    Console.WriteLine("script: " + Text(f));
                    break;
                case 0x26: return Frame(cmd, IO);
                case 0x27:
                    byte[] status = (byte[])Status.Clone();
                    status[0] = (byte)(position.SequenceEqual(home) ? status[0] | 0x80 : status[0] & 0x7F);
                    return Frame(cmd, status);
                case 0x28: case 0x29: return Frame(cmd, Values(position));
                case 0x66: return Frame(cmd, Values(TcpVelocity));
                case 0x67: return Frame(cmd, Values(JointVelocity));
                case 0x6E: return Frame(cmd, Values(Accelerometer));
                case 0x5B: return Frame(cmd, new[] { CpuTemperature });
                case 0x5E: return Frame(cmd, new[] { monitorSpeed });
                case 0x62: return Frame(cmd, new[] { errorCode });
                case 0x2A: return Frame(cmd, Text(SerialNumber));
                case 0x38: return Frame(cmd, Text(FirmwareVersion));
                case 0x47: return Frame(cmd, Text(mainProgram));
                case 0x57: return Frame(cmd, Text(selectedProgram));
                // No arm model: the kinematics answer with the values they were sent.
                case 0x54: case 0x55: case 0x58: case 0x59:
                    return Frame(cmd, f.Skip(3).Take(f.Length - 4));
                case 0x56:
                    if (f[3] < 1 || f[3] > 3)
                        return Nack(OutOfRange);
                    return Frame(cmd, new[] { f[3] }.Concat(Values(tools[f[3]])));
                case 0x5F: case 0x60:
                    double[] point = Point((byte)(cmd == 0x60 ? 0 : 1), f[3]);
                    if (point == null)
                        return Nack(NoSuchPoint);
                    return Frame(cmd, new[] { f[3] }.Concat(Values(point)));
                case 0x3D: return List(pending, Points(cmd, transPoints));
                case 0x3E: return List(pending, Points(cmd, jointPoints));
                case 0x46: return List(pending, Programs.Select(p => Frame(cmd, Text(p))).ToList());
                case 0x3B:
                    byte[] zero = Move((double[])position.Clone());
                    if (zero[2] == MC)
                        SetBit(1, 1, true);
                    return zero;
                case 0x2F: return Move((double[])home.Clone());
                case 0x4D: case 0x4F: return Move(Point(f[3], f[4]));
                case 0x4E: case 0x50: return Move(Read(f, 7, 7));
                case 0x61: return Move(Read(f, 35, 7));
                case 0x65: return Move(Point(f[3], f[4]) == null ? null : Point(f[3], f[5]));
                case 0x68: case 0x69: return Move(Approach(Point(f[3], f[4]), Read(f, 8, 1)[0]));
                case 0x6A: case 0x6B: return Move(Approach(Read(f, 7, 7), Read(f, 35, 1)[0]));
                case 0x5C:
                    if (!rtcOn)
                        return Nack(RtcOff);
                    double[] target = Read(f, 5, 7);
                    for (int i = 0; i < 6; i++)
                        target[i] += rtcOffsets[i];
                    return Move(target);
                default:
                    return Nack(UnknownCommand);
            }
            return Reply(ACK);
        }
    }
}
