/*
 * Works the Hitag S calls on the reader at COM1. xUnit builds a new instance for each test, so the
 * constructor opens the reader, activates the tag and resets page 1 every time, and Dispose
 * releases the reader afterwards. Most tests make a tag call and then read pages back, with page 1
 * showing which configuration and fuse bits the call set.
 */
using System;
using DeviceSDK;
using DeviceSDK.Miscellaneous;
using Xunit;

namespace DeviceSDK.Tests
{
    /// <summary>
    /// The Hitag S calls, through HitagS on an LFReader of the reader stand-in in stubs/.
    /// </summary>
    public class HitagSTests : IDisposable
    {
        /// <summary>
        /// The field initializer runs before the constructor body, so the reader exists when Open
        /// is asserted.
        /// </summary>
        private readonly LFReader m_oReader = new LFReader("COM1", null);
        private readonly HitagS m_oTag;

        public HitagSTests()
        {
            Assert.True(m_oReader.Open());
            m_oTag = new HitagS(m_oReader);
            Assert.True(m_oTag.Active());
            // The tag's memory lives on between tests: each starts from a plain configuration.
            Assert.True(m_oTag.WritePage(1, new byte[] { 0xAA, 0x00, 0x00, 0x00 }, 0));
        }

        public void Dispose()
        {
            m_oReader.Dispose();
        }

        /// <summary>
        /// Reads nCount pages from nFirst into consecutive four-byte slots: ReadPages(4, 2) gives 8
        /// bytes, page 4 then page 5. A failed read fails the test at once, so callers get only
        /// good data.
        /// </summary>
        private byte[] ReadPages(byte nFirst, int nCount)
        {
            byte[] oData = new byte[nCount * 4];
            for (int i = 0; i < nCount; i++)
                Assert.True(m_oTag.ReadPage((byte)(nFirst + i), oData, i * 4));
            return oData;
        }

        [Fact]
        public void ActivePagesBlocksAndDeactive()
        {
            byte[] oConfigs;
            // The out overload also returns page 1, here the AA 00 00 00 written by the
            // constructor. UIDString is the UID bytes in reverse order: 11 22 33 44 gives
            // "44332211".
            Assert.True(m_oTag.Active(out oConfigs));
            Assert.Equal(new byte[] { 0x11, 0x22, 0x33, 0x44 }, m_oTag.UID);
            Assert.Equal("44332211", m_oTag.UIDString);
            Assert.Equal(new byte[] { 0xAA, 0x00, 0x00, 0x00 }, oConfigs);

            // Offset 2 skips the two leading zeros, so the page gets 1 2 3 4.
            Assert.True(m_oTag.WritePage(4, new byte[] { 0, 0, 1, 2, 3, 4 }, 2));
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, ReadPages(4, 1));
            // The block is 16 bytes, and each byte 0xF0 - i differs from the others, so a byte in
            // the wrong place would not compare equal.
            byte[] oBlock = new byte[16];
            for (int i = 0; i < 16; i++)
                oBlock[i] = (byte)(0xF0 - i);
            Assert.True(m_oTag.WriteBlock(1, oBlock, 0));
            byte[] oRead = new byte[18];
            // The block is read to offset 2, and ArraySegment compares just those 16 bytes.
            Assert.True(m_oTag.ReadBlock(1, oRead, 2));
            Assert.Equal(oBlock, new ArraySegment<byte>(oRead, 2, 16));

            // A refused page makes ReadPage return false rather than throw, and the code is kept
            // in ErrorCode.
            Assert.False(m_oTag.ReadPage(8, oRead, 0));
            Assert.Equal(0x0002, m_oTag.ErrorCode);

            Assert.True(m_oTag.Deactive());
            // After Deactive the tag no longer answers reads until it is activated again.
            Assert.False(m_oTag.ReadPage(4, oRead, 0));
        }

        [Fact]
        public void WriteConfigAndFuseDataThenLockRefuses()
        {
            Assert.True(m_oTag.WriteConfig(HitagS.HTS_CONFIG_BC | HitagS.HTS_CONFIG_TTF128));
            Assert.True(m_oTag.FuseData(HitagS.HTS_FUSE_P4_5));
            // The second byte holds WriteConfig's value (0x48) and the third holds FuseData's
            // (0x80); the first byte stays as the constructor wrote it.
            Assert.Equal(new byte[] { 0xAA, 0x48, 0x80, 0x00 }, ReadPages(1, 1));

            Assert.True(m_oTag.WriteConfig(0x48 | HitagS.HTS_CONFIG_LOCK));
            // After a config with the lock bit is written, later config writes are refused with a
            // data error.
            Assert.False(m_oTag.WriteConfig(HitagS.HTS_CONFIG_2K));
            Assert.Equal((int)DeviceException.DeviceExceptionCode.ECODE_STANDARDE_CHIP_DATAERROR, m_oTag.ErrorCode);
            // 0x48 with the lock became 0x4A, and the refused 2K write left the byte unchanged.
            Assert.Equal(new byte[] { 0xAA, 0x4A, 0x80, 0x00 }, ReadPages(1, 1));
        }

        [Fact]
        public void FormatCheckAndFuseFDXB()
        {
            ISO11784 oCode = new ISO11784(999, 123456789012);
            Assert.True(m_oTag.FormatFDXB(oCode, false, false));
            Assert.True(m_oTag.CheckFDXB(oCode, true));
            // The 128-bit FDX-B frame packed most significant bit first is 16 bytes, pages 4 to 7.
            Assert.Equal(Assistant.ToBytes(oCode.CreateFDXB(), 0, 16, false), ReadPages(4, 4));

            // A national code one higher must fail the check, so CheckFDXB compares the data and
            // does not just look for a valid frame.
            Assert.False(m_oTag.CheckFDXB(new ISO11784(999, 123456789013), true));
            Assert.Equal((int)DeviceException.DeviceExceptionCode.ECODE_STANDARDE_CHIP_DATAERROR, m_oTag.ErrorCode);

            Assert.True(m_oTag.FuseFDXB(oCode, true, true));
            Assert.Equal(new byte[] { 0xAA, 0x4A, 0xC0, 0x00 }, ReadPages(1, 1));
        }

        [Fact]
        public void FormatCheckAndFuseId64AndPigeon()
        {
            ID64 oId = new ID64(new byte[] { 0x12, 0x34, 0x56, 0x78, 0x9A }, 0);
            Assert.True(m_oTag.FormatId64(oId, false, false));
            // FormatId64 writes 0x24 to the config byte; the same ID through FormatPigeon gives
            // 0x34.
            Assert.Equal(0x24, ReadPages(1, 1)[1]);
            Assert.True(m_oTag.CheckId64(oId));
            // Pages 4 and 5 hold the 64-bit frame, which parses back to the same Id.
            Assert.Equal("123456789A", ID64.ParseFDX(Assistant.CreateBits(ReadPages(4, 2), 0, 8)).Id);
            // An ID differing only in its last digit must fail the check.
            Assert.False(m_oTag.CheckId64(new ID64(new byte[] { 0x12, 0x34, 0x56, 0x78, 0x9B }, 0)));
            Assert.True(m_oTag.FuseId64(oId, true, true));
            Assert.Equal(new byte[] { 0xAA, 0x26, 0x80, 0x00 }, ReadPages(1, 1));

            // Page 1 goes back to the plain configuration because FuseId64 set bits there, so
            // FormatPigeon's config byte is seen starting from 0x00.
            Assert.True(m_oTag.WritePage(1, new byte[] { 0xAA, 0x00, 0x00, 0x00 }, 0));
            Assert.True(m_oTag.FormatPigeon(oId, false, false));
            Assert.Equal(0x34, ReadPages(1, 1)[1]);
            Assert.True(m_oTag.FusePigeon(oId, true, false));
            // FusePigeon with these flags leaves the third byte 0x00, where FuseId64 with both
            // flags true had set 0x80.
            Assert.Equal(new byte[] { 0xAA, 0x36, 0x00, 0x00 }, ReadPages(1, 1));
        }
    }
}
