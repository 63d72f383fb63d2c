using System;
using System.Collections;
using System.Text;

namespace DeviceSDK.Miscellaneous
{
    /// <summary>
    /// Byte, hex and bit helpers
    /// </summary>
    public static class Assistant
    {
        /// <summary>
        /// Upper-case hex of count bytes from offset, e.g. 01 AB gives "01AB".
        /// </summary>
        public static string ToHexString(byte[] oBuff, int iOffset, int iCount)
        {
            StringBuilder sb = new StringBuilder(iCount * 2);
            for (int i = 0; i < iCount; i++)
            {
                sb.AppendFormat("{0:X2}", oBuff[iOffset + i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Bytes of a hex string, two digits a byte: "01AB" gives 01 AB.
        /// </summary>
        public static byte[] HexToBytes(string strHex)
        {
            byte[] oBuff = new byte[strHex.Length / 2];
            for (int i = 0; i < oBuff.Length; i++)
            {
                oBuff[i] = Convert.ToByte(strHex.Substring(i * 2, 2), 16);
            }
            return oBuff;
        }

        /// <summary>
        /// Four bytes from offset as an int, low byte first when bLowFirst is true.
        /// </summary>
        public static int ToInt32(byte[] oBuff, int iOffset, bool bLowFirst)
        {
            int iValue = 0;
            for (int i = 0; i < 4; i++)
            {
                iValue |= oBuff[iOffset + (bLowFirst ? i : 3 - i)] << (8 * i);
            }
            return iValue;
        }

        /// <summary>
        /// True when count bytes of a from aOffset equal those of b from bOffset.
        /// </summary>
        public static bool IsEqual(byte[] a, int iAOffset, byte[] b, int iBOffset, int iCount)
        {
            for (int i = 0; i < iCount; i++)
            {
                if (a[iAOffset + i] != b[iBOffset + i])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The byte with its bit order reversed: 0x01 gives 0x80.
        /// </summary>
        public static byte ReverseBits(byte bytValue)
        {
            byte bytResult = 0;
            for (int i = 0; i < 8; i++)
            {
                if ((bytValue & (1 << i)) != 0)
                    bytResult |= (byte)(0x80 >> i);
            }
            return bytResult;
        }

        /// <summary>
        /// The bits of count bytes from offset; bit 0 is the most significant bit of the first byte.
        /// </summary>
        public static BitArray CreateBits(byte[] oBuff, int iOffset, int iCount)
        {
            BitArray oBits = new BitArray(iCount * 8);
            for (int i = 0; i < oBits.Length; i++)
            {
                oBits[i] = (oBuff[iOffset + i / 8] & (0x80 >> (i % 8))) != 0;
            }
            return oBits;
        }

        /// <summary>
        /// count bytes from the bits at bit offset. Each byte takes its most significant bit first,
        /// as CreateBits gives them, or its least significant bit first when bLowBitFirst is true.
        /// </summary>
        public static byte[] ToBytes(BitArray oBits, int iOffset, int iCount, bool bLowBitFirst)
        {
            byte[] oBuff = new byte[iCount];
            for (int i = 0; i < iCount * 8; i++)
            {
                if (oBits[iOffset + i])
                    oBuff[i / 8] |= (byte)(bLowBitFirst ? 1 << (i % 8) : 0x80 >> (i % 8));
            }
            return oBuff;
        }
    }
}
