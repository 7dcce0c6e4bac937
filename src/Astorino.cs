using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Zeroconf;

namespace astorino_lib
{
    public class astorino
    {
        // Network Stream for Ethernet
        private NetworkStream netStream;

        // Define the port objects
        private SerialPort COM = new SerialPort();
        private TcpClient Client = new TcpClient();

        private List<String> programsName = new List<String>();
        private double[,] transPoints = new double[100, 8];
        private double[,] jointPoints = new double[100, 8];

        private double[] Tool1 = new double[6];
        private double[] Tool2 = new double[6];
        private double[] Tool3 = new double[6];

        private int robotErrorCode;
        private string mainProgramName = "";
        private string selectedProgramName = "";
        private string firmwareVersionText;
        private string serialNumberText = "";

        // Define the return parameters
        private double[] pose = new double[7];
        private double[] abs_vel = new double[7];
        private double[] jt_vel = new double[7];
        private double[] joints = new double[7];
        private double[] home = new double[7];
        private double[] forw = new double[7];
        private double[] inv = new double[7];
        private double[] oat = new double[3];
        private double[] euler = new double[3];
        private double[] accData = new double[3];

        private int monitorSpeed;

        private byte errorCode;
        private byte cpu_temp;

        private byte[] status = new byte[5];
        private byte[] IO = new byte[18];

        // Protocol Specifications
        private byte[] _buffer = new byte[4096];
        /// <summary>
        /// Every frame starts with these two bytes in both directions. ExtractFrame uses them as
        /// the only frame boundary, so a payload that itself holds 0x01 0x02 would be split there.
        /// </summary>
        private byte[] startBytes = { 0x01, 0x02 };

        // Response bytes
        private const byte ACK = 0x06;
        /// <summary>
        /// A NACK reply carries the robot's error code in byte 3. DecodeResponse copies it into
        /// errorCode and returns -1.
        /// </summary>
        private const byte NACK = 0xCC;
        /// <summary>
        /// Motion-complete marker. DecodeResponse returns 2 for it, and the motion senders stop
        /// waiting only on this value or on a NACK.
        /// </summary>
        private const byte MC = 0xAA;

        // Comms timeouts in ms
        private int _timeOut = 1000; //in ms
        /// <summary>
        /// 300000 ms is five minutes. Motion commands, setMotorOff with the status bit set and
        /// script commands wait this long, because the reply comes only when the move ends.
        /// </summary>
        private int _motionTimeOut = 300000;

        /// <summary>
        /// Count of valid bytes at the front of _buffer. Bytes past this index are stale.
        /// ExtractFrame lowers it as frames are consumed.
        /// </summary>
        int _bufferIndex;

        private string _version = "1.0.0";

        /// <summary>
        /// LOW LEVEL COMMUNICATION FUNCTIONS
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private bool sendData(byte[] data)
        {
            if (COM.IsOpen)
            {
                COM.Write(data, 0, data.Length);
                return true;
            }
            else if (Client.Connected && Client != null && netStream != null)
            {
                try
                {
                    netStream.Write(data, 0, data.Length);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return false;
        }
        private static int ConvertBitsToInt(bool bit0, bool bit1, bool bit2)
        {
            int result = 0;

            // Set bit 0
            if (bit0)
                result |= (1 << 0);

            // Set bit 1
            if (bit1)
                result |= (1 << 1);

            // Set bit 2
            if (bit2)
                result |= (1 << 2);

            return result;
        }
        /// <summary>
        /// Checksum is the 8-bit sum of the first size bytes, with the carry dropped. For { 0x01,
        /// 0x02, 0x24 } it is 0x27. Because size is a byte, a frame longer than 256 bytes cannot be
        /// summed in full.
        /// </summary>
        private byte getCRC(byte[] buffer, byte size)
        {
            UInt16 c = 0;
            for (byte index = 0; index < size; index++)
                c += buffer[index];
            // Keeping only the low byte makes the sum wrap. For example, 0x01 + 0x02 + 0xCC + 0x20
            // = 0xEF, and 0x80 + 0x90 = 0x110 becomes 0x10.
            return (byte)(c & 0xff);
        }
        // Helper method to extract a string from the byte array
        static string ExtractString(byte[] byteArray, int startIndex)
        {
            // Find the end index of the string (ETX = 0x03)
            int endIndex = Array.IndexOf(byteArray, (byte)0x03, startIndex);

            // If ETX is not found, return an empty string
            if (endIndex == -1)
                return "";

            // Calculate the length of the substring
            byte[] strBytes = new byte[endIndex - startIndex];
            Array.Copy(byteArray, startIndex, strBytes, 0, endIndex - startIndex);

            // Convert the extracted bytes to a string
            return Encoding.ASCII.GetString(strBytes);
        }
        /// <summary>
        /// Low-Level Protocol Handling
        /// </summary>
        /// <param name="startBytes"></param>
        /// <returns></returns>
        private byte[] ExtractFrame(byte[] startBytes)
        {
            // Any bytes before the first start marker are thrown away when the frame is consumed,
            // because the shift below starts from endIndex, not from startIndex.
            int startIndex = FindStartBytes(startBytes);
            if (startIndex >= 0)
            {
                //Search for the next occurrence of startBytes after startIndex
                int endIndex = _bufferIndex; // Assume end is at the current buffer end if no new start is found
                for (int i = startIndex + startBytes.Length; i <= _bufferIndex - startBytes.Length; i++)
                {
                    if (IsStartBytes(i, startBytes))
                    {
                        endIndex = i;
                        break; // Found the start of the next frame, exit loop
                    }
                }
                //Calculate the length of the frame and copy it out
                int frameLength = endIndex - startIndex;
                byte[] frame = new byte[frameLength];
                Buffer.BlockCopy(_buffer, startIndex, frame, 0, frameLength);
                // With no next start marker the frame may still be arriving: it is whole only once
                // its last byte is the checksum of the bytes before it.
                if (endIndex == _bufferIndex && (frameLength < 4 || frame[frameLength - 1] != getCRC(frame, (byte)(frameLength - 1))))
                    return null;
                //Consume the buffer up to the endIndex
                _bufferIndex -= endIndex;
                Buffer.BlockCopy(_buffer, endIndex, _buffer, 0, _bufferIndex);
                return frame;
            }
            return null;
        }
        private int FindStartBytes(byte[] startBytes)
        {
            for (int i = 0; i <= _bufferIndex - startBytes.Length; i++)
            {
                if (IsStartBytes(i, startBytes))
                {
                    return i;
                }
            }
            return -1;
        }
        private bool IsStartBytes(int index, byte[] startBytes)
        {
            // Guards the compare loop against reading past the fixed 4096-byte buffer.
            if (index + startBytes.Length > _buffer.Length)
            {
                return false;
            }
            for (int i = 0; i < startBytes.Length; i++)
            {
                if (_buffer[index + i] != startBytes[i])
                {
                    return false;
                }
            }
            return true;
        }
        private byte ValidateResponse(byte[] buffer)
        {
            // The last byte of every received frame is treated as the checksum over all bytes
            // before it. A frame of length 0 would index -1 here.
            byte receivedCRC = buffer[buffer.Length - 1];
            byte calculatedCRC = getCRC(buffer, (byte)(buffer.Length - 1));
            if (receivedCRC == calculatedCRC)
                return 0;
            // errorCode is set only on a mismatch. A passing check leaves any earlier code in
            // place.
            errorCode = 1;
            return 1;
        }
        private bool IsBitSet(byte b, int pos)
        {
            return (b & (1 << pos)) != 0;
        }
        /// <summary>
        /// Returns 1 for ACK, -1 for NACK (errorCode set from byte 3), 2 for motion complete, and 0
        /// for every data reply or unknown command byte. The data replies fill the matching cached
        /// field as a side effect.
        /// </summary>
        private int DecodeResponse(byte[] buffer)
        {
            int i = 0;
            // Byte 2 is the command or response code. Data payloads start at byte 3, or at byte 4
            // when byte 3 carries an index.
            switch (buffer[2])
            {
                case ACK:
                    errorCode = 0;
                    return 1;
                case NACK:
                    errorCode = buffer[3];
                    return -1;
                case MC:
                    return 2;
                // Status reply: five status bytes S0 to S4. The is...() queries read single bits
                // from these.
                case 0x27:
                    status[0] = buffer[3]; //S0
                    status[1] = buffer[4]; //S1
                    status[2] = buffer[5]; //S2
                    status[3] = buffer[6]; //S3
                    status[4] = buffer[7]; //S4
                    break;
                // I/O reply: 18 bytes. Bytes 0 to 7 are input groups, 8 to 15 are output groups,
                // and 16 and 17 are internal signals, as used by readInput, readOutput and
                // readInternal.
                case 0x26:
                    for (i = 0; i < 18; i++)
                        IO[i] = buffer[i + 3];
                    break;
                // Each value is a big-endian signed 32-bit integer in thousandths. 0x0001E240 =
                // 123456 gives 123.456. The reverse is needed on little-endian hosts.
                case 0x28:
                    for (i = 0; i < 7; i++)
                    {
                        byte[] tmp = new byte[4];
                        Array.Copy(buffer, 3 + i * 4, tmp, 0, 4);
                        if (BitConverter.IsLittleEndian)
                            Array.Reverse(tmp);
                        double value = BitConverter.ToInt32(tmp, 0);
                        // The divisor is the float 1000.0f. It is promoted to double, so the
                        // result is value / 1000 in double precision.
                        joints[i] = value / 1000.0f;
                    }
                    break;
                case 0x29:
                    for (i = 0; i < 7; i++)
                    {
                        byte[] tmp = new byte[4];
                        Array.Copy(buffer, 3 + i * 4, tmp, 0, 4);
                        if (BitConverter.IsLittleEndian)
                            Array.Reverse(tmp);
                        double value = BitConverter.ToInt32(tmp, 0);
                        pose[i] = value / 1000.0f;
                    }
                    break;
                case 0x2A:
                    serialNumberText = ExtractString(buffer, 3);
                    break;
                case 0x38:
                    firmwareVersionText = ExtractString(buffer, 3);
                    break;
                case 0x46:
                    // Handle multiple call. If this value is already in the list, do not re-add it.
                    string prg = ExtractString(buffer, 3);
                    if(!programsName.Contains(prg))
                        programsName.Add(prg);
                    break;
                case 0x47:
                    mainProgramName = ExtractString(buffer, 3);
                    break;
                case 0x57:
                    selectedProgramName = ExtractString(buffer, 3);
                    break;
                // Byte 3 is the point index, used directly as the row. An index above 99 would
                // fall outside the 100-row table.
                case 0x3D:
                    for (i = 0; i < 7; i++)
                    {
                        byte[] tmp = new byte[4];
                        Array.Copy(buffer, 4 + i * 4, tmp, 0, 4);
                        if (BitConverter.IsLittleEndian)
                            Array.Reverse(tmp);
                        double value = BitConverter.ToInt32(tmp, 0);
                        transPoints[buffer[3], i] = value / 1000.0f;
                    }
                    // Column 7 marks the row as filled from the robot. Rows never received keep 0
                    // there.
                    transPoints[buffer[3], 7] = 1;
                    break;
                case 0x3E:
                    for (i = 0; i < 7; i++)
                    {
                        byte[] tmp = new byte[4];
                        Array.Copy(buffer, 4 + i * 4, tmp, 0, 4);
                        if (BitConverter.IsLittleEndian)
                            Array.Reverse(tmp);
                        double value = BitConverter.ToInt32(tmp, 0);
                        jointPoints[buffer[3], i] = value / 1000.0f;
                    }
                    jointPoints[buffer[3], 7] = 1;
                    break;
                // Tool data holds six values. Byte 3 selects tool 1, 2 or 3. Any other index
                // decodes the values and stores them nowhere.
                case 0x56:
                    for (i = 0; i < 6; i++)
                    {
                        byte[] tmp = new byte[4];
                        Array.Copy(buffer, 4 + i * 4, tmp, 0, 4);
                        if (BitConverter.IsLittleEndian)
                            Array.Reverse(tmp);
                        double value = BitConverter.ToInt32(tmp, 0);
                        if (buffer[3] == 1)
                            Tool1[i] = value / 1000.0f;
                        if (buffer[3] == 2)
                            Tool2[i] = value / 1000.0f;
                        if (buffer[3] == 3)
                            Tool3[i] = value / 1000.0f;
                    }
                    break;
                // The home position reply is stored only here. No public method shown returns it.
                case 0x4A:
                    for (i = 0; i < 7; i++)
                    {
                        byte[] tmp = new byte[4];
                        Array.Copy(buffer, 3 + i * 4, tmp, 0, 4);
                        if (BitConverter.IsLittleEndian)
                            Array.Reverse(tmp);
                        double value = BitConverter.ToInt32(tmp, 0);
                        home[i] = value / 1000.0f;
                    }
                    break;
                case 0x5E:
                    monitorSpeed = buffer[3];
                    break;
                case 0x54:
                    for (i = 0; i < 7; i++)
                    {
                        byte[] tmp = new byte[4];
                        Array.Copy(buffer, 3 + i * 4, tmp, 0, 4);
                        if (BitConverter.IsLittleEndian)
                            Array.Reverse(tmp);
                        double value = BitConverter.ToInt32(tmp, 0);
                        forw[i] = value / 1000.0f;
                    }
                    break;
                case 0x55:
                    for (i = 0; i < 7; i++)
                    {
                        byte[] tmp = new byte[4];
                        Array.Copy(buffer, 3 + i * 4, tmp, 0, 4);
                        if (BitConverter.IsLittleEndian)
                            Array.Reverse(tmp);
                        double value = BitConverter.ToInt32(tmp, 0);
                        inv[i] = value / 1000.0f;
                    }
                    break;
                case 0x58:
                    for (i = 0; i < 3; i++)
                    {
                        byte[] tmp = new byte[4];
                        Array.Copy(buffer, 3 + i * 4, tmp, 0, 4);
                        if (BitConverter.IsLittleEndian)
                            Array.Reverse(tmp);
                        double value = BitConverter.ToInt32(tmp, 0);
                        oat[i] = value / 1000.0f;
                    }
                    break;
                case 0x59:
                    for (i = 0; i < 3; i++)
                    {
                        byte[] tmp = new byte[4];
                        Array.Copy(buffer, 3 + i * 4, tmp, 0, 4);
                        if (BitConverter.IsLittleEndian)
                            Array.Reverse(tmp);
                        double value = BitConverter.ToInt32(tmp, 0);
                        euler[i] = value / 1000.0f;
                    }
                    break;
                case 0x5B:
                    cpu_temp = buffer[3];
                    break;
                // Same layout as the 0x3D bulk reply, but sent one point at a time by
                // readTransformationPoint.
                case 0x5F:
                    for (i = 0; i < 7; i++)
                    {
                        byte[] tmp = new byte[4];
                        Array.Copy(buffer, 4 + i * 4, tmp, 0, 4);
                        if (BitConverter.IsLittleEndian)
                            Array.Reverse(tmp);
                        double value = BitConverter.ToInt32(tmp, 0);
                        transPoints[buffer[3], i] = value / 1000.0f;
                    }
                    transPoints[buffer[3], 7] = 1;
                    break;
                case 0x60:
                    for (i = 0; i < 7; i++)
                    {
                        byte[] tmp = new byte[4];
                        Array.Copy(buffer, 4 + i * 4, tmp, 0, 4);
                        if (BitConverter.IsLittleEndian)
                            Array.Reverse(tmp);
                        double value = BitConverter.ToInt32(tmp, 0);
                        jointPoints[buffer[3], i] = value / 1000.0f;
                    }
                    jointPoints[buffer[3], 7] = 1;
                    break;
                case 0x62:
                    robotErrorCode = buffer[3];
                    break;
                case 0x66:
                    for (i = 0; i < 7; i++)
                    {
                        byte[] tmp = new byte[4];
                        Array.Copy(buffer, 3 + i * 4, tmp, 0, 4);
                        if (BitConverter.IsLittleEndian)
                            Array.Reverse(tmp);
                        double value = BitConverter.ToInt32(tmp, 0);
                        abs_vel[i] = value / 1000.0f;
                    }
                    break;
                case 0x67:
                    for (i = 0; i < 7; i++)
                    {
                        byte[] tmp = new byte[4];
                        Array.Copy(buffer, 3 + i * 4, tmp, 0, 4);
                        if (BitConverter.IsLittleEndian)
                            Array.Reverse(tmp);
                        double value = BitConverter.ToInt32(tmp, 0);
                        jt_vel[i] = value / 1000.0f;
                    }
                    break;
                case 0x6E:
                    for (i = 0; i < 3; i++)
                    {
                        byte[] tmp = new byte[4];
                        Array.Copy(buffer, 3 + i * 4, tmp, 0, 4);
                        if (BitConverter.IsLittleEndian)
                            Array.Reverse(tmp);
                        double value = BitConverter.ToInt32(tmp, 0);
                        accData[i] = value / 1000.0f;
                    }
                    break;
                default:
                    break;
            }
            return 0;
        }
        /// <summary>
        /// Text frame: 01 02 cmd, ASCII text, ETX 0x03, then the checksum. For an empty string the
        /// frame is 01 02 cmd 03 and the checksum.
        /// </summary>
        private bool SendFrame(string data, byte cmd)
        {
            byte[] start = { 0x01, 0x02, cmd };
            // ASCII encoding turns any non-ASCII character into '?'. The text must also not
            // contain 0x03, because the reader ends the string at the first 0x03.
            byte[] strBytes = Encoding.ASCII.GetBytes(data);
            byte[] end = { 0x3 };
            byte[] crc = new byte[1];

            // Calculate the total length and create the frame
            byte[] frame = new byte[start.Length + strBytes.Length + end.Length + crc.Length];
            Buffer.BlockCopy(start, 0, frame, 0, start.Length);
            Buffer.BlockCopy(strBytes, 0, frame, start.Length, strBytes.Length);
            Buffer.BlockCopy(end, 0, frame, start.Length + strBytes.Length, end.Length);

            // Calculate and set CRC
            frame[frame.Length - 1] = getCRC(frame, (byte)(frame.Length - 1));
            return sendData(frame);
        }
        /// <summary>
        /// Frame layout: 01 02 cmd index, then four big-endian bytes per value, then the checksum.
        /// Fewer than six values are refused without sending anything.
        /// </summary>
        private bool SendData(byte index, byte cmd, double[] values)
        {
            if (values.Length < 6)
                return false;

            byte[] start = { 0x01, 0x02, cmd };
            byte[] indexBytes = { index };
            byte[] arrayByte = new byte[values.Length * 4];

            for (int k = 0; k < values.Length; k++)
            {
                // Scales to thousandths and truncates toward zero. 1.2345 becomes 1234 (1.234).
                // Values beyond about ±2147483.647 do not fit an int.
                byte[] bytes = BitConverter.GetBytes((int)(values[k] * 1000));
                // Reversed without checking BitConverter.IsLittleEndian, so the big-endian order
                // holds only on little-endian hosts.
                Array.Reverse(bytes);
                Buffer.BlockCopy(bytes, 0, arrayByte, k * 4, 4);
            }

            // Calculate the total length before CRC
            int totalLength = start.Length + indexBytes.Length + arrayByte.Length;
            byte[] data = new byte[totalLength + 1];

            // Copy the data into the buffer
            Buffer.BlockCopy(start, 0, data, 0, start.Length);
            Buffer.BlockCopy(indexBytes, 0, data, start.Length, indexBytes.Length);
            Buffer.BlockCopy(arrayByte, 0, data, start.Length + indexBytes.Length, arrayByte.Length);

            // Calculate CRC, excluding the last byte where CRC will be placed
            data[data.Length - 1] = getCRC(data, (byte)totalLength); // Place the CRC at the end of the data array
            return sendData(data);
        }
        /// <summary>
        /// Polls serial and TCP until a frame starting with startBytes can be cut from _buffer, or
        /// until timeout ms pass. The loop spins without sleeping.
        /// </summary>
        private byte[] WaitForResponse(byte[] startBytes, int timeout)
        {
            DateTime startTime = DateTime.Now;
            byte[] response = new byte[4096];

            while ((DateTime.Now - startTime).TotalMilliseconds < timeout)
            {
                // Process USB port input if it is open
                if (COM.IsOpen)
                {
                    while (COM.BytesToRead > 0)
                    {
                        int data = COM.ReadByte();
                        if (data == -1)
                            break; // End of stream

                        // Bytes that arrive once the 4096-byte buffer is full are read and
                        // dropped.
                        if (_bufferIndex < _buffer.Length)
                        {
                            _buffer[_bufferIndex] = (byte)data;
                            _bufferIndex++;
                        }
                    }

                    response = ExtractFrame(startBytes);
                    if (response != null)
                    {
                        return response; // Return the first complete frame found
                    }
                }

                // Check network stream for data if connected
                if (Client.Connected)
                {
                    while (netStream.DataAvailable)
                    {
                        int data = netStream.ReadByte();
                        if (data == -1)
                            break; // End of stream

                        if (_bufferIndex < _buffer.Length)
                        {
                            _buffer[_bufferIndex] = (byte)data;
                            _bufferIndex++;
                        }
                    }

                    response = ExtractFrame(startBytes);
                    if (response != null)
                    {
                        return response; // Return the first complete frame found
                    }
                }

            }

            // If we have waited for the timeout and nothing arrived, we return the buffer containing the timeout error code.
            response = new byte[] { 0x01, 0x02, NACK, 0x20, 0xEF };
            return response;
        }
        /// <summary>
        /// Same as WaitForResponse, but TCP bytes are read asynchronously and each pass waits 1 ms.
        /// Both versions share _buffer and _bufferIndex, so only one wait may run at a time.
        /// </summary>
        private async Task<byte[]> WaitForResponseAsync(byte[] startBytes, int timeout)
        {
            DateTime startTime = DateTime.Now;
            byte[] response = new byte[125];
            while ((DateTime.Now - startTime).TotalMilliseconds < timeout)
            {
                // Process USB port input if it is open
                if (COM.IsOpen)
                {
                    while (COM.BytesToRead > 0)
                    {
                        int data = COM.ReadByte();
                        if (data == -1)
                            break; // End of stream
                        if (_bufferIndex < _buffer.Length)
                        {
                            _buffer[_bufferIndex] = (byte)data;
                            _bufferIndex++;
                        }
                    }

                    response = ExtractFrame(startBytes);
                    if (response != null)
                    {
                        return response; // Return the first complete frame found
                    }
                }

                // Check network stream for data asynchronously if connected
                if (Client.Connected)
                {
                    while (netStream.DataAvailable)
                    {
                        byte[] buffer = new byte[1];
                        int bytesRead = await netStream.ReadAsync(buffer, 0, 1); // Asynchronously read one byte
                        if (bytesRead == 0)
                            break; // End of stream

                        if (_bufferIndex < _buffer.Length)
                        {
                            _buffer[_bufferIndex] = buffer[0];
                            _bufferIndex++;
                        }
                    }

                    response = ExtractFrame(startBytes);
                    if (response != null)
                    {
                        return response; // Return the first complete frame found
                    }
                }

                // Brief delay to yield thread execution and reduce CPU load
                await Task.Delay(1);
            }
            // If we have waited for the timeout and nothing arrived, we return the buffer containing the timeout error code.
            response = new byte[] { 0x01, 0x02, NACK, 0x20, 0xEF };
            return response;
        }
        /// <summary>
        /// Sends a command with no payload and waits up to _timeOut for one reply. Returns 0 on ACK
        /// or data, the robot code on NACK, 1 on a bad checksum, 0xFE when the send fails and 0xFF
        /// with no open link.
        /// </summary>
        private byte sendCommand(byte cmd)
        {
            byte error = 0;
            if (COM.IsOpen || Client.Connected)
            {
                byte[] frame = { 0x01, 0x02, cmd, 0x00 };
                // The checksum covers bytes 0 to 2. For command 0x24 it is 0x27.
                frame[3] = getCRC(frame, 3);
                if (sendData(frame))
                {
                    byte[] buffer = WaitForResponse(startBytes, _timeOut);
                    error = ValidateResponse(buffer);
                    if (error == 0)
                    {
                        if (DecodeResponse(buffer) < 0)
                            return errorCode;
                        return 0;
                    }
                    return error;
                }
                errorCode = 0xFE;
                return 0xFE;
            }
            errorCode = 0xFF;
            return 0xFF;
        }
        /// <summary>
        /// Keeps reading replies until motion complete (returns 0) or NACK (returns errorCode).
        /// Each ACK or data frame in between starts a new full _motionTimeOut wait, so the total
        /// wait has no fixed bound.
        /// </summary>
        private async Task<byte> sendCommandMotionAsync(byte cmd)
        {
            byte error = 0;
            if (COM.IsOpen || Client.Connected)
            {
                byte[] frame = { 0x01, 0x02, cmd, 0x00 };
                frame[3] = getCRC(frame, 3);
                int result = 0;
                if (sendData(frame))
                {
                    do
                    {
                        byte[] buffer = await WaitForResponseAsync(startBytes, _motionTimeOut);
                        error = ValidateResponse(buffer);
                        if (error != 0)
                            return error;
                        result = DecodeResponse(buffer);
                        if (result == 2)
                            return 0;
                    }
                    while (result != -1);
                    return errorCode;
                }
                return 0xFE;
            }
            return 0xFF;
        }
        /// <summary>
        /// Unlike the single-byte overload, this one reads exactly one reply. A plain ACK returns 0
        /// at once, without waiting for motion complete.
        /// </summary>
        private async Task<byte> sendCommandMotionAsync(byte cmd, byte spd, byte acc, byte dec)
        {
            byte error = 0;
            if (COM.IsOpen || Client.Connected)
            {
                byte[] frame = { 0x01, 0x02, cmd, spd, acc, dec, 0x00 };
                frame[6] = getCRC(frame, 6);
                int result = 0;
                if (sendData(frame))
                {
                    byte[] buffer = await WaitForResponseAsync(startBytes, _motionTimeOut);
                    error = ValidateResponse(buffer);
                    if (error == 0)
                    {
                        result = DecodeResponse(buffer);
                        if (result == 2)
                            return 0;
                        if (result == -1)
                            return errorCode;
                        return 0;
                    }
                    return error;
                }
                return 0xFE;
            }
            return 0xFF;
        }
        private byte sendCommandMotion(byte cmd)
        {
            byte error = 0;
            if (COM.IsOpen || Client.Connected)
            {
                byte[] frame = { 0x01, 0x02, cmd, 0x00 };
                frame[3] = getCRC(frame, 3);
                int result = 0;
                if (sendData(frame))
                {
                    do
                    {
                        byte[] buffer = WaitForResponse(startBytes, _motionTimeOut);
                        error = ValidateResponse(buffer);
                        if (error != 0)
                            return error;
                        result = DecodeResponse(buffer);
                        if (result == 2)
                            return 0;
                    }
                    while (result != -1);
                    return errorCode;
                }
                return 0xFE;
            }
            return 0xFF;
        }
        private byte sendCommandMotion(byte cmd, byte spd, byte acc, byte dec)
        {
            byte error = 0;
            if (COM.IsOpen || Client.Connected)
            {
                byte[] frame = { 0x01, 0x02, cmd, spd, acc, dec, 0x00 };
                frame[6] = getCRC(frame, 6);
                int result = 0;
                if (sendData(frame))
                {
                    byte[] buffer = WaitForResponse(startBytes, _motionTimeOut);
                    error = ValidateResponse(buffer);
                    if (error == 0)
                    {
                        result = DecodeResponse(buffer);
                        if (result == 2)
                            return 0;
                        if (result == -1)
                            return errorCode;
                        return 0;
                    }
                    return error;
                }
                return 0xFE;
            }
            return 0xFF;
        }
        /// <summary>
        /// The Unix path ignores deviceIdSubstring and matches the product id file against "0478"
        /// exactly.
        /// </summary>
        private static string[] FindTeensyPorts(string deviceIdSubstring)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return FindTeensyPortsWindows(deviceIdSubstring);
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux) || RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                return FindTeensyPortsUnix("0478");
            }
            else
            {
                throw new PlatformNotSupportedException("Unsupported platform");
            }
        }
        private static string[] FindTeensyPortsWindows(string deviceIdSubstring)
        {
            List<string> ports = new List<string>();
            using (var searcher = new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE Caption LIKE '%(COM%'"))
            {
                foreach (var obj in searcher.Get())
                {
                    var deviceId = obj["DeviceID"]?.ToString();
                    var caption = obj["Caption"]?.ToString();
                    if (!string.IsNullOrEmpty(deviceId) && deviceId.Contains(deviceIdSubstring))
                    {
                        // A caption such as "USB Serial Device (COM3)" becomes "COM3". Any text
                        // after the closing bracket would also be kept.
                        var port = caption.Substring(caption.LastIndexOf("(COM")).Replace("(", "").Replace(")", "");
                        ports.Add(port);
                    }
                }
            }
            return ports.ToArray();
        }
        private static string[] FindTeensyPortsUnix(string deviceIdSubstring)
        {
            List<string> ports = new List<string>();

            // Search in /sys/bus/usb/devices/ for the device ID
            string[] devDirs = Directory.GetDirectories("/sys/bus/usb/devices/");
            foreach (var dir in devDirs)
            {
                try
                {
                    string idProductPath = Path.Combine(dir, "idProduct");
                    // idProduct holds the product id as text. Trim removes the trailing newline
                    // before the exact comparison.
                    if (File.Exists(idProductPath) && File.ReadAllText(idProductPath).Trim() == deviceIdSubstring)
                    {
                        // Found a direct match for the Teensy; this assumes it's directly accessible

                        // Now search for tty devices under this path. Each is a folder in an
                        // interface folder's tty folder, such as 1-1/1-1:1.0/tty/ttyACM0.
                        var ttyDevs = new List<string>();
                        foreach (var interfaceDir in Directory.GetDirectories(dir, "*:*"))
                            if (Directory.Exists(Path.Combine(interfaceDir, "tty")))
                                ttyDevs.AddRange(Directory.GetDirectories(Path.Combine(interfaceDir, "tty")));
                        foreach (var ttyPath in ttyDevs)
                        {
                            // Maps a tty entry found under the sysfs device folder to its /dev
                            // node of the same name.
                            string ttyDevPath = Path.Combine("/dev", Path.GetFileName(ttyPath));
                            ports.Add(ttyDevPath);
                        }
                    }
                }
                catch (Exception)
                {
                    return null;
                }
            }
            return ports.ToArray();
        }
        /// <summary>
        /// After this, Client and netStream are null. Code that reads Client.Connected without a
        /// null check must not run until Connect creates a new client.
        /// </summary>
        private void CloseConnection()
        {
            if (netStream != null)
            {
                netStream.Close();
                netStream.Dispose();
                netStream = null;
            }

            if (Client != null)
            {
                Client.Close();
                Client.Dispose();
                Client = null;
            }
            if (COM.IsOpen)
                COM.Close();
        }
        private static bool IsValidIPAddress(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return false;
            }

            // Split the input into its octets
            string[] octets = input.Split('.');

            // Check if there are exactly four octets
            if (octets.Length != 4)
            {
                return false;
            }

            // Check each octet individually
            foreach (string octet in octets)
            {
                if (!int.TryParse(octet, out int value))
                {
                    // Return false if the octet is not a valid integer
                    return false;
                }

                // Check if the value is within the valid range for an octet (0-255)
                if (value < 0 || value > 255)
                {
                    return false;
                }
            }

            // If all checks pass, the input is a valid IP address
            return true;
        }

        public string getLibVersion()
        {
            return _version;
        }
        /// <summary>
        /// Retrieves a list of available USB ports used for connecting to devices.
        /// </summary>
        /// <returns>List<string> of port numbers if found, otherwise null</returns>
        public List<string> findUSB()
        {
            // On Windows the id must contain this text. The double backslash is a C# escape for a
            // single backslash in the device id.
            string[] teensyPorts = FindTeensyPorts("USB\\VID_16C0&PID_048");
            List<string> list = new List<string>();
            list.AddRange(teensyPorts);

            if (teensyPorts.Length == 0)    // Check if there are any available ports
                return null;            // Return null if no ports are found
            return list;                // Return the list of ports on success
        }
        /// <summary>
        /// Retrieves a list of IP addresses of robots found on the local network.
        /// </summary>
        /// <returns>List<string> of IP addresses if the lookup succeeded, otherwise null</returns>
        public async Task<List<string>> findEthernet()
        {
            List<string> ips = new List<string>();
            try
            {
                // Resolves the robot's mDNS name. Every address of every responder is added, so
                // one robot can appear more than once.
                var results = await ZeroconfResolver.ResolveAsync("astorino.local.");
                foreach (var result in results)
                {
                    foreach (var ip in result.IPAddresses)
                    {
                        ips.Add(ip);
                    }
                }
                // Return the list of IP addresses
                return ips;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Function to Connect the robot through Serial port.
        /// </summary>
        /// <param name="portName">Number of the Serial port to be fed.</param>
        /// <returns>Returns 0 when the connection was successful, otherwise a non-zero value indicating the error code generated.</returns>
        private byte ConnectUSB(string portName)
        {
            // Close the serial port if it is open
            if (COM.IsOpen)
                COM.Close();

            // Initialize a new Serial object with the specified COM port name at 256000 baud
            COM = new SerialPort(portName, 256_000) { DtrEnable = true };
            try
            {
                COM.Open();  // Attempt to open the serial port
            }
            catch
            {
                return 0xFF;  // Return 0xFF if an exception is caught during the open operation
            }
            return sendCommand(0x24);  // Send a command to the robot and return the response
        }

        /// <summary>
        /// Sets the communication timeout for serial or network operations.
        /// Adjust these values to ensure the program does not stall if the robot becomes unresponsive.
        /// </summary>
        /// <param name="timeOut">Timeout in milliseconds for serial or network communications. Default is 1000 ms.</param>
        public void setTimeOut(int timeOut)
        {
            _timeOut = timeOut;
        }
        /// <summary>
        /// Applies to motion commands, setMotorOff with the status bit set, and script commands. It
        /// has no default setter call, so it stays at 300000 ms until changed.
        /// </summary>
        public void setMotionTimeOut(int timeOut)
        {
            _motionTimeOut = timeOut;
        }
        /// <summary>
        /// Function to Connect the robot through Serial UART port.
        /// </summary>
        /// <param name="portName">Number of the Serial port to be fed.</param>
        /// <returns>Returns 0 when the connection was successful, otherwise a non-zero value indicating the error code generated.</returns>
        public byte ConnectViaUART(string portName)
        {
            // Close the serial port if it is open
            if (COM.IsOpen)
                COM.Close();
            // Initialize a new Serial object with the specified COM port name at 115200 baud
            COM = new SerialPort(portName, 115200);
            try
            {
                COM.Open();  // Attempt to open the serial port
            }
            catch
            {
                return 0xFF;  // Return 0xFF if an exception is caught during the open operation
            }

            return sendCommand(0x19);  // Send a command to the robot and return the response
        }
        /// <summary>
        /// Function to Connect the robot specially USB port or Ethernet Port, this function verifies if the port to verify matches the IP Address function or the USB port.
        /// </summary>
        /// <param name="path">This value can be the port name or the IP address of the robot.</param>
        /// <returns>Returns 0 if the connection was successfully made, otherwise it returns a value associated with a Hexadecimal error code.</returns>
        public byte Connect(string path)
        {
            // A path that contains "COM" (Windows) or starts with "/dev/" (Linux and macOS, as findUSB
            // returns it) is a USB port name
            if (path.Contains("COM") || path.Contains("com") || path.StartsWith("/dev/"))
            {
                // Attempt to connect via USB and return the result
                return ConnectUSB(path);
            }
            // Check if the path is a valid IP address
            else if (IsValidIPAddress(path))
            {
                // Drops any previous TCP link first. This also closes an open serial port, so only
                // one link is active after connecting.
                CloseConnection();

                // Create a new TCP client and connect to the specified IP address at port 23
                Client = new TcpClient();
                // Fixed TCP port 23. A refusal or an unreachable host returns 0xFF, as a port that
                // will not open does for USB.
                try
                {
                    Client.Connect(IPAddress.Parse(path), 23);
                }
                catch
                {
                    return 0xFF;
                }

                // Get the network stream associated with the client
                netStream = Client.GetStream();

                // Send command to the server using the network stream and return the result
                return sendCommand(0x24);
            }

            else
            {
                // Return error code if the path is neither a valid USB port name nor a valid IP address
                return 0xFF;
            }
        }
        /// <summary>
        /// Function to disconnect the robot regardless if it was connected through the USB port or the Ethernet Port.
        /// </summary>
        /// <returns></returns>
        public byte Disconnect()
        {
            // Check if the serial port is open or the client is still connected
            if (COM.IsOpen || Client != null)
            {
                // Send command to the server
                if (sendCommand(0x25) == 0)
                {
                    // If the serial port is open, close it, and close the TCP link too
                    if (COM.IsOpen)
                        COM.Close();
                    Client?.Close();
                    return 0; // Return 0 if the command execution is successful
                }
                return errorCode; // Return error code if the command execution fails
            }

            return 0xFF; // Return 0xFF if neither serial port nor client is connected
        }
        /// <summary>
        /// Cancels any on-going motion command. This includes point-to-point, Arc motion, AccuPath, or joints movements such as Jog or Homing. Motion will be cancelled until a new command arrives.
        /// </summary>
        /// <returns>The function will return 0 if the communication is sucessfull, otherwise it returns a Hexadecimal error code.</returns>
        public byte cancelMotion()
        {
            // Send command to the server
            return sendCommand(0x45);
        }
        /// <summary>
        /// Stops any motion and puts the robot in an error state. In this state no motion will be possible until the robot is restarted and reset.
        /// </summary>
        /// <returns>Returns 0 if the communication is sucessfull, otherwise it returns a Hexadecimal error code.</returns>
        public byte emergencyStop()
        {
            // Send command to the server
            return sendCommand(0x5A);
        }

        /// <summary>
        /// Allows to perform Forward Kinematics calculations. Given the joints values of the 7-axes in degrees (mm for first axes in case is a linear track), it returns the cartesian position of the robot.
        /// </summary>
        /// <param name="jt1">Joint 1 (j1) value, 1st axes rotational motion (mm motion if track is enabled), in degree (mm).</param>
        /// <param name="jt2">Joint 2 (j2) value, 2nd axes rotational motion, in degree.</param>
        /// <param name="jt3">Joint 3 (j3) value, 3rd axes rotational motion, in degree.</param>
        /// <param name="jt4">Joint 4 (j4) value, 4th axes rotational motion, in degree.</param>
        /// <param name="jt5">Joint 5 (j5) value, 5th axes rotational motion, in degree.</param>
        /// <param name="jt6">Joint 6 (j6) value, 6th axes rotational motion, in degree.</param>
        /// <param name="jt7">Joint 7 (j7) value, 7th axes rotational motion, in degree. Leave this parameter out if you're using a 6-axes robot.</param>
        /// <returns>This function returns a Cartesian Pose that represents a transformation from your world coordinate system to the robot frame coordinate system.
        /// If the communication encountered any error, it will return a Hexadecimal code to indicate the problem encountered.</returns>
        public retVal ForwardKinematics(double jt1, double jt2, double jt3, double jt4, double jt5, double jt6, double jt7)
        {
            int tmp = 0;
            double[] values = { jt1, jt2, jt3, jt4, jt5, jt6, jt7 };
            if (COM.IsOpen || Client.Connected)
            {
                byte[] frame = new byte[32];
                frame[0] = 0x01;
                frame[1] = 0x02;
                frame[2] = 0x54;
                for (int i = 0; i < 7; i++)
                {
                    // Each joint is truncated to thousandths. 45.6789 degrees is sent as 45678.
                    tmp = (int)(values[i] * 1000);
                    frame[3 + i * 4] = (byte)((tmp >> 24) & 0xFF);
                    frame[4 + i * 4] = (byte)((tmp >> 16) & 0xFF);
                    frame[5 + i * 4] = (byte)((tmp >> 8) & 0xFF);
                    frame[6 + i * 4] = (byte)(tmp & 0xFF);
                }
                frame[31] = getCRC(frame, 31);
                if (sendData(frame))
                {
                    byte[] buffer = WaitForResponse(startBytes, _timeOut);
                    if (ValidateResponse(buffer) == 0)
                    {
                        int ret = DecodeResponse(buffer);
                        if (ret < 0)
                            return new retVal(errorCode);
                        // forw is the shared cached array. A later call overwrites the values seen
                        // through this result.
                        return new retVal(forw, 0);
                    }
                    return new retVal(errorCode);
                }
                return new retVal(0xFE);
            }
            return new retVal(0xFF);
        }
        /// <summary>
        /// Allows to perform Forward Kinematics calculations. Given the joints values of the 6-axes in degrees, it returns the cartesian position of the robot.
        /// </summary>
        /// <param name="jt1">Joint 1 (j1) value, 1st axes rotational motion (mm motion if track is enabled), in degree (mm).</param>
        /// <param name="jt2">Joint 2 (j2) value, 2nd axes rotational motion, in degree.</param>
        /// <param name="jt3">Joint 3 (j3) value, 3rd axes rotational motion, in degree.</param>
        /// <param name="jt4">Joint 4 (j4) value, 4th axes rotational motion, in degree.</param>
        /// <param name="jt5">Joint 5 (j5) value, 5th axes rotational motion, in degree.</param>
        /// <param name="jt6">Joint 6 (j6) value, 6th axes rotational motion, in degree.</param>
        /// <returns>This function returns a Cartesian Pose that represents a transformation from your world coordinate system to the robot frame coordinate system.
        /// If the communication encountered any error, it will return a Hexadecimal code to indicate the problem encountered.</returns>
        public retVal ForwardKinematics(double jt1, double jt2, double jt3, double jt4, double jt5, double jt6)
        {
            return ForwardKinematics(jt1, jt2, jt3, jt4, jt5, jt6, 0);
        }
        /// <summary>
        /// Allows to perform Forward Kinematics calculations. Given the joints values of the 7-axes in degrees (mm for first axes in case is a linear track), it returns the cartesian position of the robot.
        /// </summary>
        /// <param name="jt">An array of double with size of 6 or 7 values, containing the position for the 7 joints of the 7-axes robot in degrees. In case of using a 6-axes robot, simply provide an array with 6 values.</param>
        /// <returns>This function returns a Cartesian position that represents a transformation from your world coordinate system to the robot frame coordinate system.
        /// If the communication encountered any error, it will return a Hexadecimal code to indicate the problem encountered.</returns>
        public retVal ForwardKinematics(double[] jt)
        {
            if (jt.Length == 6)
                return ForwardKinematics(jt[0], jt[1], jt[2], jt[3], jt[4], jt[5], 0);
            if (jt.Length == 7)
                return ForwardKinematics(jt[0], jt[1], jt[2], jt[3], jt[4], jt[5], jt[6]);
            // 0x22 is the code used across the class for an array of the wrong length.
            return new retVal(0x22);
        }
        /// <summary>
        /// Allows to perform Inverse Kinematics calculations. Given a robot final cartesian position Pose(x, y, z, o, a, and t), it returns a possible solution to the joints positions.
        /// </summary>
        /// <param name="x">X end effector position in mm.</param>
        /// <param name="y">Y end effector position in mm.</param>
        /// <param name="z">Z end effector position in mm.</param>
        /// <param name="o">Orientation angle 1 (Rx, RZ, or Yaw) in degrees.</param>
        /// <param name="a">Orientation anlge 2 (Ry, RY, or Pitch) in degrees.</param>
        /// <param name="t">Orientation angle 3 (Rz, RX, or Roll) in degrees.</param>
        /// <param name="jt7">In the case of a 7-axes robot, this position need to be provided (mm) for the first axis of the robot. In the case of a 6-axes robot, simply avoid using this parameter.</param>
        /// <returns>It returns a 7-joints robot positions (mm for first axis in case is a linear track and degrees for the rest), where the last value can be ignored in the case of a 6-axes robot.
        /// If the communication encountered any error, it will return a Hexadecimal code to indicate the problem encountered.</returns>
        public retVal InverseKinematics(double x, double y, double z, double o, double a, double t, double jt7)
        {
            int tmp = 0;
            double[] value = { x, y, z, o, a, t, jt7 };
            if (COM.IsOpen || Client.Connected)
            {
                byte[] frame = new byte[32];
                frame[0] = 0x01;
                frame[1] = 0x02;
                frame[2] = 0x55;
                for (int i = 0; i < 7; i++)
                {
                    tmp = (int)(value[i] * 1000);
                    frame[3 + i * 4] = (byte)((tmp >> 24) & 0xFF);
                    frame[4 + i * 4] = (byte)((tmp >> 16) & 0xFF);
                    frame[5 + i * 4] = (byte)((tmp >> 8) & 0xFF);
                    frame[6 + i * 4] = (byte)(tmp & 0xFF);
                }
                frame[31] = getCRC(frame, 31);
                if (sendData(frame))
                {
                    byte[] buffer = WaitForResponse(startBytes, _timeOut);
                    if (ValidateResponse(buffer) == 0)
                    {
                        int ret = DecodeResponse(buffer);
                        if (ret < 0)
                            return new retVal(errorCode);
                        // inv is shared like forw, so copy the values if they must survive the
                        // next call.
                        return new retVal(inv, 0);
                    }
                    return new retVal(errorCode);
                }
                return new retVal(0xFE);
            }
            return new retVal(0xFF);
        }
        /// <summary>
        /// Allows to perform Inverse Kinematics calculations. Given a robot final cartesian position Pose(x, y, z, o, a, and t), it returns a possible solution to the joints positions.
        /// </summary>
        /// <param name="x">X end effector position in mm.</param>
        /// <param name="y">Y end effector position in mm.</param>
        /// <param name="z">Z end effector position in mm.</param>
        /// <param name="o">Orientation angle 1 (Rx, RZ, or Yaw) in degrees.</param>
        /// <param name="a">Orientation anlge 2 (Ry, RY, or Pitch) in degrees.</param>
        /// <param name="t">Orientation angle 3 (Rz, RX, or Roll) in degrees.</param>
        /// <returns>It returns a 6-joints robot positions where the 1st joint value will be set to 0, as there is no 7th axis involved in this operation.
        /// If the communication encountered any error, it will return a Hexadecimal code to indicate the problem encountered.</returns>
        public retVal InverseKinematics(double x, double y, double z, double o, double a, double t)
        {
            return InverseKinematics(x, y, z, o, a, t, 0);
        }
        /// <summary>
        /// Allows to perform Inverse Kinematics calculations. Given a robot final cartesian position Pose(x, y, z, rx, ry, rz), it returns a possible solution to the joints positions.
        /// </summary>
        /// <param name="pose">An array of double with size of 6 or 7 values, containing the position for the Pose(x, y, z, o, a, t), in degrees. In case of using a 6-axes robot, simply provide an array with 6 values. In the case of a 7-axes robot, the 7th value is for the linear track position in mm.</param>
        /// <returns>If the communication encountered any error, it will return a Hexadecimal code to indicate the problem encountered.
        /// It returns a 7-joints robot positions (mm for first axis in case is a linear track and degrees for the rest), where the last value can be ignored in the case of a 6-axes robot.</returns>
        public retVal InverseKinematics(double[] pose)
        {
            if (pose.Length == 6)
                return InverseKinematics(pose[0], pose[1], pose[2], pose[3], pose[4], pose[5], 0);
            if (pose.Length == 7)
                return InverseKinematics(pose[0], pose[1], pose[2], pose[3], pose[4], pose[5], pose[6]);
            return new retVal(0x22);
        }
        /// <summary>
        /// This functions calculates the Orientation Angle Triple (OAT) using a Transformation Matrix. The output response uses the following conventions: Rx, Ry, Rz, East convention.
        /// </summary>
        /// <param name="rx">First value of the 4x4 transformation matrix.</param>
        /// <param name="ry">Second value of the 4x4 transformation matrix.</param>
        /// <param name="rz">Third value of the 4x4 transformation matrix.</param>
        /// <returns>It returns the rotational component of the 4X4 transformation matrix of a robot end-effector in the form of three angles (Rx, Ry, Rz), each in degrees.
        /// If the communication encountered any error, it will return a Hexadecimal code to indicate the problem encountered.</returns>
        public retVal toOAT(double rx, double ry, double rz)
        {
            int tmp = 0;
            double[] value = { rx, ry, rz };
            if (COM.IsOpen || Client.Connected)
            {
                // Three values: 3 header bytes, 12 data bytes and the checksum at byte 15.
                byte[] frame = new byte[16];
                frame[0] = 0x01;
                frame[1] = 0x02;
                frame[2] = 0x58;
                for (int i = 0; i < 3; i++)
                {
                    tmp = (int)(value[i] * 1000);
                    frame[3 + i * 4] = (byte)((tmp >> 24) & 0xFF);
                    frame[4 + i * 4] = (byte)((tmp >> 16) & 0xFF);
                    frame[5 + i * 4] = (byte)((tmp >> 8) & 0xFF);
                    frame[6 + i * 4] = (byte)(tmp & 0xFF);
                }
                frame[15] = getCRC(frame, 15);
                if (sendData(frame))
                {
                    byte[] buffer = WaitForResponse(startBytes, _timeOut);
                    if (ValidateResponse(buffer) == 0)
                    {
                        int ret = DecodeResponse(buffer);
                        if (ret < 0)
                            return new retVal(errorCode);
                        return new retVal(oat, 0);
                    }
                    return new retVal(errorCode);
                }
                return new retVal(0xFE);
            }
            return new retVal(0xFF);
        }
        /// <summary>
        /// This functions calculates the Orientation Angle Triple (OAT) using a Transformation Matrix. The output response uses the following conventions: Rz, Ry, Rx, West convention.
        /// </summary>
        /// <param name="o">Third value of the 4x4 transformation matrix.</param>
        /// <param name="a">Second value of the 4x4 transformation matrix.</param>
        /// <param name="t">First value of the 4x4 transformation matrix.</param>
        /// <returns>It returns the rotational component of the 4X4 transformation matrix of a robot end-effector in the form of three angles (Rz, Ry, Rx), each in degrees.
        /// If the communication encountered any error, it will return a Hexadecimal code to indicate the problem encountered.</returns>
        public retVal toRPY(double o, double a, double t)
        {
            int tmp = 0;
            double[] value = { o, a, t };
            if (COM.IsOpen || Client.Connected)
            {
                byte[] frame = new byte[16];
                frame[0] = 0x01;
                frame[1] = 0x02;
                frame[2] = 0x59;
                for (int i = 0; i < 3; i++)
                {
                    tmp = (int)(value[i] * 1000);
                    frame[3 + i * 4] = (byte)((tmp >> 24) & 0xFF);
                    frame[4 + i * 4] = (byte)((tmp >> 16) & 0xFF);
                    frame[5 + i * 4] = (byte)((tmp >> 8) & 0xFF);
                    frame[6 + i * 4] = (byte)(tmp & 0xFF);
                }
                frame[15] = getCRC(frame, 15);
                if (sendData(frame))
                {
                    byte[] buffer = WaitForResponse(startBytes, _timeOut);
                    if (ValidateResponse(buffer) == 0)
                    {
                        int ret = DecodeResponse(buffer);
                        if (ret < 0)
                            return new retVal(errorCode);
                        return new retVal(euler, 0);
                    }
                    return new retVal(errorCode);
                }
                return new retVal(0xFE);
            }

            return new retVal(0xFF);
        }
        /// <summary>
        /// Turn on the Drive Motors for the joints. Robot will not enter ready mode as robot is expecting a reset signal after the motors are enabled.
        /// </summary>
        /// <returns>The function will return 0 if communication is successful, otherwise, it will return a value corresponding to a Hexadecimal error code.</returns>
        public byte setMotorOn()
        {
            // Send command to the server
            return sendCommand(0x20);
        }
        /// <summary>
        /// Turn off the Drive Motors for the joints, if the motors were on.
        /// </summary>
        /// <returns>The function will return 0 if communication is successful, otherwise, it will return a value corresponding to a Hexadecimal error code.</returns>
        public byte setMotorOff()
        {
            byte error = 0;

            // Send a command to turn off the motor
            if (sendCommand(0x21) == 0)
            {
                if (COM.IsOpen || Client.Connected)
                {
                    byte[] frame = { 0x01, 0x02, 0x21, 0x00 };
                    frame[3] = getCRC(frame, 3);
                    if (sendData(frame))
                    {
                        if (IsBitSet(status[1], 1))  // Brakes are engaged eventually
                        {
                            byte[] buffer = WaitForResponse(startBytes, _motionTimeOut);
                            error = ValidateResponse(buffer);
                            if (error == 0)
                            {
                                if (DecodeResponse(buffer) < 0)
                                    return errorCode;
                                return 0;
                            }
                            return error;
                        }
                        else
                        {
                            byte[] buffer = WaitForResponse(startBytes, _timeOut);
                            error = ValidateResponse(buffer);
                            if (error == 0)
                            {
                                if (DecodeResponse(buffer) < 0)
                                    return errorCode;
                                return 0;
                            }
                            return error;
                        }
                    }
                    return 0xFE;
                }
                return 0xFF;
            }
            // Reached when the first off command fails. errorCode is returned as it stood after
            // that call.
            return errorCode;
        }
        /// <summary>
        /// Sends a reset signal to the robot and clears the last error code.
        /// </summary>
        /// <returns>The function will return 0 if communication is successful, otherwise, it will return a value corresponding to a Hexadecimal error code.</returns>
        public byte reset()
        {
            // Cleared before sending, so a failure reported afterwards comes from this reset.
            errorCode = 0x00;
            // Send command to the server
            return sendCommand(0x22);
        }
        /// <summary>
        /// This command puts the robot into inactive mode (not ready), all motion response commands are cancelled. The robot can be released with the run command. All motion commands issued while in Hold will be queued until the run command is issued.
        /// </summary>
        /// <returns>The function will return 0 if communication is successful, otherwise, it will return a value corresponding to a Hexadecimal error code.</returns>
        public byte Hold()
        {
            // Send command to the server
            return sendCommand(0x30);
        }
        /// <summary>
        /// Robot is released from the hold state and is ready to accept motion commands. NOTE: Robot motion can only be accomplished with the hold removed.
        /// </summary>
        /// <returns>The function will return 0 if communication is successful, otherwise, it will return a value corresponding to a Hexadecimal error code.</returns>
        public byte Run()
        {
            // Send command to the server
            return sendCommand(0x31);
        }
        /// <summary>
        /// The dry run flag disabled all tool output commands (outputs intended for tools such as grippers or welders) outputs assigned for such tools are preceded by this flag setting (OUT1, OUT2, OUT3, OUT4, OUT5, OUT6, OUT7, OUT8). The DryRun flag has no affect on motion.
        /// </summary>
        /// <returns>The function will return 0 if communication is successful, otherwise, it will return a value corresponding to a Hexadecimal error code.</returns>
        public byte turnDryRunOn()
        {
            // Send command to the server
            return sendCommand(0x32);
        }
        /// <summary>
        /// Turns off the DryRun status.
        /// </summary>
        /// <returns>The function will return 0 if communication is successful, otherwise, it will return a value corresponding to a Hexadecimal error code.</returns>
        public byte turnDryRunOff()
        {
            // Send command to the server
            return sendCommand(0x33);
        }
        /// <summary>
        /// This command sets the Array the moving motors are the steps of the robot. The motion will loop continuously in this mode.
        /// </summary>
        /// <returns>The function will return 0 if communication is successful, otherwise, it will return a value corresponding to a Hexadecimal error code.</returns>
        public byte setRepeatCont()
        {
            // Send command to the server
            return sendCommand(0x34);
        }
        /// <summary>
        /// This command puts the robot into repeat-once mode. After a repeat cycle in the main program, the robot will enter the hold state. To remove the hold state the run command must be issued. The run command will allow the robot run program to repeat once. The cycle will need to be re-started after the run command.
        /// </summary>
        /// <returns>The function will return 0 if communication is successful, otherwise, it will return a value corresponding to a Hexadecimal error code.</returns>
        public byte setRepeatOnce()
        {
            // Send command to the server
            return sendCommand(0x35);
        }
        /// <summary>
        /// This command puts the robot into step-once mode.
        /// </summary>
        /// <returns>The function will return 0 if communication is successful, otherwise, it will return a value corresponding to a Hexadecimal error code.</returns>
        public byte setStepOnce()
        {
            // Send command to the server
            return sendCommand(0x36);
        }
        public byte setStepCont()
        {
            // Send command to the server
            return sendCommand(0x37);
        }
        public byte cycleStop()
        {
            // Send command to the server
            return sendCommand(0x3C);
        }
        public byte cycleStart()
        {
            // Send command to the server
            return sendCommand(0x2B);
        }
        public byte nextStep()
        {
            // Send command to the server
            return sendCommand(0x6C);
        }
        public byte skipWait()
        {
            // Send command to the server
            return sendCommand(0x6D);
        }

        /// <summary>
        /// Inputs are numbered 1 to 58. Input 10 becomes index 9, which is group 1, bit 1. iVal is
        /// 1 when set and -1 when clear.
        /// </summary>
        public retVal readInput(int ind)
        {
            // 0x08 is the code this class returns for an index out of range.
            if (ind <= 0 || ind > 58)
                return new retVal(0x08);
            ind--;
            int group = ind / 8;
            if (sendCommand(0x26) == 0)
            {
                if (IsBitSet(IO[group], ind % 8))
                    return new retVal(1, 0);
                return new retVal(-1, 0);
            }
            return new retVal(errorCode);
        }
        public retVal readOutput(int ind)
        {
            if (ind <= 0 || ind > 58)
                return new retVal(0x08);
            ind--;
            int group = ind / 8;
            if (sendCommand(0x26) == 0)
            {
                // Output groups follow the eight input groups in the I/O reply, hence the offset
                // of 8.
                if (IsBitSet(IO[group + 8], ind % 8))
                    return new retVal(1, 0);
                return new retVal(-1, 0);
            }
            return new retVal(errorCode);
        }
        /// <summary>
        /// Signals 1 to 8 are bits 0 to 7 of IO[17], and 9 to 16 are bits 0 to 7 of IO[16]. Signal
        /// 9 is IO[16] bit 0.
        /// </summary>
        public retVal readInternal(int ind)
        {
            if (ind <= 0 || ind > 16)
                return new retVal(0x08);

            if (sendCommand(0x26) == 0)
            {
                if (ind < 9)
                {
                    if (IsBitSet(IO[17], ind - 1))
                        return new retVal(1, 0);
                    return new retVal(-1, 0);
                }
                else
                {
                    if (IsBitSet(IO[16], ind - 9))
                        return new retVal(1, 0);
                    return new retVal(-1, 0);
                }

            }
            return new retVal(errorCode);
        }
        /// <summary>
        /// The state -1 maps to 0, so the -1 "off" from the read functions can be passed back
        /// directly. The output number and state are cast to a byte, so values above 255 wrap.
        /// </summary>
        public byte setOutput(int output, int state)
        {
            byte error = 0;
            if (COM.IsOpen || Client.Connected)
            {
                if (state == -1)
                    state = 0;
                byte[] values = new byte[] { 0x01, 0x02, 0x3A, (byte)output, (byte)(state), 0x00 };
                values[5] = getCRC(values, 5);
                if (sendData(values))
                {
                    byte[] buffer = WaitForResponse(startBytes, _timeOut);
                    error = ValidateResponse(buffer);
                    if (error == 0)
                    {
                        if (DecodeResponse(buffer) < 0)
                            return errorCode;
                        return error;
                    }
                    return error;
                }
                return 0xFE;
            }
            return 0xFF;
        }
        public byte setInternal(int sig, int state)
        {
            byte error = 0;
            if (COM.IsOpen || Client.Connected)
            {
                if (state == -1)
                    state = 0;
                byte[] values = new byte[] { 0x01, 0x02, 0x4C, (byte)sig, (byte)(state), 0x00 };
                values[5] = getCRC(values, 5);
                if (sendData(values))
                {
                    byte[] buffer = WaitForResponse(startBytes, _timeOut);
                    error = ValidateResponse(buffer);
                    if (error == 0)
                    {
                        if (DecodeResponse(buffer) < 0)
                            return errorCode;
                        return error;
                    }
                    return error;
                }
                return 0xFE;
            }
            return 0xFF;
        }
        /// <summary>
        /// Returns the shared status array. A later status query changes its contents.
        /// </summary>
        public retVal readStatusBytes()
        {
            if (sendCommand(0x27) == 0)
                return new retVal(status, 0);
            return new retVal(errorCode);
        }
        /// <summary>
        /// Each of these queries sends a fresh status request and tests one bit. The result is 1 in
        /// iVal when the bit is set and -1 when it is clear.
        /// </summary>
        public retVal isMotorOn()
        {
            if (sendCommand(0x27) == 0)
            {
                if (IsBitSet(status[0], 6))
                    return new retVal(1, 0);
                return new retVal(-1, 0);
            }
            return new retVal(errorCode);
        }
        public retVal isInHome()
        {
            if (sendCommand(0x27) == 0)
            {
                if (IsBitSet(status[0], 7))
                    return new retVal(1, 0);
                return new retVal(-1, 0);
            }
            return new retVal(errorCode);
        }
        public retVal isRepeatModeOn()
        {
            if (sendCommand(0x27) == 0)
            {
                if (IsBitSet(status[0], 5))
                    return new retVal(1, 0);
                return new retVal(-1, 0);
            }
            return new retVal(errorCode);
        }
        public retVal isHoldOn()
        {
            if (sendCommand(0x27) == 0)
            {
                if (IsBitSet(status[0], 4))
                    return new retVal(1, 0);
                return new retVal(-1, 0);
            }
            return new retVal(errorCode);
        }
        public retVal isCycleOn()
        {
            if (sendCommand(0x27) == 0)
            {
                if (IsBitSet(status[0], 3))
                    return new retVal(1, 0);
                return new retVal(-1, 0);
            }
            return new retVal(errorCode);
        }
        public retVal isEstopOn()
        {
            if (sendCommand(0x27) == 0)
            {
                if (IsBitSet(status[0], 2))
                    return new retVal(1, 0);
                return new retVal(-1, 0);
            }
            return new retVal(errorCode);
        }
        public retVal isErrorOn()
        {
            if (sendCommand(0x27) == 0)
            {
                if (IsBitSet(status[0], 1))
                    return new retVal(1, 0);
                return new retVal(-1, 0);
            }
            return new retVal(errorCode);
        }
        public retVal isReadyOn()
        {
            if (sendCommand(0x27) == 0)
            {
                if (IsBitSet(status[0], 0))
                    return new retVal(1, 0);
                return new retVal(-1, 0);
            }
            return new retVal(errorCode);
        }
        public retVal isExternalHoldOn()
        {
            if (sendCommand(0x27) == 0)
            {
                if (IsBitSet(status[1], 7))
                    return new retVal(1, 0);
                return new retVal(-1, 0);
            }
            return new retVal(errorCode);
        }
        public retVal isSafetyFenceOn()
        {
            if (sendCommand(0x27) == 0)
            {
                if (IsBitSet(status[1], 6))
                    return new retVal(1, 0);
                return new retVal(-1, 0);
            }
            return new retVal(errorCode);
        }

        public retVal isRepeatContOn()
        {
            if (sendCommand(0x27) == 0)
            {
                if (IsBitSet(status[1], 5))
                    return new retVal(1, 0);
                return new retVal(-1, 0);
            }
            return new retVal(errorCode);
        }
        public retVal isStepOnceOn()
        {
            if (sendCommand(0x27) == 0)
            {
                if (IsBitSet(status[1], 4))
                    return new retVal(1, 0);
                return new retVal(-1, 0);
            }
            return new retVal(errorCode);
        }
        public retVal isStepWaitingOn()
        {
            if (sendCommand(0x27) == 0)
            {
                if (IsBitSet(status[1], 3))
                    return new retVal(1, 0);
                return new retVal(-1, 0);
            }
            return new retVal(errorCode);
        }
        public retVal isDryRunOn()
        {
            if (sendCommand(0x27) == 0)
            {
                if (IsBitSet(status[1], 2))
                    return new retVal(1, 0);
                return new retVal(-1, 0);
            }
            return new retVal(errorCode);
        }
        public retVal isZeroingDone()
        {
            if (sendCommand(0x27) == 0)
            {
                if (IsBitSet(status[1], 1))
                    return new retVal(1, 0);
                return new retVal(-1, 0);
            }
            return new retVal(errorCode);
        }
        public retVal isInMotion()
        {
            if (sendCommand(0x27) == 0)
            {
                if (IsBitSet(status[1], 0))
                    return new retVal(1, 0);
                return new retVal(-1, 0);
            }
            return new retVal(errorCode);
        }
        public retVal isIOActive()
        {
            if (sendCommand(0x27) == 0)
            {
                if (IsBitSet(status[2], 7))
                    return new retVal(1, 0);
                return new retVal(-1, 0);
            }
            return new retVal(errorCode);
        }
        public retVal isModbusConnected()
        {
            if (sendCommand(0x27) == 0)
            {
                if (IsBitSet(status[3], 1))
                    return new retVal(1, 0);
                return new retVal(-1, 0);
            }

            return new retVal(errorCode);
        }
        public retVal isCollisionDetectionActive()
        {
            if (sendCommand(0x27) == 0)
            {
                if (IsBitSet(status[3], 0))
                    return new retVal(1, 0);
                return new retVal(-1, 0);
            }
            return new retVal(errorCode);
        }
        public retVal isZeroingRunning()
        {
            if (sendCommand(0x27) == 0)
            {
                if (IsBitSet(status[4], 6))
                    return new retVal(1, 0);
                return new retVal(-1, 0);
            }
            return new retVal(errorCode);
        }
        public retVal isTeachMotionActive()
        {
            if (sendCommand(0x27) == 0)
            {
                if (IsBitSet(status[4], 5))
                    return new retVal(1, 0);
                return new retVal(-1, 0);
            }
            return new retVal(errorCode);
        }
        public retVal isMotionCommand()
        {
            if (sendCommand(0x27) == 0)
            {
                if (IsBitSet(status[4], 4))
                    return new retVal(1, 0);
                return new retVal(-1, 0);
            }
            return new retVal(errorCode);
        }
        /// <summary>
        /// Bits are tested in this order, so the first set bit wins: bit 0 gives 1, bits 1 to 3
        /// give 2 to 4, and bit 7 gives 5. -1 means none of these bits is set.
        /// </summary>
        public retVal readSelectedTeachMotionMode()
        {
            if (sendCommand(0x27) == 0)
            {
                //Single Axes.
                if (IsBitSet(status[4], 0))
                    return new retVal(1, 0);
                //Incremental
                if (IsBitSet(status[4], 1))
                    return new retVal(2, 0);
                //Linear
                if (IsBitSet(status[4], 2))
                    return new retVal(3, 0);
                //Angular
                if (IsBitSet(status[4], 3))
                    return new retVal(4, 0);
                //Continuous 
                if (IsBitSet(status[4], 7))
                    return new retVal(5, 0);
                return new retVal(-1, 0);
            }
            return new retVal(errorCode);
        }
        public retVal readSelectedToolNumber()
        {
            if (sendCommand(0x27) == 0)
            {
                // Bits 5 to 7 of S3 form a 3-bit number, plus 1, giving tools 1 to 8. Bits 5 and 7
                // set gives 0b101 = 5, so tool 6.
                return new retVal(ConvertBitsToInt(IsBitSet(status[3], 5), IsBitSet(status[3], 6), IsBitSet(status[3], 7)) + 1, 0);
            }
            return new retVal(errorCode);
        }
        public retVal readSelectedTeachSpeed()
        {
            if (sendCommand(0x27) == 0)
            {
                // Bits 2 to 4 of S3 form a 3-bit number, plus 1, giving speeds 1 to 8.
                return new retVal(ConvertBitsToInt(IsBitSet(status[3], 2), IsBitSet(status[3], 3), IsBitSet(status[3], 4)) + 1, 0);
            }
            return new retVal(errorCode);
        }
        /// <summary>
        /// Joints 1 to 7 map to bits 0 to 6 of S2. Bit 7 of S2 is the I/O-active flag.
        /// </summary>
        public retVal isHallSensorOn(int jt)
        {
            if (jt < 1 || jt > 7)
                return new retVal(0x08);
            if (sendCommand(0x27) == 0)
            {
                if (IsBitSet(status[2], jt - 1))
                    return new retVal(1, 0);
                return new retVal(-1, 0);
            }
            return new retVal(errorCode);
        }

        public retVal JT()
        {
            if (sendCommand(0x28) == 0)
                return new retVal(joints, 0);
            return new retVal(errorCode);
        }
        public retVal JT_Velocity()
        {
            if (sendCommand(0x67) == 0)
                return new retVal(jt_vel, 0);
            return new retVal(errorCode);
        }
        public retVal Pose()
        {
            if (sendCommand(0x29) == 0)
                return new retVal(pose, 0);
            return new retVal(errorCode);
        }

        public retVal TCP_Velocity()
        {
            if (sendCommand(0x66) == 0)
                return new retVal(abs_vel, 0);
            return new retVal(errorCode);
        }

        public retVal AccelerometerData()
        {
            if (sendCommand(0x6E) == 0)
                return new retVal(accData, 0);
            return new retVal(errorCode);
        }
        /// <summary>
        /// The temperature is a single byte, so values range from 0 to 255.
        /// </summary>
        public retVal cpuTemp()
        {
            if (sendCommand(0x5B) == 0)
                return new retVal(cpu_temp, 0);
            return new retVal(errorCode);
        }

        /// <summary>
        /// Returns the cached speed from the robot. setMonitorSpeed also updates this cache on
        /// success.
        /// </summary>
        public retVal readMonitorSpeed()
        {
            if (sendCommand(0x5E) == 0)
                return new retVal(monitorSpeed, 0);
            return new retVal(errorCode);
        }
        public retVal readErrorCode()
        {
            if (sendCommand(0x62) == 0)
                return new retVal(robotErrorCode, 0);
            return new retVal(errorCode);
        }

        public retVal serialNumber()
        {
            if (sendCommand(0x2A) == 0)
            {
                return new retVal(serialNumberText, 0);
            }
            return new retVal(errorCode);
        }
        public retVal firmwareVersion()
        {
            if (sendCommand(0x38) == 0)
            {
                return new retVal(firmwareVersionText, 0);
            }
            return new retVal(errorCode);
        }


        /// <summary>
        /// The robot streams points one frame at a time. After each data frame an ACK is sent to
        /// ask for the next. An ACK from the robot ends the list.
        /// </summary>
        public TransformationPoints readTransPointsData()
        {
            int result = 0;
            if (COM.IsOpen || Client.Connected)
            {
                byte[] frame = { 0x01, 0x02, 0x3D, 0x00 }; // Initialize the frame with a placeholder for CRC
                frame[3] = getCRC(frame, 3);  // Calculate the CRC
                if (sendData(frame))   // Send the frame
                {
                    while (true)
                    {
                        // The ACK frame 01 02 06 with checksum 0x09 tells the robot to send the
                        // next point.
                        frame = new byte[] { 0x01, 0x02, ACK, 0x00 };
                        frame[3] = getCRC(frame, 3);
                        byte[] buffer = WaitForResponse(startBytes, _timeOut);
                        // A checksum failure or a timeout ends the stream and returns errorCode.
                        // Rows received so far stay in the cache.
                        if (ValidateResponse(buffer) != 0)
                            break;
                        result = DecodeResponse(buffer);
                        // The returned array is the cache itself, not a copy. Rows with column 7
                        // equal to 1 were filled from the robot.
                        if (result == 1)
                            return new TransformationPoints(transPoints, 0);
                        if (result == -1)
                            return new TransformationPoints(errorCode);
                        sendData(frame);  // Send the frame again
                    }
                    return new TransformationPoints(errorCode);
                }
                return new TransformationPoints(errorCode);
            }
            return new TransformationPoints(0xFF);
        }
        public JointPoints readJointPointsData()
        {
            int result = 0;
            if (COM.IsOpen || Client.Connected)
            {
                byte[] frame = new byte[] { 0x01, 0x02, 0x3E, 0x00 };
                frame[3] = getCRC(frame, 3);
                if (sendData(frame))
                {
                    frame = new byte[] { 0x01, 0x02, ACK, 0x00 };
                    frame[3] = getCRC(frame, 3);
                    while (true)
                    {
                        byte[] buffer = WaitForResponse(startBytes, _timeOut);
                        if (ValidateResponse(buffer) != 0)
                            break;
                        result = DecodeResponse(buffer);
                        if (result == 1)
                            return new JointPoints(jointPoints, 0);
                        if (result == -1)
                            return new JointPoints(errorCode);
                        sendData(frame);
                    }
                    return new JointPoints(errorCode);
                }
                return new JointPoints(errorCode);
            }
            return new JointPoints(0xFF);
        }
        /// <summary>
        /// Tools 1 to 3 each have their own command byte. Other indexes return 0x08 without
        /// sending.
        /// </summary>
        public byte setTool(int index)
        {
            if (index == 1)
                return sendCommand(0x2C);
            else if (index == 2)
                return sendCommand(0x2D);
            else if (index == 3)
                return sendCommand(0x2E);
            return 0x08;
        }
        public byte setWork(int index)
        {
            if (index == 1)
                return sendCommand(0x63);
            else if (index == 2)
                return sendCommand(0x64);
            return 0x08;
        }
        public byte setHomeHere()
        {
            return sendCommand(0x5D);
        }
        public byte setUartTimeout(int timeout)
        {
            byte error = 0;
            if (COM.IsOpen || Client.Connected)
            {
                // The timeout is sent as one byte, so values above 255 wrap.
                byte[] frame = { 0x01, 0x02, 0x6F, (byte)timeout, 0x00 };
                frame[4] = getCRC(frame, 4);
                if (sendData(frame))
                {
                    byte[] buffer = WaitForResponse(startBytes, _timeOut);
                    error = ValidateResponse(buffer);
                    if (error == 0)
                    {
                        if (DecodeResponse(buffer) < 0)
                            return errorCode;
                        return error;
                    }
                    return error;
                }
                return 0xFE;
            }
            return 0xFF;
        }
        public byte setMonitorSpeed(int speed)
        {
            byte error = 0;
            if (COM.IsOpen || Client.Connected)
            {
                // Only the low byte of speed is sent, but the full int is cached in monitorSpeed.
                byte[] frame = { 0x01, 0x02, 0x39, (byte)speed, 0x00 };
                frame[4] = getCRC(frame, 4);
                if (sendData(frame))
                {
                    byte[] buffer = WaitForResponse(startBytes, _timeOut);
                    error = ValidateResponse(buffer);
                    if (error == 0)
                    {
                        if (DecodeResponse(buffer) < 0)
                            return errorCode;
                        monitorSpeed = speed;
                        return error;
                    }
                    return error;
                }
                return 0xFE;
            }
            return 0xFF;
        }
        public byte setHome(double jt1, double jt2, double jt3, double jt4, double jt5, double jt6, double jt7)
        {
            byte error = 0;

            // Same 32-byte joint frame as ForwardKinematics. A six-joint call sends 0 for the
            // seventh.
            int tmp = 0;
            double[] values = { jt1, jt2, jt3, jt4, jt5, jt6, jt7 };
            if (COM.IsOpen || Client.Connected)
            {
                byte[] frame = new byte[32];
                frame[0] = 0x01;
                frame[1] = 0x02;
                frame[2] = 0x23;
                for (int i = 0; i < 7; i++)
                {
                    tmp = (int)(values[i] * 1000);
                    frame[3 + i * 4] = (byte)((tmp >> 24) & 0xFF);
                    frame[4 + i * 4] = (byte)((tmp >> 16) & 0xFF);
                    frame[5 + i * 4] = (byte)((tmp >> 8) & 0xFF);
                    frame[6 + i * 4] = (byte)(tmp & 0xFF);
                }
                frame[31] = getCRC(frame, 31);
                if (sendData(frame))
                {
                    byte[] buffer = WaitForResponse(startBytes, _timeOut);
                    error = ValidateResponse(buffer);
                    if (error == 0)
                    {
                        if (DecodeResponse(buffer) < 0)
                            return errorCode;
                        return error;
                    }
                    return error;
                }
                return 0xFE;
            }
            return 0xFF;
        }
        public byte setHome(double jt1, double jt2, double jt3, double jt4, double jt5, double jt6)
        {
            return setHome(jt1, jt2, jt3, jt4, jt5, jt6, 0f);
        }
        public byte setHome(double[] jt)
        {
            if (jt.Length == 6)
                return setHome(jt[0], jt[1], jt[2], jt[3], jt[4], jt[5], 0f);
            if (jt.Length == 7)
                return setHome(jt[0], jt[1], jt[2], jt[3], jt[4], jt[5], jt[6]);
            // 0x22 means an array of the wrong length.
            return 0x22;
        }
        public byte saveCurrentJointsAsPoint(int point)
        {
            int tmp = 0;
            byte error = 0;
            if (COM.IsOpen || Client.Connected)
            {
                // Points 0 to 99 match the 100-row tables. A negative point returns 0x08 and one
                // above 99 returns 0x02.
                if (point < 0)
                    return 0x08;
                if (point > 99)
                    return 0x02;
                retVal result = JT();
                if (result.ReturnCode == 0)
                {
                    // The local table is updated before the robot confirms. On a failed save the
                    // cache and the robot can differ.
                    for (tmp = 0; tmp < 7; tmp++)
                        jointPoints[point, tmp] = result.Values[tmp];

                    byte[] frame = new byte[5];
                    //Save pointToModify
                    frame[0] = 0x01;
                    frame[1] = 0x02;
                    frame[2] = 0x3F;
                    frame[3] = (byte)(point);
                    frame[4] = getCRC(frame, 4);
                    if (sendData(frame))
                    {
                        byte[] buffer = WaitForResponse(startBytes, _timeOut);
                        error = ValidateResponse(buffer);
                        if (error == 0)
                        {
                            if (DecodeResponse(buffer) < 0)
                                return errorCode;
                            return error;
                        }
                        return error;
                    }
                    return 0xFE;
                }
                return result.ReturnCode;
            }
            return 0xFF;
        }
        public byte saveCurrentPoseAsPoint(int point)
        {
            int tmp = 0;
            byte error = 0;
            if (COM.IsOpen || Client.Connected)
            {
                // Points 0 to 99 match the 100-row tables, as in saveCurrentJointsAsPoint.
                if (point < 0)
                    return 0x08;
                if (point > 99)
                    return 0x02;
                retVal result = Pose();
                if (result.ReturnCode == 0)
                {
                    for (tmp = 0; tmp < 7; tmp++)
                        transPoints[point, tmp] = result.Values[tmp];

                    //Saves position in transformationPoints data table.
                    byte[] frame = new byte[]{0x01, 0x02, 0x41, (byte)point, 0x00};
                    frame[4] = getCRC(frame, 4);
                    if (sendData(frame))
                    {
                        byte[] buffer = WaitForResponse(startBytes, _timeOut);
                        error = ValidateResponse(buffer);
                        if (error == 0)
                        {
                            if (DecodeResponse(buffer) < 0)
                                return errorCode;
                            return error;
                        }
                        return error;
                    }
                    return 0xFE;
                }
                return result.ReturnCode;
            }
            return 0xFF;
        }
        /// <summary>
        /// The program name is sent as text with command 0x43.
        /// </summary>
        public byte setMainProgram(String name)
        {
            byte error = 0;
            if (COM.IsOpen || Client.Connected)
            {
                if (SendFrame(name, 0x43)) //Send set main program
                {
                    byte[] buffer = WaitForResponse(startBytes, _timeOut);
                    error = ValidateResponse(buffer);
                    if (error == 0)
                    {
                        if (DecodeResponse(buffer) < 0)
                            return errorCode;
                        return error;
                    }
                    return error;
                }
                return 0xFE;
            }
            return 0xFF;
        }
        public byte selectProgram(String name)
        {
            byte error = 0;
            if (COM.IsOpen || Client.Connected)
            {
                if (SendFrame(name, 0x44)) //Send select program
                {
                    byte[] buffer = WaitForResponse(startBytes, _timeOut);
                    error = ValidateResponse(buffer);
                    if (error == 0)
                    {
                        if (DecodeResponse(buffer) < 0)
                            return errorCode;
                        return error;
                    }
                    return error;
                }
                return 0xFE;
            }
            return 0xFF;
        }
        /// <summary>
        /// Returns the shared programsName list. It only grows across calls, because duplicates are
        /// skipped but names are never removed.
        /// </summary>
        public retVal readProgramsName()
        {
            int result = 0;
            if (COM.IsOpen || Client.Connected)
            {
                byte[] frame = { 0x01, 0x02, 0x46, 0x00 }; // Initialize the frame with a placeholder for CRC
                frame[3] = getCRC(frame, 3);  // Calculate the CRC
                if (sendData(frame))   // Send the frame
                {
                    frame = new byte[] { 0x01, 0x02, ACK, 0x00 };
                    frame[3] = getCRC(frame, 3);
                    while (true)
                    {
                        byte[] buffer = WaitForResponse(startBytes, _timeOut);
                        if (ValidateResponse(buffer) != 0)
                            break;
                        result = DecodeResponse(buffer);
                        // The list in the result is the live field and changes on the next read.
                        if (result == 1)
                            return new retVal(programsName, 0);
                        if (result == -1)
                            return new retVal(errorCode);
                        sendData(frame);  // Send the frame again
                    }
                    return new retVal(errorCode);
                }
                return new retVal(0xFE);
            }
            return new retVal(0xFF);
        }
        public retVal mainProgram()
        {
            if (sendCommand(0x47) == 0)
                return new retVal(mainProgramName, 0);
            return new retVal(errorCode);
        }
        public retVal selectedProgram()
        {
            if (sendCommand(0x57) == 0)
                return new retVal(selectedProgramName, 0);
            return new retVal(errorCode); 
        }
        /// <summary>
        /// data must hold at least six values or nothing is sent, and the result is 0xFE. Only the
        /// low byte of index is used.
        /// </summary>
        public byte sendToolData(int index, double[] data)
        {
            byte error = 0;
            if (COM.IsOpen || Client.Connected)
            {
                if (SendData((byte)index, 0x48, data))
                {
                    byte[] buffer = WaitForResponse(startBytes, _timeOut);
                    error = ValidateResponse(buffer);
                    if (error == 0)
                    {
                        if (DecodeResponse(buffer) < 0)
                            return errorCode;
                        return error;
                    }
                    return error;
                }
                return 0xFE;
            }
            return 0xFF;
        }
        /// <summary>
        /// number and type are each sent as one byte.
        /// </summary>
        public byte removePoint(int number, int type)
        {
            byte error = 0;
            if (COM.IsOpen || Client.Connected)
            {
                byte[] values = new byte[] { 0x01, 0x02, 0x49, (byte)number, (byte)type, 0x00 };
                values[5] = getCRC(values, 5);
                if (sendData(values))
                {
                    byte[] buffer = WaitForResponse(startBytes, _timeOut);
                    error = ValidateResponse(buffer);
                    if (error == 0)
                    {
                        if (DecodeResponse(buffer) < 0)
                            return errorCode;
                        return error;
                    }
                    return error;
                }
                return 0xFE;
            }
            return 0xFF;
        }

        /// <summary>
        /// Tools 1 to 3 only. The tool is returned as the shared Tool array, not as a copy.
        /// </summary>
        public retVal readToolData(int index)
        {
            if (index < 1 || index > 3)
                return new retVal(0x08);
            if (COM.IsOpen || Client.Connected)
            {
                byte[] frame = { 0x01, 0x02, 0x56, (byte)index, 0x00 };
                frame[4] = getCRC(frame, 4);
                if (sendData(frame))
                {
                    byte[] buffer = WaitForResponse(startBytes, _timeOut);
                    if (ValidateResponse(buffer) == 0)
                    {
                        int ret = DecodeResponse(buffer);
                        if (ret >= 0)
                        {
                            if (index == 1)
                                return new retVal(Tool1, 0);
                            if (index == 2)
                                return new retVal(Tool2, 0);
                            if (index == 3)
                                return new retVal(Tool3, 0);
                            return new retVal(0x08);
                        }
                        return new retVal(errorCode);
                    }
                }
                else
                    return new retVal(0xFE);
                // Reached on a checksum failure. errorCode was set to 1 by ValidateResponse.
                return new retVal(errorCode);
            }
            return new retVal(0xFF);
        }
        public retVal readTransformationPoint(int index)
        {
            if (index < 0 || index > 99)
                return new retVal(0x08);
            if (COM.IsOpen || Client.Connected)
            {
                byte[] frame = { 0x01, 0x02, 0x5F, (byte)index, 0x00 };
                frame[4] = getCRC(frame, 4);
                if (sendData(frame))
                {
                    byte[] buffer = WaitForResponse(startBytes, _timeOut);
                    if (ValidateResponse(buffer) == 0)
                    {
                        int ret = DecodeResponse(buffer);
                        if (ret >= 0)
                        {
                            // Copied, so this result does not change when the table is refreshed.
                            double[] tmp = new double[7];
                            for (int i = 0; i < 7; i++)
                            {
                                tmp[i] = transPoints[index, i];
                            }
                            return new retVal(tmp, 0);
                        }
                        return new retVal(errorCode);
                    }
                }
                else
                    return new retVal(0xFE);
                return new retVal(errorCode);
            }
            return new retVal(0xFF);
        }
        public retVal readJointPoint(int index)
        {
            if (index < 0 || index > 99)
                return new retVal(0x08);
            if (COM.IsOpen || Client.Connected)
            {
                byte[] frame = { 0x01, 0x02, 0x60, (byte)index, 0x00 };
                frame[4] = getCRC(frame, 4);
                if (sendData(frame))
                {
                    byte[] buffer = WaitForResponse(startBytes, _timeOut);
                    if (ValidateResponse(buffer) == 0)
                    {
                        int ret = DecodeResponse(buffer);
                        if (ret >= 0)
                        {
                            double[] tmp = new double[7];
                            for (int i = 0; i < 7; i++)
                            {
                                tmp[i] = jointPoints[index, i];
                            }
                            return new retVal(tmp, 0);
                        }
                        return new retVal(errorCode);
                    }
                }
                else
                    return new retVal(0xFE);
                return new retVal(errorCode);
            }
            return new retVal(0xFF);
        }

        /// <summary>
        /// Waits through ACKs until motion complete or NACK, using the motion timeout.
        /// </summary>
        public byte Zero()
        {
            return sendCommandMotion(0x3B);
        }
        //The Point Types 
        public byte JMOVE(byte pointType, byte pointIndex, byte spd, byte acc, byte dec)
        {
            byte error = 0;
            if (COM.IsOpen || Client.Connected)
            {
                byte[] frame = { 0x01, 0x02, 0x4F, pointType, pointIndex, spd, acc, dec, 0x00 };
                frame[8] = getCRC(frame, 8);
                int result = 0;
                if (sendData(frame))
                {
                    byte[] buffer = WaitForResponse(startBytes, _motionTimeOut);
                    error = ValidateResponse(buffer);
                    if (error == 0)
                    {
                        result = DecodeResponse(buffer);
                        if (result == 2)
                            return 0;
                        if (result == -1)
                            return errorCode;
                        return 0;
                    }
                    return error;
                }
                return 0xFE;
            }
            return 0xFF;
        }
        /// <summary>
        /// Frame: 01 02 0x50 type spd acc dec, seven values at bytes 7 to 34, and the checksum at
        /// byte 35. With six values the seventh slot stays zero. More than seven values would write
        /// past the 36-byte frame.
        /// </summary>
        public byte JMOVE(byte pointType, byte spd, byte acc, byte dec, double[] target)
        {
            byte error = 0;
            int tmp = 0;
            int size = target.Length;
            // 0x22 means the target has fewer than six values.
            if (size < 6)
                return 0x22;
            if (COM.IsOpen || Client.Connected)
            {
                byte[] frame = new byte[36];
                frame[0] = 0x01;
                frame[1] = 0x02;
                frame[2] = 0x50;
                frame[3] = pointType;
                frame[4] = spd;
                frame[5] = acc;
                frame[6] = dec;
                for (int i = 0; i < size; i++)
                {
                    tmp = (int)(target[i] * 1000);
                    frame[7 + i * 4] = (byte)((tmp >> 24) & 0xFF);
                    frame[8 + i * 4] = (byte)((tmp >> 16) & 0xFF);
                    frame[9 + i * 4] = (byte)((tmp >> 8) & 0xFF);
                    frame[10 + i * 4] = (byte)(tmp & 0xFF);
                }
                if (size == 6)
                {
                    frame[31] = 0x00;
                    frame[32] = 0x00;
                    frame[33] = 0x00;
                    frame[34] = 0x00;
                }
                frame[35] = getCRC(frame, 35);
                int result = 0;
                if (sendData(frame))
                {
                    byte[] buffer = WaitForResponse(startBytes, _motionTimeOut);
                    error = ValidateResponse(buffer);
                    if (error == 0)
                    {
                        result = DecodeResponse(buffer);
                        if (result == 2)
                            return 0;
                        if (result == -1)
                            return errorCode;
                        return 0;
                    }
                    return error;
                }
                return 0xFE;
            }
            return 0xFF;
        }
        public byte LMOVE(byte pointType, byte pointIndex, byte spd, byte acc, byte dec)
        {
            byte error = 0;
            if (COM.IsOpen || Client.Connected)
            {
                byte[] frame = { 0x01, 0x02, 0x4D, pointType, pointIndex, spd, acc, dec, 0x00 };
                frame[8] = getCRC(frame, 8);
                int result = 0;
                if (sendData(frame))
                {
                    byte[] buffer = WaitForResponse(startBytes, _motionTimeOut);
                    error = ValidateResponse(buffer);
                    if (error == 0)
                    {
                        result = DecodeResponse(buffer);
                        if (result == 2)
                            return 0;
                        if (result == -1)
                            return errorCode;
                        return 0;
                    }
                    return error;
                }
                return 0xFE;
            }
            return 0xFF;
        }
        public byte LMOVE(byte pointType, byte spd, byte acc, byte dec, double[] target)
        {
            byte error = 0;
            int tmp = 0;
            int size = target.Length;
            if (size < 6)
                return 0x22;
            if (COM.IsOpen || Client.Connected)
            {
                byte[] frame = new byte[36];
                frame[0] = 0x01;
                frame[1] = 0x02;
                frame[2] = 0x4E;
                frame[3] = pointType;
                frame[4] = spd;
                frame[5] = acc;
                frame[6] = dec;
                for (int i = 0; i < size; i++)
                {
                    tmp = (int)(target[i] * 1000);
                    frame[7 + i * 4] = (byte)((tmp >> 24) & 0xFF);
                    frame[8 + i * 4] = (byte)((tmp >> 16) & 0xFF);
                    frame[9 + i * 4] = (byte)((tmp >> 8) & 0xFF);
                    frame[10 + i * 4] = (byte)(tmp & 0xFF);
                }
                if (size == 6)
                {
                    frame[31] = 0x00;
                    frame[32] = 0x00;
                    frame[33] = 0x00;
                    frame[34] = 0x00;
                }
                frame[35] = getCRC(frame, 35);
                int result = 0;
                if (sendData(frame))
                {
                    byte[] buffer = WaitForResponse(startBytes, _motionTimeOut);
                    error = ValidateResponse(buffer);
                    if (error == 0)
                    {
                        result = DecodeResponse(buffer);
                        if (result == 2)
                            return 0;
                        if (result == -1)
                            return errorCode;
                        return 0;
                    }
                    return error;
                }
                return 0xFE;
            }
            return 0xFF;
        }
        public byte HOME(byte spd, byte acc, byte dec)
        {
            return sendCommandMotion(0x2F, spd, acc, dec);
        }
        /// <summary>
        /// Frame: 01 02 0x61 type spd acc dec, the middle point at bytes 7 to 34, the target at
        /// bytes 35 to 62, and the checksum at byte 63. The size check uses target only. middle
        /// must have at least as many values as target.
        /// </summary>
        public byte CMOVE(byte pointType, byte spd, byte acc, byte dec, double[] middle, double[] target)
        {
            byte error = 0;
            int tmp = 0;
            int size = target.Length;
            if (size < 6)
                return 0x22;
            if (COM.IsOpen || Client.Connected)
            {
                byte[] frame = new byte[64];
                frame[0] = 0x01;
                frame[1] = 0x02;
                frame[2] = 0x61;
                frame[3] = pointType;
                frame[4] = spd;
                frame[5] = acc;
                frame[6] = dec;
                for (int i = 0; i < size; i++)
                {
                    tmp = (int)(middle[i] * 1000);
                    frame[7 + i * 4] = (byte)((tmp >> 24) & 0xFF);
                    frame[8 + i * 4] = (byte)((tmp >> 16) & 0xFF);
                    frame[9 + i * 4] = (byte)((tmp >> 8) & 0xFF);
                    frame[10 + i * 4] = (byte)(tmp & 0xFF);
                }
                if (size == 6)
                {
                    frame[31] = 0x00;
                    frame[32] = 0x00;
                    frame[33] = 0x00;
                    frame[34] = 0x00;

                }
                for (int i = 0; i < size; i++)
                {
                    tmp = (int)(target[i] * 1000);
                    frame[35 + i * 4] = (byte)((tmp >> 24) & 0xFF);
                    frame[36 + i * 4] = (byte)((tmp >> 16) & 0xFF);
                    frame[37 + i * 4] = (byte)((tmp >> 8) & 0xFF);
                    frame[38 + i * 4] = (byte)(tmp & 0xFF);
                }
                if (size == 6)
                {
                    frame[59] = 0x00;
                    frame[60] = 0x00;
                    frame[61] = 0x00;
                    frame[62] = 0x00;
                }
                frame[63] = getCRC(frame, 63);
                int result = 0;
                if (sendData(frame))
                {
                    byte[] buffer = WaitForResponse(startBytes, _motionTimeOut);
                    error = ValidateResponse(buffer);
                    if (error == 0)
                    {
                        result = DecodeResponse(buffer);
                        if (result == 2)
                            return 0;
                        if (result == -1)
                            return errorCode;
                        return 0;
                    }
                    return error;
                }
                return 0xFE;
            }
            return 0xFF;
        }
        /// <summary>
        /// Circular move through two stored points of the same type.
        /// </summary>
        public byte CMOVE(byte pointType1, byte pointIndex1, byte pointIndex2, byte spd, byte acc, byte dec)
        {
            byte error = 0;
            if (COM.IsOpen || Client.Connected)
            {
                byte[] frame = new byte[] { 0x01, 0x02, 0x65, pointType1, pointIndex1, pointIndex2, spd, acc, dec, 0x00 };
                frame[9] = getCRC(frame, 9);
                int result = 0;
                if (sendData(frame))
                {
                    byte[] buffer = WaitForResponse(startBytes, _motionTimeOut);
                    error = ValidateResponse(buffer);
                    if (error == 0)
                    {
                        result = DecodeResponse(buffer);
                        if (result == 2)
                            return 0;
                        if (result == -1)
                            return errorCode;
                        return 0;
                    }
                    return error;
                }
                return 0xFE;
            }
            return 0xFF;
        }
        /// <summary>
        /// Approach to a stored point. offset goes at bytes 8 to 11 in thousandths, so 25.5 is sent
        /// as 25500.
        /// </summary>
        public byte JAPPRO(byte pointType, byte pointIndex, byte spd, byte acc, byte dec, double offset)
        {
            byte error = 0;
            if (COM.IsOpen || Client.Connected)
            {
                byte[] frame = new byte[13];
                int result = 0;
                int tmp = 0;
                frame[0] = 0x01;
                frame[1] = 0x02;
                frame[2] = 0x68;
                frame[3] = pointType;
                frame[4] = pointIndex;
                frame[5] = spd;
                frame[6] = acc;
                frame[7] = dec;
                tmp = (int)(offset * 1000);
                frame[8] = (byte)((tmp >> 24) & 0xFF);
                frame[9] = (byte)((tmp >> 16) & 0xFF);
                frame[10] = (byte)((tmp >> 8) & 0xFF);
                frame[11] = (byte)(tmp & 0xFF);
                frame[12] = getCRC(frame, 12);
                if (sendData(frame))
                {
                    byte[] buffer = WaitForResponse(startBytes, _motionTimeOut);
                    error = ValidateResponse(buffer);
                    if (error == 0)
                    {
                        result = DecodeResponse(buffer);
                        if (result == 2)
                            return 0;
                        if (result == -1)
                            return errorCode;
                        return 0;
                    }
                    return error;
                }
                return 0xFE;
            }
            return 0xFF;
        }
        public byte LAPPRO(byte pointType, byte pointIndex, byte spd, byte acc, byte dec, double offset)
        {
            byte error = 0;
            if (COM.IsOpen || Client.Connected)
            {
                byte[] frame = new byte[13];
                int result = 0;
                int tmp = 0;
                frame[0] = 0x01;
                frame[1] = 0x02;
                frame[2] = 0x69;
                frame[3] = pointType;
                frame[4] = pointIndex;
                frame[5] = spd;
                frame[6] = acc;
                frame[7] = dec;
                tmp = (int)(offset * 1000);
                frame[8] = (byte)((tmp >> 24) & 0xFF);
                frame[9] = (byte)((tmp >> 16) & 0xFF);
                frame[10] = (byte)((tmp >> 8) & 0xFF);
                frame[11] = (byte)(tmp & 0xFF);
                frame[12] = getCRC(frame, 12);
                if (sendData(frame))
                {
                    byte[] buffer = WaitForResponse(startBytes, _motionTimeOut);
                    error = ValidateResponse(buffer);
                    if (error == 0)
                    {
                        result = DecodeResponse(buffer);
                        if (result == 2)
                            return 0;
                        if (result == -1)
                            return errorCode;
                        return 0;
                    }
                    return error;
                }
                return 0xFE;
            }
            return 0xFF;
        }
        /// <summary>
        /// Layout: the target at bytes 7 to 34, offset at bytes 35 to 38, and the checksum at byte
        /// 39, for 40 bytes.
        /// </summary>
        public byte LAPPRO(byte pointType, byte spd, byte acc, byte dec, double[] target, double offset)
        {
            byte error = 0;
            int tmp = 0;
            int size = target.Length;
            if (size < 6)
                return 0x22;
            if (COM.IsOpen || Client.Connected)
            {
                byte[] frame = new byte[40];
                frame[0] = 0x01;
                frame[1] = 0x02;
                frame[2] = 0x6A;
                frame[3] = pointType;
                frame[4] = spd;
                frame[5] = acc;
                frame[6] = dec;
                for (int i = 0; i < size; i++)
                {
                    tmp = (int)(target[i] * 1000);
                    frame[7 + i * 4] = (byte)((tmp >> 24) & 0xFF);
                    frame[8 + i * 4] = (byte)((tmp >> 16) & 0xFF);
                    frame[9 + i * 4] = (byte)((tmp >> 8) & 0xFF);
                    frame[10 + i * 4] = (byte)(tmp & 0xFF);
                }
                if (size == 6)
                {
                    frame[31] = 0x00;
                    frame[32] = 0x00;
                    frame[33] = 0x00;
                    frame[34] = 0x00;
                }
                tmp = (int)(offset * 1000);
                frame[35] = (byte)((tmp >> 24) & 0xFF);
                frame[36] = (byte)((tmp >> 16) & 0xFF);
                frame[37] = (byte)((tmp >> 8) & 0xFF);
                frame[38] = (byte)(tmp & 0xFF);
                frame[39] = getCRC(frame, 39);
                int result = 0;
                if (sendData(frame))
                {
                    byte[] buffer = WaitForResponse(startBytes, _motionTimeOut);
                    error = ValidateResponse(buffer);
                    if (error == 0)
                    {
                        result = DecodeResponse(buffer);
                        if (result == 2)
                            return 0;
                        if (result == -1)
                            return errorCode;
                        return 0;
                    }
                    return error;
                }
                return 0xFE;
            }
            return 0xFF;
        }
        public byte JAPPRO(byte pointType, byte spd, byte acc, byte dec, double[] target, double offset)
        {
            byte error = 0;
            int tmp = 0;
            int size = target.Length;
            if (size < 6)
                return 0x22;
            if (COM.IsOpen || Client.Connected)
            {
                byte[] frame = new byte[40];
                frame[0] = 0x01;
                frame[1] = 0x02;
                frame[2] = 0x6B;
                frame[3] = pointType;
                frame[4] = spd;
                frame[5] = acc;
                frame[6] = dec;
                for (int i = 0; i < size; i++)
                {
                    tmp = (int)(target[i] * 1000);
                    frame[7 + i * 4] = (byte)((tmp >> 24) & 0xFF);
                    frame[8 + i * 4] = (byte)((tmp >> 16) & 0xFF);
                    frame[9 + i * 4] = (byte)((tmp >> 8) & 0xFF);
                    frame[10 + i * 4] = (byte)(tmp & 0xFF);
                }
                if (size == 6)
                {
                    frame[31] = 0x00;
                    frame[32] = 0x00;
                    frame[33] = 0x00;
                    frame[34] = 0x00;
                }
                tmp = (int)(offset * 1000);
                frame[35] = (byte)((tmp >> 24) & 0xFF);
                frame[36] = (byte)((tmp >> 16) & 0xFF);
                frame[37] = (byte)((tmp >> 8) & 0xFF);
                frame[38] = (byte)(tmp & 0xFF);
                frame[39] = getCRC(frame, 39);
                int result = 0;
                if (sendData(frame))
                {
                    byte[] buffer = WaitForResponse(startBytes, _motionTimeOut);
                    error = ValidateResponse(buffer);
                    if (error == 0)
                    {
                        result = DecodeResponse(buffer);
                        if (result == 2)
                            return 0;
                        if (result == -1)
                            return errorCode;
                        return 0;
                    }
                    return error;
                }
                return 0xFE;
            }
            return 0xFF;
        }
        //ASYNC FUNCTIONS

        public async Task<byte> ZeroAsync()
        {
            // Shares _buffer with the synchronous calls. Do not start it while another command is
            // waiting for a reply.
            return await sendCommandMotionAsync(0x3B);
        }

        public async Task<byte> JMOVEAsync(byte pointType, byte pointIndex, byte spd, byte acc, byte dec)
        {
            byte error = 0;
            if (COM.IsOpen || Client.Connected)
            {
                byte[] frame = { 0x01, 0x02, 0x4F, pointType, pointIndex, spd, acc, dec, 0x00 };
                frame[8] = getCRC(frame, 8);
                int result = 0;
                if (sendData(frame))
                {
                    byte[] buffer = await WaitForResponseAsync(startBytes, _motionTimeOut);
                    error = ValidateResponse(buffer);
                    if (error == 0)
                    {
                        result = DecodeResponse(buffer);
                        if (result == 2)
                            return 0;
                        if (result == -1)
                            return errorCode;
                        return 0;
                    }
                    return error;
                }
                return 0xFE;
            }
            return 0xFF;
        }
        public async Task<byte> LMOVEAsync(byte pointType, byte spd, byte acc, byte dec, double[] target)
        {
            byte error = 0;
            int tmp = 0;
            int size = target.Length;
            if (size < 6)
                return 0x22;
            if (COM.IsOpen || Client.Connected)
            {
                byte[] frame = new byte[36];
                frame[0] = 0x01;
                frame[1] = 0x02;
                frame[2] = 0x4E;
                frame[3] = pointType;
                frame[4] = spd;
                frame[5] = acc;
                frame[6] = dec;
                for (int i = 0; i < size; i++)
                {
                    tmp = (int)(target[i] * 1000);
                    frame[7 + i * 4] = (byte)((tmp >> 24) & 0xFF);
                    frame[8 + i * 4] = (byte)((tmp >> 16) & 0xFF);
                    frame[9 + i * 4] = (byte)((tmp >> 8) & 0xFF);
                    frame[10 + i * 4] = (byte)(tmp & 0xFF);
                }
                if (size == 6)
                {
                    frame[31] = 0x00;
                    frame[32] = 0x00;
                    frame[33] = 0x00;
                    frame[34] = 0x00;
                }
                frame[35] = getCRC(frame, 35);
                int result = 0;
                if (sendData(frame))
                {
                    byte[] buffer = await WaitForResponseAsync(startBytes, _motionTimeOut);
                    error = ValidateResponse(buffer);
                    if (error == 0)
                    {
                        result = DecodeResponse(buffer);
                        if (result == 2)
                            return 0;
                        if (result == -1)
                            return errorCode;
                        return 0;
                    }
                    return error;
                }
                return 0xFE;
            }
            return 0xFF;
        }

        public async Task<byte> JMOVEAsync(byte pointType, byte spd, byte acc, byte dec, double[] target)
        {
            byte error = 0;
            int tmp = 0;
            int size = target.Length;
            if (size < 6)
                return 0x22;
            if (COM.IsOpen || Client.Connected)
            {
                byte[] frame = new byte[36];
                frame[0] = 0x01;
                frame[1] = 0x02;
                frame[2] = 0x50;
                frame[3] = pointType;
                frame[4] = spd;
                frame[5] = acc;
                frame[6] = dec;
                for (int i = 0; i < size; i++)
                {
                    tmp = (int)(target[i] * 1000);
                    frame[7 + i * 4] = (byte)((tmp >> 24) & 0xFF);
                    frame[8 + i * 4] = (byte)((tmp >> 16) & 0xFF);
                    frame[9 + i * 4] = (byte)((tmp >> 8) & 0xFF);
                    frame[10 + i * 4] = (byte)(tmp & 0xFF);
                }
                if (size == 6)
                {
                    frame[31] = 0x00;
                    frame[32] = 0x00;
                    frame[33] = 0x00;
                    frame[34] = 0x00;
                }
                frame[35] = getCRC(frame, 35);
                int result = 0;
                if (sendData(frame))
                {
                    byte[] buffer = await WaitForResponseAsync(startBytes, _motionTimeOut);
                    error = ValidateResponse(buffer);
                    if (error == 0)
                    {
                        result = DecodeResponse(buffer);
                        if (result == 2)
                            return 0;
                        if (result == -1)
                            return errorCode;
                        return 0;
                    }
                    return error;
                }
                return 0xFE;
            }
            return 0xFF;
        }

        public async Task<byte> LMOVEAsync(byte pointType, byte pointIndex, byte spd, byte acc, byte dec)
        {
            byte error = 0;
            if (COM.IsOpen || Client.Connected)
            {
                byte[] frame = { 0x01, 0x02, 0x4D, pointType, pointIndex, spd, acc, dec, 0x00 };
                frame[8] = getCRC(frame, 8);
                int result = 0;
                if (sendData(frame))
                {
                    byte[] buffer = await WaitForResponseAsync(startBytes, _motionTimeOut);
                    error = ValidateResponse(buffer);
                    if (error == 0)
                    {
                        result = DecodeResponse(buffer);
                        if (result == 2)
                            return 0;
                        if (result == -1)
                            return errorCode;
                        return 0;
                    }
                    return error;
                }
                return 0xFE;
            }
            return 0xFF;
        }

        public async Task<byte> HOMEAsync(byte spd, byte acc, byte dec)
        {
            byte error = await sendCommandMotionAsync(0x2F, spd, acc, dec);
            return error;
        }

        public async Task<byte> CMOVEAsync(byte pointType, byte spd, byte acc, byte dec, double[] middle, double[] target)
        {
            byte error = 0;
            int tmp = 0;
            int size = target.Length;
            if (size < 6)
                return 0x22;
            if (COM.IsOpen || Client.Connected)
            {
                byte[] frame = new byte[64];
                frame[0] = 0x01;
                frame[1] = 0x02;
                frame[2] = 0x61;
                frame[3] = pointType;
                frame[4] = spd;
                frame[5] = acc;
                frame[6] = dec;
                for (int i = 0; i < size; i++)
                {
                    tmp = (int)(middle[i] * 1000);
                    frame[7 + i * 4] = (byte)((tmp >> 24) & 0xFF);
                    frame[8 + i * 4] = (byte)((tmp >> 16) & 0xFF);
                    frame[9 + i * 4] = (byte)((tmp >> 8) & 0xFF);
                    frame[10 + i * 4] = (byte)(tmp & 0xFF);
                }
                if (size == 6)
                {
                    frame[31] = 0x00;
                    frame[32] = 0x00;
                    frame[33] = 0x00;
                    frame[34] = 0x00;
                }
                for (int i = 0; i < size; i++)
                {
                    tmp = (int)(target[i] * 1000);
                    frame[35 + i * 4] = (byte)((tmp >> 24) & 0xFF);
                    frame[36 + i * 4] = (byte)((tmp >> 16) & 0xFF);
                    frame[37 + i * 4] = (byte)((tmp >> 8) & 0xFF);
                    frame[38 + i * 4] = (byte)(tmp & 0xFF);
                }
                if (size == 6)
                {
                    frame[59] = 0x00;
                    frame[60] = 0x00;
                    frame[61] = 0x00;
                    frame[62] = 0x00;
                }
                frame[63] = getCRC(frame, 63);
                int result = 0;
                if (sendData(frame))
                {
                    byte[] buffer = await WaitForResponseAsync(startBytes, _motionTimeOut);
                    error = ValidateResponse(buffer);
                    if (error == 0)
                    {
                        result = DecodeResponse(buffer);
                        if (result == 2)
                            return 0;
                        if (result == -1)
                            return errorCode;
                        return 0;
                    }
                    return error;
                }
                return 0xFE;
            }
            return 0xFF;
        }
        public async Task<byte> CMOVEAsync(byte pointType1, byte pointIndex1, byte pointIndex2, byte spd, byte acc, byte dec)
        {
            byte error = 0;
            if (COM.IsOpen || Client.Connected)
            {
                byte[] frame = new byte[] { 0x01, 0x02, 0x65, pointType1, pointIndex1, pointIndex2, spd, acc, dec, 0x00 };
                frame[9] = getCRC(frame, 9);
                int result = 0;
                if (sendData(frame))
                {
                    byte[] buffer = await WaitForResponseAsync(startBytes, _motionTimeOut);
                    error = ValidateResponse(buffer);
                    if (error == 0)
                    {
                        result = DecodeResponse(buffer);
                        if (result == 2)
                            return 0;
                        if (result == -1)
                            return errorCode;
                        return 0;
                    }
                    return error;
                }
                return 0xFE;
            }
            return 0xFF;
        }

        public async Task<byte> JAPPROAsync(byte pointType, byte pointIndex, byte spd, byte acc, byte dec, double offset)
        {
            byte error = 0;
            if (COM.IsOpen || Client.Connected)
            {
                byte[] frame = new byte[13];
                int result = 0;
                frame[0] = 0x01;
                frame[1] = 0x02;
                frame[2] = 0x68;
                frame[3] = pointType;
                frame[4] = pointIndex;
                frame[5] = spd;
                frame[6] = acc;
                frame[7] = dec;
                int tmp = (int)(offset * 1000);
                frame[8] = (byte)((tmp >> 24) & 0xFF);
                frame[9] = (byte)((tmp >> 16) & 0xFF);
                frame[10] = (byte)((tmp >> 8) & 0xFF);
                frame[11] = (byte)(tmp & 0xFF);
                frame[12] = getCRC(frame, 12);
                if (sendData(frame))
                {
                    byte[] buffer = await WaitForResponseAsync(startBytes, _motionTimeOut);
                    error = ValidateResponse(buffer);
                    if (error == 0)
                    {
                        result = DecodeResponse(buffer);
                        if (result == 2)
                            return 0;
                        if (result == -1)
                            return errorCode;
                        return 0;
                    }
                    return error;
                }
                return 0xFE;
            }
            return 0xFF;
        }
        public async Task<byte> LAPPROAsync(byte pointType, byte pointIndex, byte spd, byte acc, byte dec, double offset)
        {
            byte error = 0;
            if (COM.IsOpen || Client.Connected)
            {
                byte[] frame = new byte[13];
                int result = 0;
                frame[0] = 0x01;
                frame[1] = 0x02;
                frame[2] = 0x69;
                frame[3] = pointType;
                frame[4] = pointIndex;
                frame[5] = spd;
                frame[6] = acc;
                frame[7] = dec;
                int tmp = (int)(offset * 1000);
                frame[8] = (byte)((tmp >> 24) & 0xFF);
                frame[9] = (byte)((tmp >> 16) & 0xFF);
                frame[10] = (byte)((tmp >> 8) & 0xFF);
                frame[11] = (byte)(tmp & 0xFF);
                frame[12] = getCRC(frame, 12);
                if (sendData(frame))
                {
                    byte[] buffer = await WaitForResponseAsync(startBytes, _motionTimeOut);
                    error = ValidateResponse(buffer);
                    if (error == 0)
                    {
                        result = DecodeResponse(buffer);
                        if (result == 2)
                            return 0;
                        if (result == -1)
                            return errorCode;
                        return 0;
                    }
                    return error;
                }
                return 0xFE;
            }
            return 0xFF;
        }
        public async Task<byte> LAPPROAsync(byte pointType, byte spd, byte acc, byte dec, double[] target, double offset)
        {
            byte error = 0;
            int tmp = 0;
            int size = target.Length;
            if (size < 6)
                return 0x22;
            if (COM.IsOpen || Client.Connected)
            {
                byte[] frame = new byte[40];
                frame[0] = 0x01;
                frame[1] = 0x02;
                frame[2] = 0x6A;
                frame[3] = pointType;
                frame[4] = spd;
                frame[5] = acc;
                frame[6] = dec;
                for (int i = 0; i < size; i++)
                {
                    tmp = (int)(target[i] * 1000);
                    frame[7 + i * 4] = (byte)((tmp >> 24) & 0xFF);
                    frame[8 + i * 4] = (byte)((tmp >> 16) & 0xFF);
                    frame[9 + i * 4] = (byte)((tmp >> 8) & 0xFF);
                    frame[10 + i * 4] = (byte)(tmp & 0xFF);
                }
                if (size == 6)
                {
                    frame[31] = 0x00;
                    frame[32] = 0x00;
                    frame[33] = 0x00;
                    frame[34] = 0x00;
                }
                tmp = (int)(offset * 1000);
                frame[35] = (byte)((tmp >> 24) & 0xFF);
                frame[36] = (byte)((tmp >> 16) & 0xFF);
                frame[37] = (byte)((tmp >> 8) & 0xFF);
                frame[38] = (byte)(tmp & 0xFF);
                frame[39] = getCRC(frame, 39);
                int result = 0;
                if (sendData(frame))
                {
                    byte[] buffer = await WaitForResponseAsync(startBytes, _motionTimeOut);
                    error = ValidateResponse(buffer);
                    if (error == 0)
                    {
                        result = DecodeResponse(buffer);
                        if (result == 2)
                            return 0;
                        if (result == -1)
                            return errorCode;
                        return 0;
                    }
                    return error;
                }
                return 0xFE;
            }
            return 0xFF;
        }
        public async Task<byte> JAPPROAsync(byte pointType, byte spd, byte acc, byte dec, double[] target, double offset)
        {
            byte error = 0;
            int tmp = 0;
            int size = target.Length;
            if (size < 6)
                return 0x22;
            if (COM.IsOpen || Client.Connected)
            {
                byte[] frame = new byte[40];
                frame[0] = 0x01;
                frame[1] = 0x02;
                frame[2] = 0x6B;
                frame[3] = pointType;
                frame[4] = spd;
                frame[5] = acc;
                frame[6] = dec;
                for (int i = 0; i < size; i++)
                {
                    tmp = (int)(target[i] * 1000);
                    frame[7 + i * 4] = (byte)((tmp >> 24) & 0xFF);
                    frame[8 + i * 4] = (byte)((tmp >> 16) & 0xFF);
                    frame[9 + i * 4] = (byte)((tmp >> 8) & 0xFF);
                    frame[10 + i * 4] = (byte)(tmp & 0xFF);
                }
                if (size == 6)
                {
                    frame[31] = 0x00;
                    frame[32] = 0x00;
                    frame[33] = 0x00;
                    frame[34] = 0x00;
                }
                tmp = (int)(offset * 1000);
                frame[35] = (byte)((tmp >> 24) & 0xFF);
                frame[36] = (byte)((tmp >> 16) & 0xFF);
                frame[37] = (byte)((tmp >> 8) & 0xFF);
                frame[38] = (byte)(tmp & 0xFF);
                frame[39] = getCRC(frame, 39);
                int result = 0;
                if (sendData(frame))
                {
                    byte[] buffer = await WaitForResponseAsync(startBytes, _motionTimeOut);
                    error = ValidateResponse(buffer);
                    if (error == 0)
                    {
                        result = DecodeResponse(buffer);
                        if (result == 2)
                            return 0;
                        if (result == -1)
                            return errorCode;
                        return 0;
                    }
                    return error;
                }
                return 0xFE;
            }
            return 0xFF;
        }

        /// <summary>
        /// Real-time mode on and off. RTC_move frames are sent while the mode is on.
        /// </summary>
        public byte RTC_ON()
        {
            return sendCommand(0x51);
        }
        public byte RTC_OFF()
        {
            return sendCommand(0x52);
        }
        /// <summary>
        /// Six offsets in thousandths at bytes 3 to 26, with the checksum at byte 27. The frame is
        /// 29 bytes long, so byte 28 holds the checksum, summed over bytes 0 to 27.
        /// </summary>
        public byte setRTC_OffsetData(double x, double y, double z, double rx, double ry, double rz)
        {
            byte error = 0;
            int tmp = 0;
            double[] offset = new double[] { x, y, z, rx, ry, rz };
            if (COM.IsOpen || Client.Connected)
            {
                byte[] frame = new byte[29];
                frame[0] = 0x01;
                frame[1] = 0x02;
                frame[2] = 0x53;
                for (int index = 0; index < 6; index++)
                {
                    tmp = (int)(offset[index] * 1000);
                    frame[3 + index * 4] = (byte)((tmp >> 24) & 0xFF);
                    frame[4 + index * 4] = (byte)((tmp >> 16) & 0xFF);
                    frame[5 + index * 4] = (byte)((tmp >> 8) & 0xFF);
                    frame[6 + index * 4] = (byte)(tmp & 0xFF);
                }
                frame[28] = getCRC(frame, 28);
                if (sendData(frame))
                {
                    byte[] buffer = WaitForResponse(startBytes, _timeOut);
                    error = ValidateResponse(buffer);
                    if (error == 0)
                    {
                        if (DecodeResponse(buffer) < 0)
                            return errorCode;
                        return error;
                    }
                    return error;
                }
                return 0xFE;
            }
            return 0xFF;
        }
        public byte setRTC_OffsetData(double[] offset)
        {
            if (offset.Length < 6)
                return 0x22;
            return setRTC_OffsetData(offset[0], offset[1], offset[2], offset[3], offset[4], offset[5]);
        }
        /// <summary>
        /// Frame: 01 02 0x5C type period, seven values at bytes 5 to 32, and the checksum at byte
        /// 33. The reply wait is 2 × period ms, so at most 510 ms for period 255. A period of 0
        /// gives a zero timeout and the timeout NACK 0x20.
        /// </summary>
        public byte RTC_move(byte type, byte period, double[] target)
        {
            byte error = 0;
            int tmp = 0;
            int size = target.Length;
            if (size < 6)
                return 0x22;
            if (COM.IsOpen || Client.Connected)
            {
                byte[] frame = new byte[34];
                frame[0] = 0x01;
                frame[1] = 0x02;
                frame[2] = 0x5C;
                frame[3] = type;
                frame[4] = period;
                for (int i = 0; i < size; i++)
                {
                    tmp = (int)(target[i] * 1000);
                    frame[5 + i * 4] = (byte)((tmp >> 24) & 0xFF);
                    frame[6 + i * 4] = (byte)((tmp >> 16) & 0xFF);
                    frame[7 + i * 4] = (byte)((tmp >> 8) & 0xFF);
                    frame[8 + i * 4] = (byte)(tmp & 0xFF);
                }
                if (size == 6)
                {
                    frame[29] = 0x00;
                    frame[30] = 0x00;
                    frame[31] = 0x00;
                    frame[32] = 0x00;
                }
                frame[33] = getCRC(frame, 33);
                int result = 0;
                if (sendData(frame))
                {
                    byte[] buffer = WaitForResponse(startBytes, (2 * period));
                    error = ValidateResponse(buffer);
                    if (error == 0)
                    {
                        result = DecodeResponse(buffer);
                        if (result == 2)
                            return 0;
                        if (result == -1)
                            return errorCode;
                        // 0x10 is returned when the reply is an ACK or data rather than motion
                        // complete.
                        return 0x10;
                    }
                    return error;
                }
                return 0xFE;
            }
            return 0xFF;
        }
        public async Task<byte> RTC_moveAsync(byte type, byte period, double[] target)
        {
            byte error = 0;
            int tmp = 0;
            int size = target.Length;

            if (size < 6)
                return 0x22; // Return early if the size of the target array is invalid

            if (COM.IsOpen || Client.Connected)
            {
                byte[] frame = new byte[34];
                frame[0] = 0x01;
                frame[1] = 0x02;
                frame[2] = 0x5C;
                frame[3] = type;
                frame[4] = period;

                for (int i = 0; i < size; i++)
                {
                    tmp = (int)(target[i] * 1000);
                    frame[5 + i * 4] = (byte)((tmp >> 24) & 0xFF);
                    frame[6 + i * 4] = (byte)((tmp >> 16) & 0xFF);
                    frame[7 + i * 4] = (byte)((tmp >> 8) & 0xFF);
                    frame[8 + i * 4] = (byte)(tmp & 0xFF);
                }

                if (size == 6)
                {
                    frame[29] = 0x00;
                    frame[30] = 0x00;
                    frame[31] = 0x00;
                    frame[32] = 0x00;
                }

                frame[33] = getCRC(frame, 33);
                int result = 0;

                if (sendData(frame))
                {
                    byte[] buffer = await WaitForResponseAsync(startBytes, (2 * period));
                    error = ValidateResponse(buffer);
                    if (error == 0)
                    {
                        result = DecodeResponse(buffer);
                        if (result == 2)
                            return 0;
                        if (result == -1)
                            return errorCode;
                        return 0x10;
                    }
                    return error;
                }
                return 0xFE;
            }
            return 0xFF;
        }

        /// <summary>
        /// The script line is sent as text. The reply wait uses the motion timeout, because the
        /// command may move the robot.
        /// </summary>
        public byte executeASCommand(string command)
        {
            byte error = 0;
            if (COM.IsOpen || Client.Connected)
            {
                if (SendFrame(command, 0x4B))
                {
                    byte[] buffer = WaitForResponse(startBytes, _motionTimeOut);
                    error = ValidateResponse(buffer);
                    if (error == 0)
                    {
                        if (DecodeResponse(buffer) < 0)
                            return errorCode;
                        return error;
                    }
                    return error;
                }
                return 0xFE;
            }
            return 0xFF;
        }
        public async Task<byte> executeASCommandAsync(String command)
        {
            byte error = 0;
            if (COM.IsOpen || Client.Connected)
            {
                if (SendFrame(command, 0x4B))
                {
                    byte[] buffer = await WaitForResponseAsync(startBytes, _motionTimeOut);
                    error = ValidateResponse(buffer);
                    if (error == 0)
                    {
                        if (DecodeResponse(buffer) < 0)
                            return errorCode;
                        return error;
                    }
                    return error;
                }
                return 0xFE;
            }
            return 0xFF;
        }

        /// <summary>
        /// A single result type for every query. Only the field set by the chosen constructor
        /// carries data. The others keep defaults: iVal -1, single-element arrays and empty strings
        /// and lists.
        /// </summary>
        public struct retVal
        {
            public double[] Values { get; private set; }
            public string Name { get; private set; }
            public List<string> Names { get; private set; }
            public int iVal { get; private set; }
            public byte[] bValues { get; private set; }
            public byte ReturnCode { get; private set; }

            /// <summary>
            /// Stores the array reference itself. Arrays from the cached fields change when the
            /// same query runs again.
            /// </summary>
            public retVal(double[] doubleValues, byte ret)
            {
                Values = doubleValues;
                Name = "";
                Names = new List<string>();
                iVal = -1;
                bValues = new byte[1];
                ReturnCode = ret;
            }
            public retVal( string name, byte ret)
            {
                Values = new double[1];
                Name = name;
                Names = new List<string>();
                iVal = -1;
                bValues = new byte[1];
                ReturnCode = ret;
            }
            public retVal(List<string> names, byte ret)
            {
                Values = new double[1];
                Name = "";
                Names = names;
                iVal = -1;
                bValues = new byte[1];
                ReturnCode = ret;
            }
            /// <summary>
            /// Boolean queries use 1 for true and -1 for false here. Counters such as the speed or
            /// temperature use the value itself.
            /// </summary>
            public retVal(int val, byte ret)
            {
                Values = new double[1];
                Name = "";
                Names = new List<string>();
                iVal = val;
                bValues = new byte[1];
                ReturnCode = ret;
            }
            public retVal(byte[] array, byte ret)
            {
                Values = new double[1];
                Name = "";
                Names = new List<string>();
                iVal = -1;
                bValues = array;
                ReturnCode = ret;
            }
            /// <summary>
            /// Error-only result. ReturnCode is non-zero and the data fields hold only defaults.
            /// </summary>
            public retVal(byte ret)
            {
                Values = new double[1];
                Name = "";
                Names = new List<string>();
                iVal = -1;
                bValues = new byte[1];
                ReturnCode = ret;
            }
        }
        /// <summary>
        /// points is null when ReturnCode reports an error, and the live cache table otherwise.
        /// </summary>
        public struct TransformationPoints
        {
            public double[,] points { get; private set; }
            public byte ReturnCode { get; private set; }
            public TransformationPoints(double[,] p, byte ret)
            {
                points = p;
                ReturnCode = ret;
            }
            public TransformationPoints(byte ret)
            {
                points = null;
                ReturnCode = ret;
            }
        }
        /// <summary>
        /// Same rules as TransformationPoints, for the joint point table.
        /// </summary>
        public struct JointPoints
        {
            public double[,] points { get; private set; }
            public byte ReturnCode { get; private set; }
            public JointPoints(double[,] p, byte ret)
            {
                points = p;
                ReturnCode = ret;
            }
            public JointPoints(byte ret)
            {
                points = null;
                ReturnCode = ret;
            }
        }
    }
}
