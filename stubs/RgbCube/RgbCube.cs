// Stands in for the cube's controller. No machine here has the 5×5×5 RGB LED cube, so this
// program sits at the far end of the serial line: it decodes the frames that ComPortDevice sends,
// keeps the 125 LED colours, prints them and answers each good frame.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Text;

namespace RgbCubeDemoApp
{
    public class RgbCube
    {
        private const byte STX = 0x02;
        private const byte ENQ = 0x10;

        private SerialPort serialPort;
        /// <summary>
        /// Reads what has arrived in one go: byte by byte, the serial port takes about a
        /// millisecond for each byte.
        /// </summary>
        private BufferedStream input;

        public RgbCube(SerialPort serialPort)
        {
            this.serialPort = serialPort;
            this.input = new BufferedStream(serialPort.BaseStream);
        }

        /// <summary>
        /// R, G, B of LED (x, y, z) at offset x * 75 + y * 15 + z * 3.
        /// </summary>
        public byte[] Leds { get; } = new byte[375];

        /// <summary>
        /// Opcode and parameters of each good frame, in the order they came.
        /// </summary>
        public ConcurrentQueue<byte[]> Frames { get; } = new ConcurrentQueue<byte[]>();

        public static void Main(string[] args)
        {
            SerialPort serialPort = new SerialPort(args[0]);
            serialPort.Open();
            Console.WriteLine("Würfel bereit an {0}, Strg+C beendet ihn.", args[0]);
            new RgbCube(serialPort).Serve();
        }

        public void Serve()
        {
            while (true)
            {
                this.ServeFrame();
            }
        }

        private void ServeFrame()
        {
            while (this.input.ReadByte() != STX)
            {
            }

            // The CRC covers STX and the bytes before the CRC as they arrived, still escaped.
            List<byte> received = new List<byte> { STX };
            byte[] length = this.ReadUnescaped(2, received);
            byte[] telegram = this.ReadUnescaped((length[0] << 8) | length[1], received);
            byte[] crcBytes = this.ReadUnescaped(2, new List<byte>());
            CRC16 crc = new CRC16();
            crc.Shift(received.ToArray());
            if (crcBytes[0] != crc.CRC16_High || crcBytes[1] != crc.CRC16_Low)
            {
                Console.WriteLine("CRC falsch, Telegramm verworfen.");
                return;
            }

            char opcode = (char)telegram[0];
            int offset = telegram.Length > 3 ? telegram[1] * 75 + telegram[2] * 15 + telegram[3] * 3 : 0;
            bool known = true;
            if (opcode == 'G' && telegram.Length == 376)
            {
                Array.Copy(telegram, 1, this.Leds, 0, 375);
            }
            else if (opcode == 'S' && telegram.Length == 7)
            {
                Array.Copy(telegram, 4, this.Leds, offset, 3);
            }
            else if (opcode == 'C' && telegram.Length == 4)
            {
                Array.Clear(this.Leds, offset, 3);
            }
            else
            {
                known = false;
                Console.WriteLine("Unbekannter Befehl 0x{0:X2}, nichts geändert.", telegram[0]);
            }
            this.Frames.Enqueue(telegram);

            // One line per frame: the opcode, then each LED that is not black as x,y,z=RRGGBB.
            if (known)
            {
                StringBuilder line = new StringBuilder(opcode.ToString());
                for (int i = 0; i < 375; i += 3)
                {
                    if (this.Leds[i] != 0 || this.Leds[i + 1] != 0 || this.Leds[i + 2] != 0)
                    {
                        line.AppendFormat(" {0},{1},{2}={3:X2}{4:X2}{5:X2}", i / 75, i / 15 % 5, i / 3 % 5, this.Leds[i], this.Leds[i + 1], this.Leds[i + 2]);
                    }
                }
                Console.WriteLine(line);
            }

            // The answer: length 10, the opcode received and nine zero bytes, escaped and
            // CRC-checked the way ComPortDevice frames its commands.
            byte[] answer = new byte[12];
            answer[1] = 10;
            answer[2] = telegram[0];
            List<byte> frame = new List<byte> { STX };
            frame.AddRange(Escape(answer));
            CRC16 answerCrc = new CRC16();
            answerCrc.Shift(frame.ToArray());
            frame.AddRange(Escape(answerCrc.CrcBytes));
            this.serialPort.Write(frame.ToArray(), 0, frame.Count);
        }

        /// <summary>
        /// Reads count bytes, undoing the escape: ENQ followed by b stands for b &amp; 0x7F. Every
        /// byte read is also added to received.
        /// </summary>
        private byte[] ReadUnescaped(int count, List<byte> received)
        {
            byte[] data = new byte[count];
            for (int i = 0; i < count; i++)
            {
                byte raw = (byte)this.input.ReadByte();
                received.Add(raw);
                if (raw == ENQ)
                {
                    raw = (byte)this.input.ReadByte();
                    received.Add(raw);
                    raw &= 0x7F;
                }
                data[i] = raw;
            }
            return data;
        }

        private static List<byte> Escape(byte[] data)
        {
            List<byte> escaped = new List<byte>();
            foreach (byte value in data)
            {
                if (value == STX || value == ENQ)
                {
                    escaped.Add(ENQ);
                    escaped.Add((byte)(value | 0x80));
                }
                else
                {
                    escaped.Add(value);
                }
            }
            return escaped;
        }
    }
}
