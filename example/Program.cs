/*
 * Exits with 0 only when every step up to the read-back works, and with 1 when the ID64 is
 * malformed, no reader opens, no tag answers, formatting fails or a reader call throws a
 * DeviceException. Only the reader calls are wrapped; the tag calls report failure through their
 * return value and ErrorCode.
 */
using System;
using System.Text.RegularExpressions;
using DeviceSDK;
using DeviceSDK.Miscellaneous;

namespace DeviceSDK.Example
{
    /// <summary>
    /// Opens an LF reader, shows its identity and clock, then writes an ID64 to the Hitag S tag in
    /// its field and reads it back. Arguments: the port (COM1 when none), the ID64 (10 hex digits).
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            string strPort = args.Length > 0 ? args[0] : "COM1";
            string strId = args.Length > 1 ? args[1] : "0123456789";
            // Exactly ten digits are required because HexToBytes takes two digits a byte and drops
            // an odd last digit, so "012345678" would silently lose its 8.
            if (!Regex.IsMatch(strId, "^[0-9A-Fa-f]{10}$"))
            {
                Console.Error.WriteLine("The ID64 is 10 hex digits, not " + strId + ".");
                return 1;
            }
            try
            {
                // The using block disposes the reader on each early return below, not only after
                // Close.
                using (LFReader oReader = new LFReader(strPort, null))
                {
                    // Open reports a busy or missing port by returning false instead of throwing.
                    if (!oReader.Open())
                    {
                        Console.Error.WriteLine("No reader opens on " + strPort + ".");
                        return 1;
                    }
                    Console.WriteLine("Version: " + oReader.GetDeviceVersion());
                    Console.WriteLine("Type:    " + oReader.GetDeviceType());
                    Console.WriteLine("Number:  " + oReader.GetDeviceNo());
                    Console.WriteLine("Address: " + oReader.GetDeviceAddr());
                    oReader.DoBeep(2000, 1, 10, 10);
                    // Reading the clock straight after setting it shows what the reader kept, down
                    // to the milliseconds.
                    oReader.SetTime(DateTime.Now);
                    Console.WriteLine("Time:    " + oReader.GetTime().ToString("yyyy-MM-dd HH:mm:ss.fff"));
                    oReader.LFConfig(0);
                    oReader.LFReset(10);

                    HitagS oTag = new HitagS(oReader);
                    // Active returns false instead of throwing when no tag answers, so the cause
                    // has to be read from ErrorCode.
                    if (!oTag.Active())
                    {
                        Console.Error.WriteLine("No Hitag S tag, error code " + oTag.ErrorCode.ToString("X4"));
                        return 1;
                    }
                    Console.WriteLine("Tag UID: " + oTag.UIDString);
                    if (!oTag.FormatId64(new ID64(Assistant.HexToBytes(strId), 0), false, false))
                    {
                        Console.Error.WriteLine("FormatId64 failed, error code " + oTag.ErrorCode.ToString("X4"));
                        return 1;
                    }
                    // Pages 4 and 5 give four bytes each at offsets 0 and 4, so CreateBits gets 8
                    // bytes, the 64 bits of the frame, the most significant bit of each byte
                    // first.
                    byte[] oPages = new byte[8];
                    ID64 oRead = null;
                    // The && skips page 5 when page 4 fails. oRead stays null when either read
                    // fails, and also when ParseFDX finds no valid frame, which prints "none".
                    if (oTag.ReadPage(4, oPages, 0) && oTag.ReadPage(5, oPages, 4))
                        oRead = ID64.ParseFDX(Assistant.CreateBits(oPages, 0, 8));
                    // Upper-casing the input lets it be compared digit by digit with Id, which
                    // gives upper-case hex.
                    Console.WriteLine("ID64 written: " + strId.ToUpper() + ", read back: " + (oRead == null ? "none" : oRead.Id));
                    oReader.Close();
                }
                return 0;
            }
            catch (DeviceException e)
            {
                // Any other exception type is not caught here and ends the program.
                Console.Error.WriteLine(e.ToString());
                return 1;
            }
        }
    }
}
