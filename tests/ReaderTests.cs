/*
 * Works the reader calls through an LFReader on COM1, which xUnit builds and opens afresh for each
 * test and disposes after it. The calls travel as FVPacket frames, and a command whose parameters
 * need n frames numbers them 16 - n to 0x0F. For example, three frames are numbered 0x0D, 0x0E and
 * 0x0F. Errors come back either as a false return from Open or as a DeviceException carrying the
 * code.
 */
using System;
using System.Runtime.InteropServices;
using DeviceSDK;
using Xunit;

namespace DeviceSDK.Tests
{
    /// <summary>
    /// The reader calls, through an LFReader on COM1 of the reader stand-in in stubs/.
    /// </summary>
    public class ReaderTests : IDisposable
    {
        /// <summary>
        /// The parameter string sets the baud rate and a 300 timeout, which the last test checks is
        /// kept.
        /// </summary>
        private readonly LFReader m_oReader = new LFReader("COM1", "BAUD=57600;TIMEOUT=300");

        public ReaderTests()
        {
            Assert.True(m_oReader.Open());
        }

        public void Dispose()
        {
            m_oReader.Dispose();
        }

        [Fact]
        public void OpenAndClose()
        {
            Assert.True(m_oReader.IsValid);
            // A second reader on a port that m_oReader already holds must fail to open, not share
            // the port.
            using (LFReader oBusy = new LFReader("COM1", null))
            {
                Assert.False(oBusy.Open());
                Assert.Equal(5, Marshal.GetLastWin32Error()); // ERROR_ACCESS_DENIED
            }
            m_oReader.Close();
            // IsValid follows the open state and turns false once Close runs.
            Assert.False(m_oReader.IsValid);
            // An LPT name is refused when the reader is built, whereas a COM port with no reader
            // is only found out by Open.
            Assert.Throws<DeviceException>(() => new LFReader("LPT1", null));
            using (LFReader oNoReader = new LFReader("COM7", null))
            {
                Assert.False(oNoReader.Open());
                Assert.Equal(2, Marshal.GetLastWin32Error()); // ERROR_FILE_NOT_FOUND
            }
        }

        [Fact]
        public void IdentityCalls()
        {
            // The identity strings are upper-case hex, and GetDeviceState gives the raw int
            // instead.
            Assert.Equal("10203040", m_oReader.GetDeviceAddr());
            Assert.Equal("12345678", m_oReader.GetDeviceNo());
            Assert.Equal(0x01020304, m_oReader.GetDeviceState());
            Assert.Equal("4C46", m_oReader.GetDeviceType());
            Assert.Equal("01.02", m_oReader.GetDeviceVersion());
        }

        [Fact]
        public void DoBeep()
        {
            m_oReader.DoBeep(2000, 2, 10, 5);
        }

        [Fact]
        public void SetTimeThenGetTime()
        {
            DateTime dt = new DateTime(2031, 5, 17, 8, 30, 15, 250);
            m_oReader.SetTime(dt);
            TimeSpan oDiff = m_oReader.GetTime() - dt;
            // The range allows up to a second of clock time passing between the calls. A reading
            // earlier than dt fails, so the reader must keep the 250 milliseconds and not truncate
            // them.
            Assert.InRange(oDiff.TotalMilliseconds, 0, 1000);
        }

        [Fact]
        public void WriteDataThenReadDataLongerThanOnePacket()
        {
            byte[] oData = new byte[600];
            // With i * 7 + 0x17 cut to a byte (i = 40 gives 297, stored as 0x29), neighbouring
            // bytes differ, so a frame that is lost, repeated or shifted would not compare equal.
            for (int i = 0; i < oData.Length; i++)
                oData[i] = (byte)(i * 7 + 0x17);
            m_oReader.WriteData(100, (uint)oData.Length, oData);
            Assert.Equal(oData, m_oReader.ReadData(100, (uint)oData.Length));
            // Unlike the tag calls, a refused reader call throws, and the reader's code is in
            // ErrorCode.
            DeviceException e = Assert.Throws<DeviceException>(() => m_oReader.ReadData(3000, 100));
            Assert.Equal(0x0002, e.ErrorCode);
            // More than 16 frames of parameters is refused before anything is sent.
            e = Assert.Throws<DeviceException>(() => m_oReader.WriteData(0, 4000, new byte[4000]));
            // This is the code that FVPacket.calcMultiFrame throws when a command needs more than
            // 16 frames.
            Assert.Equal(DeviceException.ERRCODE_PROTOCOL_PACKET, e.ErrorCode);
        }

        [Fact]
        public void FormatKeepsTheInfoBytesAndRefusesAWrongPassword()
        {
            // Filling with 9s first shows that Format really writes all 16 bytes: the eight info
            // bytes, then zeros.
            m_oReader.WriteData(0, 16, new byte[] { 9, 9, 9, 9, 9, 9, 9, 9, 9, 9, 9, 9, 9, 9, 9, 9 });
            byte[] oInfo = { 1, 2, 3, 4, 5, 6, 7, 8 };
            m_oReader.Format("FOFIA305", oInfo);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 0, 0, 0, 0, 0, 0, 0, 0 }, m_oReader.ReadData(0, 16));
            // A wrong password must throw rather than format.
            DeviceException e = Assert.Throws<DeviceException>(() => m_oReader.Format("WRONGPWD", oInfo));
            Assert.Equal(0x0003, e.ErrorCode);
        }

        [Fact]
        public void WriteIOThenReadIO()
        {
            // This first write clears all 32 bits, so the test starts from zero whatever earlier
            // runs left.
            m_oReader.WriteIO(0xFFFFFFFF, 0);
            m_oReader.WriteIO(0x0000FF00, 0x0000FF00);
            Assert.Equal(0x0000FF00u, m_oReader.ReadIO(0));
            m_oReader.WriteIO(0xFF000000, 0xFF000000);
            // The third write changed only the bits in its first argument, leaving the 0xFF00 bits
            // set, hence 0xFF00FF00.
            Assert.Equal(0xFF00FF00u, m_oReader.ReadIO(0));
        }

        [Fact]
        public void LFConfigAndLFReset()
        {
            // Only the absence of a DeviceException is checked.
            m_oReader.LFConfig(3);
            m_oReader.LFReset(50);
        }

        [Fact]
        public void SetAddressIsAnsweredOnlyForTheReadersOwn()
        {
            // The cast assumes the reader's port is a SerialPort and throws if it is not.
            SerialPort oPort = (SerialPort)m_oReader.Port;
            oPort.SetAddress(m_oReader.GetDeviceAddr());
            Assert.Equal("10203040", m_oReader.GetDeviceAddr());
            oPort.SetAddress("01020304");
            // Once the port's address differs from the reader's own, the reader stays silent and
            // the call ends in a read timeout.
            DeviceException e = Assert.Throws<DeviceException>(() => m_oReader.GetDeviceAddr());
            Assert.Equal((int)DeviceException.DeviceExceptionCode.ECODE_PORT_READTIMEOUT, e.ErrorCode);
        }

        [Fact]
        public void TimeoutParameterIsKeptByOpen()
        {
            // The 300 comes from "TIMEOUT=300" in the constructor's parameter string and has to
            // survive Open.
            Assert.Equal(300, ((SerialPort)m_oReader.Port).Timeout);
        }
    }
}
