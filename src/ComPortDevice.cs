/*
 * Frames commands for a serial device and reads back the reply. A command is an opcode plus
 * parameters, preceded by STX and a two-byte big-endian length and followed by a CRC16. Every part
 * after STX is escaped, so STX and ENQ appear on the wire only as markers. SendCommandToDevice
 * writes the frame and then blocks in ReadAnswerAfterCommand, which unescapes the reply and
 * compares its opcode with the one sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;

namespace RgbCubeDemoApp
{
    public class ComPortDevice
    {
        private const byte STX = 0x02;
        private const byte ENQ = 0x10;

        private SerialPort serialPort;

        public ComPortDevice(SerialPort serialPort)
        {
            this.serialPort = serialPort;
        }

        /// <summary>
        /// Returns the unescaped reply, or an empty array if the reply does not start with STX or
        /// carries a different opcode.
        /// </summary>
        public byte[] SendCommandToDevice(byte opcode, byte[] para, int amountToRead)
        {
            List<byte> telegram = new List<byte>();
            telegram.Add(opcode);
            telegram.AddRange(para);

            byte[] lenByteArray = new byte[2];
            // The length counts the opcode plus the parameters before escaping. For example, 16
            // bytes give 0x00 0x10, which escaping turns into 0x00 0x10 0x90.
            lenByteArray[0] = (byte)((telegram.Count & 0xFF00) >> 8);
            lenByteArray[1] = (byte)(telegram.Count & 0x00FF);

            lenByteArray = EnqSpecialBytes(lenByteArray);
            telegram = new List<byte>(EnqSpecialBytes(telegram.ToArray()));

            // The CRC runs over the bytes as they are sent, STX and escapes included, and its two
            // result bytes are escaped afterwards.
            CRC16 crc = new CRC16();
            crc.Shift(STX);
            crc.Shift(lenByteArray);
            crc.Shift(telegram.ToArray());

            List<byte> data2write = new List<byte>();
            data2write.Add(STX);
            data2write.AddRange(lenByteArray);
            data2write.AddRange(telegram);
            data2write.AddRange(EnqSpecialBytes(crc.CrcBytes));

            serialPort.Write(data2write.ToArray(), 0, data2write.Count);

            return this.ReadAnswerAfterCommand(opcode, amountToRead);
        }

        private byte[] ReadAnswerAfterCommand(byte expectedOpcode, int amountToRead)
        {
            byte[] buffer = new byte[amountToRead + 5];
            int received = 0;
            // A read may return only part of the reply, and each ENQ on the wire is followed by one
            // more byte than the reply holds, so reading goes on until all of it has arrived.
            while (received < buffer.Length)
            {
                received += serialPort.Read(buffer, received, buffer.Length - received);
                // Each pass recounts the ENQs among the bytes received so far, so the target can
                // only grow. For example, amountToRead 10 with two ENQs received gives a target of
                // 17 bytes.
                Array.Resize(ref buffer, amountToRead + 5 + buffer.Take(received).Count(b => b == ENQ));
            }
            if (buffer[0] == STX)
            {
                buffer = this.DeenqSpecialBytes(buffer);
                // With STX dropped, indexes 0 and 1 hold the length bytes and index 2 the opcode.
                // The array returned keeps this length prefix.
                byte opcode = buffer[2];
                if (opcode != expectedOpcode)
                {
                    return new byte[0];
                }
                return buffer;
            }
            return new byte[0];
        }

        private byte[] EnqSpecialBytes(byte[] buffer)
        {
            List<byte> telegram = new List<byte>();
            for (int i = 0; i < buffer.Length; i++)
            {
                // STX becomes ENQ 0x82 and ENQ becomes ENQ 0x90, that is, ENQ followed by the byte
                // with bit 7 set.
                if (buffer[i] == STX)
                {
                    telegram.Add(ENQ);
                    telegram.Add(0x82);
                }
                else if (buffer[i] == ENQ)
                {
                    telegram.Add(ENQ);
                    telegram.Add(0x90);
                }
                else
                {
                    telegram.Add(buffer[i]);
                }
            }
            return telegram.ToArray();
        }

        private byte[] DeenqSpecialBytes(byte[] readData)
        {
            List<byte> buffer = new List<byte>();
            bool escape = false;

            for (int i = 0; i < readData.Length; i++)
            {
                // A raw STX is dropped wherever it appears, because escaped data holds none.
                if (readData[i] == STX)
                {
                    // STX-Byte
                }
                else if (readData[i] == ENQ)
                {
                    escape = true;
                }
                else
                {
                    if (escape == true)
                    {
                        // Clearing bit 7 undoes the escape: 0x82 gives back 0x02 and 0x90 gives
                        // back 0x10.
                        buffer.Add((byte)(readData[i] & 0x7f));
                        escape = false;
                    }
                    else
                    {
                        buffer.Add(readData[i]);
                    }
                }
            }

            return buffer.ToArray();
        }
    }
}
