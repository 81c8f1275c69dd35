/*
 * Computes a 16-bit CRC over bytes fed in one at a time, most significant bit first, with
 * polynomial 0x8005 and start value 0xFFFF. The result is read back as a ushort or as a high/low
 * byte pair.
 */
using System;

namespace RgbCubeDemoApp
{
    public class CRC16
    {
        private const ushort Polynom = 0x8005;
        private const ushort InitialValue = 0xFFFF;

        private ushort polynom = Polynom;

        /// <summary>
        /// Shifting never masks this value, so bits above 15 pile up. Only bit 15 steers the
        /// division, and every reader masks down to the low 16 bits.
        /// </summary>
        private UInt64 crcValue = InitialValue;

        public CRC16()
        {
            CRC16_init(InitialValue, Polynom);
        }

        public byte CRC16_High
        {
            get { return (byte)((this.crcValue >> 8) & 0xFF); }
        }

        public byte CRC16_Low
        {
            get { return (byte)(this.crcValue & 0xFF); }
        }

        public byte[] CrcBytes
        {
            get
            {
                byte[] crcBytes = new byte[2];
                crcBytes[0] = (byte)((this.crcValue >> 8) & 0xFF);
                crcBytes[1] = (byte)(this.crcValue & 0xFF);
                return crcBytes;
            }
        }

        public ushort Value
        {
            get { return (ushort) this.crcValue; }
        }

        public void CRC16_init(ushort startValue, ushort polynom)
        {
            this.crcValue = startValue;
            this.polynom = polynom;
        }

        public void Shift(int val)
        {
            for (int i = 0; i < 8; i++)
            {
                // The polynomial is XORed in when the CRC's bit 15 and the data's current bit
                // differ; only bits 7 down to 0 of val are ever tested. For example, CRC 0x8000
                // with data bit 0 gives 0x10000 ^ 0x8005, whose low 16 bits are 0x8005.
                if (((crcValue & 0x8000UL) ^ (ulong)((val & 0x80) << 8)) == 0x8000UL)
                {
                    crcValue = (crcValue << 1) ^ polynom;
                }
                else
                {
                    crcValue <<= 1;
                }
                val <<= 1;
            }

        }

        public void Shift(byte[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                this.Shift(values[i]);
            }
        }
    }

}
