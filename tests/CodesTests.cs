/*
 * Checks the code conversions that work without a reader. Most tests are round trips: a value is
 * encoded, parsed, reversed or decrypted and compared with what it started as. Assistant's hex and
 * bit helpers turn arrays and bit streams into strings that can be compared.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;
using DeviceSDK;
using DeviceSDK.Miscellaneous;
using Microsoft;
using Xunit;

namespace DeviceSDK.Tests
{
    /// <summary>
    /// What needs no reader: tag codes, DES and the Win32SDK declarations.
    /// </summary>
    public class CodesTests
    {
        /// <summary>
        /// Five bytes, so the ID64's Id is the ten hex digits "123456789A".
        /// </summary>
        private static readonly byte[] s_oId = { 0x12, 0x34, 0x56, 0x78, 0x9A };

        [Fact]
        public void ID64CreateFDXThenParseFDX()
        {
            BitArray oBits = new ID64(s_oId, 0).CreateFDX();
            Assert.Equal("123456789A", ID64.ParseFDX(oBits).Id);

            // Bit i moves to (i + 23) % 64, so the frame starts at bit 23 and wraps round the end;
            // ParseFDX must look for its start rather than assume bit 0.
            BitArray oRotated = new BitArray(64);
            for (int i = 0; i < 64; i++)
                oRotated[(i + 23) % 64] = oBits[i];
            Assert.Equal("123456789A", ID64.ParseFDX(oRotated).Id);

            // A frame that lies past the first 64 bits of a longer stream.
            BitArray oLonger = new BitArray(72);
            // Bits 0 to 7 stay false, and the frame sits at bits 8 to 71.
            for (int i = 0; i < 64; i++)
                oLonger[i + 8] = oBits[i];
            Assert.Equal("123456789A", ID64.ParseFDX(oLonger).Id);

            // One flipped bit has to make ParseFDX reject the frame with null rather than return a
            // wrong Id.
            oBits[20] = !oBits[20];
            Assert.Null(ID64.ParseFDX(oBits));
        }

        [Fact]
        public void ID64ReverseReversesTheBitsOfEachByte()
        {
            // Each byte is mirrored in place and the byte order is kept: 0x12 (00010010) becomes
            // 0x48 (01001000) and 0xA0 becomes 0x05.
            ID64 oId = new ID64(new byte[] { 0x01, 0x80, 0x0F, 0x12, 0xA0 }, 0);
            oId.Reverse();
            Assert.Equal("8001F04805", oId.Id);
        }

        [Fact]
        public void ISO11784CreateFDXBGivesTheFrameOfISO11785()
        {
            // Country 1 and national code 1 with the animal flag: data bytes 01 00 00 00 40 00 00 80,
            // CRC 0x1300; each byte least significant bit first and followed by a 1, after the
            // header 00000000001.
            BitArray oBits = new ISO11784(1, 1).CreateFDXB();
            Assert.Equal(128, oBits.Length);
            // ToBytes with false packs the bits most significant first. Bits 0 to 9 are 0, bit 10
            // is 1, then data byte 0x01 least significant first gives 1,0,0,0,0,0,0,0 and its
            // control 1 at bit 19. So the first two bytes are 0x00 and 0x30.
            Assert.Equal("00301008040205008040601C88040201", Assistant.ToHexString(Assistant.ToBytes(oBits, 0, 16, false), 0, 16));
        }

        [Fact]
        public void BarcodeAndUnknownTagThroughTag()
        {
            // Id is read through the abstract Tag, so each subclass's override answers; TagType
            // exists only on UnknownTag and needs the cast.
            Tag oBarcode = new Barcode("4006381333931");
            Tag oUnknown = new UnknownTag("EM4100", "0102030405");
            Assert.Equal("4006381333931", oBarcode.Id);
            Assert.Equal("0102030405", oUnknown.Id);
            Assert.Equal("EM4100", ((UnknownTag)oUnknown).TagType);
        }

        [Fact]
        public void DesKeyEncryptsAndDecryptsTheFips46Vector()
        {
            DesKey oKey = new DesKey(Assistant.HexToBytes("133457799BBCDFF1"));
            // Decrypt must undo Encrypt with the same key object.
            Assert.Equal("85E813540F0AB405", Assistant.ToHexString(oKey.Encrypt(Assistant.HexToBytes("0123456789ABCDEF")), 0, 8));
            Assert.Equal("0123456789ABCDEF", Assistant.ToHexString(oKey.Decrypt(Assistant.HexToBytes("85E813540F0AB405")), 0, 8));
        }

        [Fact]
        public void SimpleDESEncryptsAndDecryptsIntoBuffersAtAnOffset()
        {
            SimpleDES oDes = new SimpleDES();
            // Offset 1 skips the leading 00, so the key is the one used with DesKey and the cipher
            // must match.
            oDes.LoadKey(Assistant.HexToBytes("00133457799BBCDFF1"), 1);
            // The 8 cipher bytes at offset 2 exactly fill indices 2 to 9; likewise the plain text
            // at 3 fills indices 3 to 10 of the 11.
            byte[] oCipher = new byte[10];
            oDes.Encrypt(Assistant.HexToBytes("AA0123456789ABCDEF"), 1, oCipher, 2);
            Assert.Equal("85E813540F0AB405", Assistant.ToHexString(oCipher, 2, 8));
            byte[] oPlain = new byte[11];
            oDes.Decrypt(oCipher, 2, oPlain, 3);
            Assert.Equal("0123456789ABCDEF", Assistant.ToHexString(oPlain, 3, 8));
        }

        [Fact]
        public void CtlCodeAndDeviceInterfaceDataSize()
        {
            // With access and method 0, only the first two arguments count: 1 shifted left 16
            // gives 0x10000, 0x801 shifted left 2 gives 0x2004, and together 0x12004.
            Assert.Equal(0x12004u, Win32SDK.CTL_CODE(1, 0x801, 0, 0));
            // SetupDiEnumDeviceInterfaces wants the native size, whose last field is pointer-wide.
            Type oData = typeof(Win32SDK).GetNestedType("DeviceInterfaceData", BindingFlags.NonPublic);
            // NonPublic is needed because the nested type is not public. Marshal.SizeOf measures
            // the marshalled layout, and the two expected sizes differ by the 4 bytes between a
            // 32-bit and a 64-bit pointer.
            Assert.Equal(IntPtr.Size == 8 ? 32 : 28, Marshal.SizeOf(oData));
        }
    }
}
