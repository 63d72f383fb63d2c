/*
 * Collects P/Invoke declarations, constants and marshaling structures for serial-port I/O, HID
 * devices, SetupDi device enumeration and device-change notifications, along with a few small
 * helpers. Serial and file functions bind to Coredll, while HID, SetupDi and notification
 * functions bind to hid.dll, setupapi.dll and user32.dll. Every import sets SetLastError, so after
 * a false or invalid-handle result the caller reads the Win32 error with Marshal.GetLastWin32Error
 * before making any other interop call. The structures are filled by the caller, usually with
 * their size or length field set first, and passed by ref or out; many constants are flag bits
 * that callers OR together for those calls. RegisterForUsbEvents and UnregisterForUsbEvents wrap
 * the notification imports, DCB.init packs serial flow-control flags, and CTL_CODE builds
 * DeviceIoControl codes.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
namespace Microsoft
{
    /// <summary>
    /// Holds only static members and nested types, so it is used through the type name and never
    /// needs an instance.
    /// </summary>
    public class Win32SDK
    {



        /// <summary>
        /// Filter passed to RegisterDeviceNotification; because it is a class, the marshaler hands
        /// the native call a pointer to a sequential copy, and Unicode makes Name 256 UTF-16
        /// characters, i.e. 512 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public class DeviceBroadcastInterface
        {
            // Size of this structure
            public int Size;
            // Type of device
            public int DeviceType;
            // reserved for future internal use;
            public int Reserved;
            // Class Guid for the interface
            public Guid ClassGuid;
            // name of this device, required for device registration
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string Name;
        }


        /// <summary>
        /// Constant null pointer
        /// </summary>
        public static IntPtr NullHandle = IntPtr.Zero;

        /// <summary>
        /// Value that CreateFile and SetupDiGetClassDevs return on failure; compare results against
        /// this, not against NullHandle, to detect a failed open.
        /// </summary>
        internal static IntPtr InvalidHandleValue = new IntPtr(-1);

        //// constants
        internal const UInt32 MAXDWORD = 0xffffffff;

        /// <summary>
        /// Passed as the Method argument of CTL_CODE; zero adds nothing to the code's low two bits.
        /// </summary>
        internal const UInt32 METHOD_BUFFERED = 0;

        // events
        internal const UInt32 EV_RXCHAR = 0x1;
        /// <summary>
        /// The EV_ values are single bits for SetCommMask and WaitCommEvent, so they combine with
        /// OR, e.g. EV_RXCHAR | EV_ERR gives 0x81.
        /// </summary>
        internal const UInt32 EV_RXFLAG = 0x2;
        internal const UInt32 EV_TXEMPTY = 0x4;
        internal const UInt32 EV_CTS = 0x8;
        internal const UInt32 EV_DSR = 0x10;
        internal const UInt32 EV_RLSD = 0x20;
        internal const UInt32 EV_BREAK = 0x40;
        internal const UInt32 EV_ERR = 0x80;
        internal const UInt32 EV_RING = 0x100;
        internal const UInt32 EV_PERR = 0x200;
        internal const UInt32 EV_RX80FULL = 0x400;
        internal const UInt32 EV_EVENT1 = 0x800;
        internal const UInt32 EV_EVENT2 = 0x1000;

        // escape functions
        internal const UInt32 SETXOFF = 0x1;
        /// <summary>
        /// Unlike the event bits, these are distinct codes for EscapeCommFunction and must be
        /// passed one per call, never ORed together.
        /// </summary>
        internal const UInt32 SETXON = 0x2;
        internal const UInt32 SETRTS = 0x3;
        internal const UInt32 CLRRTS = 0x4;
        internal const UInt32 SETDTR = 0x5;
        internal const UInt32 CLRDTR = 0x6;
        internal const UInt32 RESETDEV = 0x7;
        internal const UInt32 SETBREAK = 0x8;
        internal const UInt32 CLRBREAK = 0x9;

        // modem state
        internal const UInt32 MS_CTS_ON = 0x10;
        /// <summary>
        /// Masks for the value returned by GetCommModemStatus; a status of 0x30 means both CTS and
        /// DSR are on.
        /// </summary>
        internal const UInt32 MS_DSR_ON = 0x20;
        internal const UInt32 MS_RING_ON = 0x40;
        internal const UInt32 MS_RLSD_ON = 0x80;

        // comm error
        internal const UInt32 CE_RXOVER = 0x1;
        /// <summary>
        /// Bits reported through the lpErrors out parameter of ClearCommError; several can be set
        /// at once and are tested with AND.
        /// </summary>
        internal const UInt32 CE_OVERRUN = 0x2;
        internal const UInt32 CE_RXPARITY = 0x4;
        internal const UInt32 CE_FRAME = 0x8;
        internal const UInt32 CE_BREAK = 0x10;
        internal const UInt32 CE_TXFULL = 0x100;
        internal const UInt32 CE_PTO = 0x200;
        internal const UInt32 CE_IOE = 0x400;
        internal const UInt32 CE_DNS = 0x800;
        internal const UInt32 CE_OOP = 0x1000;
        internal const UInt32 CE_MODE = 0x8000;

        // flags
        internal const byte ONESTOPBIT = 0;
        /// <summary>
        /// Values for DCB.StopBits; 1 means one and a half stop bits, not one.
        /// </summary>
        internal const byte ONE5STOPBITS = 1;
        internal const byte TWOSTOPBITS = 2;

        /// <summary>
        /// Values for DCB.Parity; parity checking itself is switched on separately through the
        /// parity argument of DCB.init.
        /// </summary>
        internal const byte NOPARITY = 0;
        internal const byte ODDPARITY = 1;
        internal const byte EVENPARITY = 2;
        internal const byte MARKPARITY = 3;
        internal const byte SPACEPARITY = 4;

        // struct of DCB
        internal struct DCB
        {
            /// <summary>
            /// Must hold the structure's own size; init sets 28, which is 3 ints (12) plus 3 shorts
            /// (6) plus 8 bytes plus a final short (2).
            /// </summary>
            internal int DCBlength;
            internal int BaudRate;
            /// <summary>
            /// Stands in for the native bit fields of the device control block; init writes the
            /// flow-control bits here, and bits 10 and 11 are never set by init.
            /// </summary>
            internal int PackedValues;
            internal short wReserved;
            internal short XonLim;
            internal short XoffLim;
            /// <summary>
            /// Number of data bits per character, set by the caller; init leaves this and BaudRate,
            /// Parity and StopBits untouched.
            /// </summary>
            internal byte ByteSize;
            internal byte Parity;
            internal byte StopBits;
            internal byte XonChar;
            internal byte XoffChar;
            internal byte ErrorChar;
            internal byte EofChar;
            internal byte EvtChar;
            internal short wReserved1;

            /// <summary>
            /// Assigns PackedValues rather than ORing into it, so any flags read earlier with
            /// GetCommState are discarded; for example parity false, outCTS true, dtr
            /// DTR_CONTROL_ENABLE, rts RTS_CONTROL_HANDSHAKE and all else false gives 1 + 0x4000 +
            /// 0x4 + 0x10 + 0x2000 = 0x6015.
            /// </summary>
            internal void init(
                bool parity,
                bool outCTS,
                bool outDSR,
                byte dtr,
                bool inDSR,
                bool txc,
                bool xOut,
                bool xIn,
                byte rts)
            {
                DCBlength = 28;
                PackedValues = 1 | (1 << 14); // binary mode, abort on error
                if (parity) PackedValues |= 1 << 1; // enable parity check
                if (outCTS) PackedValues |= 1 << 2; // enable CTS flow 
                if (outDSR) PackedValues |= 1 << 3; // enable DSR flow
                // The mask keeps dtr to two bits, so a value above 3 wraps, e.g. 5 becomes 1.
                PackedValues |= (dtr & 3) << 4; // dtr = 1
                if (inDSR) PackedValues |= 1 << 6; // enable DSR sensitivity
                if (txc) PackedValues |= 1 << 7; // enable TX on CTS
                if (xOut) PackedValues |= 1 << 8; // enable xon/xoff
                if (xIn) PackedValues |= 1 << 9; // enable xon/xoff
                // Same two-bit mask at bits 12 and 13; RTS_CONTROL_TOGGLE (3) sets 0x3000.
                PackedValues |= (rts & 3) << 12; // rts = 1
            }

        }

        /// <summary>
        /// These fit the two-bit dtr field of DCB.init.
        /// </summary>
        internal const byte DTR_CONTROL_DISABLE = 0;
        internal const byte DTR_CONTROL_ENABLE = 1;
        internal const byte DTR_CONTROL_HANDSHAKE = 2;

        /// <summary>
        /// These fit the two-bit rts field of DCB.init; being constant ints in byte range they
        /// convert to init's byte parameter without a cast.
        /// </summary>
        internal const int RTS_CONTROL_DISABLE = 0;
        internal const int RTS_CONTROL_ENABLE = 1;
        internal const int RTS_CONTROL_HANDSHAKE = 2;
        internal const int RTS_CONTROL_TOGGLE = 3;

        // struct of COMMPROP
        internal struct COMMPROP
        {
            /// <summary>
            /// Filled by GetCommProperties; the dwMax and dwSettable fields report what the port
            /// supports and are read-only to the caller.
            /// </summary>
            internal UInt16 wPacketLength;
            internal UInt16 wPacketVersion;
            internal UInt32 dwServiceMask;
            internal UInt32 dwReserved1;
            internal UInt32 dwMaxTxQueue;
            internal UInt32 dwMaxRxQueue;
            internal UInt32 dwMaxBaud;
            internal UInt32 dwProvSubType;
            internal UInt32 dwProvCapabilities;
            internal UInt32 dwSettableParams;
            internal UInt32 dwSettableBaud;
            internal UInt16 wSettableData;
            internal UInt16 wSettableStopParity;
            internal UInt32 dwCurrentTxQueue;
            internal UInt32 dwCurrentRxQueue;
            internal UInt32 dwProvSpec1;
            internal UInt32 dwProvSpec2;
            internal byte wcProvChar;
        }

        // struct of COMMTIMEOUTS
        internal struct COMMTIMEOUTS
        {
            /// <summary>
            /// Read timeouts in milliseconds: a total read limit is multiplier times bytes
            /// requested plus the constant, e.g. 10 and 100 for 50 bytes allow 600 ms;
            /// ReadIntervalTimeout of MAXDWORD with both read totals zero makes ReadFile return at
            /// once with whatever is buffered.
            /// </summary>
            internal UInt32 ReadIntervalTimeout;
            internal UInt32 ReadTotalTimeoutMultiplier;
            internal UInt32 ReadTotalTimeoutConstant;
            internal UInt32 WriteTotalTimeoutMultiplier;
            internal UInt32 WriteTotalTimeoutConstant;
        }

        // struct of COMSTAT
        internal struct COMSTAT
        {
            /// <summary>
            /// Masks for the Flags field, which packs the native hold and status bits into one
            /// word; test them with AND.
            /// </summary>
            internal const UInt32 fCtsHold = 0x1;
            internal const UInt32 fDsrHold = 0x2;
            internal const UInt32 fRlsdHold = 0x4;
            internal const UInt32 fXoffHold = 0x8;
            internal const UInt32 fXoffSent = 0x10;
            internal const UInt32 fEof = 0x20;
            internal const UInt32 fTxim = 0x40;
            internal UInt32 Flags;
            /// <summary>
            /// cbInQue is the count of received bytes not yet read, and cbOutQue the count still
            /// waiting to be sent, both as of the ClearCommError call.
            /// </summary>
            internal UInt32 cbInQue;
            internal UInt32 cbOutQue;
        }

        // purge comm port
        internal const UInt32 PURGE_TXABORT = 0x01;
        /// <summary>
        /// PurgeComm flags that combine with OR, e.g. PURGE_TXCLEAR | PURGE_RXCLEAR gives 0x0C to
        /// empty both buffers.
        /// </summary>
        internal const UInt32 PURGE_RXABORT = 0x02;
        internal const UInt32 PURGE_TXCLEAR = 0x04;
        internal const UInt32 PURGE_RXCLEAR = 0x08;

        // Global constants for Win32 SDK functions
        internal const UInt32 GENERIC_READ = 0x80000000;
        /// <summary>
        /// Access bits for CreateFile; read and write together give 0xC0000000.
        /// </summary>
        internal const UInt32 GENERIC_WRITE = 0x40000000;
        internal const UInt32 FILE_SHARE_WRITE = 0x00000002;
        internal const UInt32 FILE_SHARE_READ = 0x00000001;
        /// <summary>
        /// Passed in CreateFile's attribute argument to open the handle for asynchronous I/O, after
        /// which reads and writes need an OVERLAPPED pointer.
        /// </summary>
        internal const UInt32 FILE_FLAG_OVERLAPPED = 0x40000000;
        internal const UInt32 OPEN_EXISTING = 0x00000003;
        internal const UInt32 OPEN_ALWAYS = 0x00000004;

        // Error codes
        internal const UInt32 ERROR_FILE_NOT_FOUND = 0x00000002;
        /// <summary>
        /// Codes that Marshal.GetLastWin32Error can return after CreateFile fails.
        /// </summary>
        internal const UInt32 ERROR_INVALID_NAME = 0x0000007B;
        internal const UInt32 ERROR_ACCESS_DENIED = 0x00000005;

        //  Overlapped I/O
        internal const UInt32 ERROR_IO_PENDING = 997;
        /// <summary>
        /// An overlapped ReadFile, WriteFile or WaitCommEvent that returns false with 997 has
        /// started rather than failed; its result is then collected with GetOverlappedResult, which
        /// reports 996 while the operation is still running if told not to wait.
        /// </summary>
        internal const UInt32 ERROR_IO_INCOMPLETE = 996;

        internal const UInt32 DIGCF_DEFAULT = 0x00000001;
        /// <summary>
        /// Flags for SetupDiGetClassDevs; DIGCF_PRESENT | DIGCF_DEVICEINTERFACE (0x12) lists only
        /// attached devices that expose the given interface class.
        /// </summary>
        internal const UInt32 DIGCF_PRESENT = 0x00000002;
        internal const UInt32 DIGCF_ALLCLASSES = 0x00000004;
        internal const UInt32 DIGCF_PROFILE = 0x00000008;
        internal const UInt32 DIGCF_DEVICEINTERFACE = 0x00000010;
        // INVALID_HANDLE_VALUE = ((HANDLE) -1)
        internal const Int32 INVALID_HANDLE_VALUE = -1;
        /// <summary>
        /// Timeout meaning wait without limit; it has the same bit pattern as MAXDWORD.
        /// </summary>
        internal const UInt32 INFINITE = 0xFFFFFFFF;


        /// <summary>
        /// Offset and OffsetHigh form a 64-bit position as OffsetHigh shifted left 32 OR Offset,
        /// and hEvent is the event signaled when the operation completes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal struct OVERLAPPED
        {
            internal UIntPtr Internal;
            internal UIntPtr InternalHigh;
            internal UInt32 Offset; //These two replace IntPtr Pointer;
            internal UInt32 OffsetHigh;
            internal IntPtr hEvent;

        }

        /// <summary>
        /// Same field order as OVERLAPPED but with Internal and InternalHigh as 32-bit uint, so the
        /// two layouts match only where pointers are four bytes.
        /// </summary>
        internal struct Overlapped	// Declare the OVERLAPPED type structure.
        {
            public uint Internal, InternalHigh, Offset, OffsetHigh;
            public IntPtr Event;
        }; // END OVERLAPPED


        /// <summary>
        /// Link to Win32 CreateFile
        /// </summary>
        [DllImport("Coredll.dll", SetLastError = true)]
        internal static extern IntPtr CreateFile(
            string strName,         // pointer to name of file to open
            UInt32 nAccess,         // access mode
            UInt32 nShareMode,      // share mode
            IntPtr lpSecurity,     // pointer to security descriptor
            UInt32 nCreationFlags,  // how to create
            UInt32 nAttributes,     // file attributes
            IntPtr lpTemplate       // handle to file with extended attributes to copy
        );

        /// <summary>
        /// Link to Win32 CloseHandle
        /// </summary>
        [DllImport("Coredll", SetLastError = true)]
        internal static extern bool CloseHandle(
              IntPtr hFile             // Device handle
        );

        /// <summary>
        /// Win32 DeviceIoControl
        /// </summary>
        [DllImport("Coredll", SetLastError = true)]
        unsafe internal static extern int DeviceIoControl(
                IntPtr hDevice,
                UInt32 dwIoControlCode,
                byte[] lpInBuffer,
                UInt32 nInBufferSize,
                [Out] byte[] lpOutBuffer,
                UInt32 nOutBufferSize,
                out UInt32 lpBytesReturned,
                IntPtr lpOverlapped
        );

        /// <summary>
        /// Win32 WriteFile
        /// </summary>
        [DllImport("Coredll", SetLastError = true)]
        internal static extern bool WriteFile(
              IntPtr fFile,
              byte[] lpBuffer,
              UInt32 nNumberOfBytesToWrite,
              out UInt32 lpNumberOfBytesWritten,
              IntPtr lpOverlapped
        );

        /// <summary>
        // Win32 FlushFileBuffers
        /// </summary>
        [DllImport("Coredll", SetLastError = true)]
        internal static extern bool FlushFileBuffers(
                IntPtr hObject
            );

        /// <summary>
        // Win32 PurgeComm
        /// </summary>
        [DllImport("Coredll", SetLastError = true)]
        internal static extern bool PurgeComm(
                IntPtr hObject,
                UInt32 dwFlags
            );

        /// <summary>
        // Win32 GetCommState
        /// </summary>
        [DllImport("Coredll", SetLastError = true)]
        internal static extern unsafe bool GetCommState(
                IntPtr hFile,
                ref DCB lpDCB
            );

        /// <summary>
        // Win32 GetCommTimeouts
        /// </summary>
        [DllImport("Coredll", SetLastError = true)]
        internal static extern bool GetCommTimeouts(
                IntPtr hFile,
                out COMMTIMEOUTS lpCommTimeouts
            );

        /// <summary>
        // Win32 BuildCommDCBAndTimeouts
        /// </summary>
        [DllImport("Coredll", SetLastError = true)]
        internal static extern unsafe bool BuildCommDCBAndTimeouts(
                string lpDef,
                ref DCB lpDCB,
                ref COMMTIMEOUTS lpCommTimeouts
            );

        /// <summary>
        // Win32 SetCommState
        /// </summary>
        [DllImport("Coredll", SetLastError = true)]
        internal static extern unsafe bool SetCommState(
                IntPtr hFile,
                [In] ref DCB lpDCB
            );

        /// <summary>
        // Win32 SetCommTimeouts
        /// </summary>
        [DllImport("Coredll", SetLastError = true)]
        internal static extern unsafe bool SetCommTimeouts(
                IntPtr hFile,
                [In] ref COMMTIMEOUTS lpCommTimeouts
            );

        /// <summary>
        // Win32 SetupComm
        /// </summary>
        [DllImport("Coredll", SetLastError = true)]
        internal static extern bool SetupComm(
                IntPtr hFile,
                UInt32 dwInQueue,
                UInt32 dwOutQueue
            );

        /// <summary>
        // Win32 SetCommMask
        /// </summary>
        [DllImport("Coredll", SetLastError = true)]
        internal static extern bool SetCommMask(
                IntPtr hFile,
                UInt32 dwEvtMask
            );

        /// <summary>
        // Win32 WaitCommEvent
        /// </summary>
        [DllImport("Coredll", SetLastError = true)]
        unsafe internal static extern bool WaitCommEvent(
                IntPtr hFile,
                IntPtr lpEvtMask,
                IntPtr lpOverlapped
            );

        /// <summary>
        // Win32 CancelIo
        /// </summary>
        [DllImport("Coredll", SetLastError = true)]
        internal static extern bool CancelIo(
                IntPtr hFile
            );

        /// <summary>
        // Win32 ReadFile
        /// </summary>
        [DllImport("Coredll", SetLastError = true)]
        internal static extern unsafe bool ReadFile(
                IntPtr hFile,
                [Out] byte[] lpBuffer,
                UInt32 nNumberOfBytesToRead,
                out UInt32 nNumberOfBytesRead,
                IntPtr lpOverlapped
            );

        /// <summary>
        // Win32 TransmitCommChar
        /// </summary>
        [DllImport("Coredll", SetLastError = true)]
        internal static extern bool TransmitCommChar(
                IntPtr hFile,
                byte cChar
            );

        /// <summary> 
        /// This is needed to enable/disable DTR 
        /// </summary> 
        [DllImport("Coredll", SetLastError = true)]
        internal static extern bool EscapeCommFunction(
              IntPtr hFile,
              UInt32 dwFunc
            );

        /// <summary> 
        // Win32 GetCommModemStatus
        /// </summary> 
        [DllImport("Coredll", SetLastError = true)]
        internal static extern bool GetCommModemStatus(
                IntPtr hFile,
                out UInt32 lpModemStat
            );

        /// <summary>
        /// Win32 GetOverlappedResult
        /// </summary>
        [DllImport("Coredll", SetLastError = true)]
        internal static extern unsafe bool GetOverlappedResult(
                    IntPtr hFile,
                    IntPtr lpOverlapped,
                    out UInt32 nNumberOfBytesTransferred,
                    bool bWait
            );

        /// <summary>
        // Win32 ClearCommError
        /// </summary>
        [DllImport("Coredll", SetLastError = true)]
        internal static extern unsafe bool ClearCommError(
                IntPtr hFile,
                out UInt32 lpErrors,
                IntPtr lpStat
            );

        /// <summary>
        /// Overload that receives the status block as a COMSTAT value instead of a raw pointer, so
        /// queue counts and hold flags can be read directly.
        /// </summary>
        [DllImport("Coredll", SetLastError = true)]
        internal unsafe static extern bool ClearCommError(
                IntPtr hFile,
                out UInt32 lpErrors,
                out COMSTAT cs
        );

        /// <summary>
        /// Win32 GetCommProperties
        /// </summary>
        [DllImport("Coredll", SetLastError = true)]
        unsafe internal static extern bool GetCommProperties(
                IntPtr hFile,
                out COMMPROP cp
            );

        // HID USB device specific 
        [DllImport("hid.dll", SetLastError = true)]
        internal static extern void HidD_GetHidGuid(
            out Guid gHid
            );

        // SetupDi functions

        [DllImport("setupapi.dll", SetLastError = true)]
        internal static extern IntPtr SetupDiGetClassDevs(
                    ref Guid gClass,
                    [MarshalAs(UnmanagedType.LPStr)] String strEnumerator,
                    IntPtr hParent,
                    UInt32 nFlags
            );

        /// <summary>
        /// Releases the device information set returned by SetupDiGetClassDevs; call it once
        /// enumeration and detail lookups are finished.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true)]
        internal static extern int SetupDiDestroyDeviceInfoList(
               IntPtr lpInfoSet
            );

        /// <summary>
        /// Called with nIndex starting at 0 and increasing until it returns false, which marks the
        /// end of the list; passing 0 for nDeviceInfoData means no device filter, and
        /// oInterfaceData.Size must be set first.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true)]
        internal static extern bool SetupDiEnumDeviceInterfaces(
                IntPtr lpDeviceInfoSet,
                UInt32 nDeviceInfoData,
                ref Guid gClass,
                UInt32 nIndex,
                ref DeviceInterfaceData oInterfaceData
            );

        /// <summary>
        /// First-pass overload: pass IntPtr.Zero and a size of 0 so the call fails but fills
        /// nRequiredSize with the buffer length the path needs.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true)]
        internal static extern bool SetupDiGetDeviceInterfaceDetail(
                IntPtr lpDeviceInfoSet,
                ref DeviceInterfaceData oInterfaceData,
                IntPtr lpDeviceInterfaceDetailData,
                UInt32 nDeviceInterfaceDetailDataSize,
                ref UInt32 nRequiredSize,
                IntPtr lpDeviceInfoData
            );

        /// <summary>
        /// Second-pass overload that fills a DeviceInterfaceDetailData whose Size field the caller
        /// sets beforehand; DevicePath receives the device path usable with CreateFile.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true)]
        internal unsafe static extern bool SetupDiGetDeviceInterfaceDetail(
                IntPtr lpDeviceInfoSet,
                ref DeviceInterfaceData oInterfaceData,
                ref DeviceInterfaceDetailData oDetailData,
                UInt32 nDeviceInterfaceDetailDataSize,
                ref UInt32 nRequiredSize,
                IntPtr lpDeviceInfoData
            );

        //a device change notification routine
        public const int WM_DEVICECHANGE = 0x0219;            // system detected a new device
        /// <summary>
        /// DEVICE_ARRIVAL and DEVICE_REMOVECOMPLETE arrive as the wParam of a WM_DEVICECHANGE
        /// message sent to the registered window.
        /// </summary>
        public const int DEVICE_ARRIVAL = 0x8000;            // device is here, but not ready
        public const int DEVICE_REMOVECOMPLETE = 0x8004;
        /// <summary>
        /// Tells the notification system that the filter is a device-interface filter matched by
        /// ClassGuid.
        /// </summary>
        internal const int DEVTYP_DEVICEINTERFACE = 0x00000005;//  device interface class
        internal const int DEVICE_NOTIFY_WINDOW_HANDLE = 0x00000000;

        /// <summary>
        /// Returns a notification handle, or IntPtr.Zero on failure; the handle stays valid until
        /// passed to UnregisterDeviceNotification.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        internal static extern IntPtr RegisterDeviceNotification(IntPtr hwnd,
                                                                 DeviceBroadcastInterface oInterface,
                                                                 UInt32 nFlags);

        /// <summary>
        /// Register this device for usb events
        /// </summary>
        /// <param name="hWnd"></param>
        /// <param name="gClass"></param>
        /// <returns></returns>
        public static IntPtr RegisterForUsbEvents(IntPtr hWnd, Guid gClass)
        {
            // Builds the filter, then registers hWnd to receive WM_DEVICECHANGE for interfaces of
            // class gClass; Name is left empty because only the class is matched.
            DeviceBroadcastInterface oDBInterface = new DeviceBroadcastInterface();

            // Size comes from the marshaled layout: 4 + 4 + 4 + 16 + 512 = 540 bytes.
            oDBInterface.Size = Marshal.SizeOf(oDBInterface);
            oDBInterface.ClassGuid = gClass;
            oDBInterface.DeviceType = Win32SDK.DEVTYP_DEVICEINTERFACE;
            oDBInterface.Reserved = 0;
            // The returned handle should be kept and later passed to UnregisterForUsbEvents;
            // IntPtr.Zero means registration failed and the window gets no device events.
            return RegisterDeviceNotification(hWnd, oDBInterface,
            DEVICE_NOTIFY_WINDOW_HANDLE);
        }

        /// <summary>
        /// Takes the handle produced by RegisterDeviceNotification, not a window handle.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        internal static extern bool UnregisterDeviceNotification(
                IntPtr hHandle);

        /// <summary>
        /// Unregister this device for usb events
        /// </summary>
        /// <param name="hHandle"></param>
        /// <returns></returns>
        public static bool UnregisterForUsbEvents(IntPtr hHandle)
        {
            // Returns false if the handle was already unregistered or never valid, with the reason
            // available from GetLastWin32Error.
            return UnregisterDeviceNotification(hHandle);
        }


        /// <summary>
        /// Set Size to Marshal.SizeOf of this struct, 28 bytes (4 + 16 + 4 + 4) in a 32-bit process
        /// and 32 in a 64-bit one, before SetupDiEnumDeviceInterfaces.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal struct DeviceInterfaceData
        {
            /// <summary>
            /// Must be set before the enumeration call, or the call fails.
            /// </summary>
            public int Size;
            public Guid InterfaceClassGuid;
            public int Flags;
            public IntPtr Reserved;
        }

        // Call SetupDiGetDeviceInterfaceDetail twice. First, to get the 
        // required buffer size (which is returned in the Size field).
        // Second, to get the path name (pointed at by DevicePath).
        public struct DeviceInterfaceDetailData
        {
            /// <summary>
            /// DevicePath holds at most 256 characters inline; the nRequiredSize from the first
            /// detail call shows whether a path fits.
            /// </summary>
            public int Size;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string DevicePath;
        }

        // Structure with a pointer to the DevicePath string.
        public struct DeviceInterfaceDetailData_1
        {
            /// <summary>
            /// Variant where DevicePath is marshaled as a pointer to a separate string instead of
            /// an inline buffer.
            /// </summary>
            public int Size;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string DevicePath;
        }

        // HID Class specific interface
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal struct HidCaps
        {
            /// <summary>
            /// Filled by HidP_GetCaps; 5 shorts, the 17-short Reserved block and 10 more shorts
            /// give 64 bytes.
            /// </summary>
            public Int16 Usage;
            public Int16 UsagePage;
            /// <summary>
            /// Report lengths include the leading report-ID byte and size the buffers passed to
            /// ReadFile, WriteFile, HidD_SetFeature and HidD_GetFeature.
            /// </summary>
            public Int16 InputReportByteLength;
            public Int16 OutputReportByteLength;
            public Int16 FeatureReportByteLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
            public Int16[] Reserved;
            public Int16 NumberLinkCollectionNodes;
            public Int16 NumberInputButtonCaps;
            public Int16 NumberInputValueCaps;
            public Int16 NumberInputDataIndices;
            public Int16 NumberOutputButtonCaps;
            public Int16 NumberOutputValueCaps;
            public Int16 NumberOutputDataIndices;
            public Int16 NumberFeatureButtonCaps;
            public Int16 NumberFeatureValueCaps;
            public Int16 NumberFeatureDataIndices;

        }

        /// <summary>
        /// The returned pointer is owned by the HID library and must be released with
        /// HidD_FreePreparsedData once HidP_GetCaps has read it.
        /// </summary>
        [DllImport("hid.dll", SetLastError = true)]
        internal static extern bool HidD_GetPreparsedData(
                IntPtr hFile,
                out IntPtr lpData
            );

        [DllImport("hid.dll", SetLastError = true)]
        internal static extern bool HidD_FreePreparsedData(
                IntPtr pData
            );

        /// <summary>
        /// Returns a status code rather than a bool, so success is checked against that code, not
        /// against nonzero.
        /// </summary>
        [DllImport("hid.dll", SetLastError = true)]
        unsafe internal static extern int HidP_GetCaps(
                IntPtr lpData,
                out HidCaps oCaps
            );

        [DllImport("HID.dll", SetLastError = true)]
        unsafe internal static extern bool HidD_FlushQueue(
                IntPtr pPreparsedData
            );

        /// <summary>
        /// The buffer's first byte is the report ID, and its length normally equals
        /// FeatureReportByteLength.
        /// </summary>
        [DllImport("HID.dll", SetLastError = true)]
        unsafe internal static extern bool HidD_SetFeature(
                IntPtr hFile,
                byte[] ReportBuffer,
                UInt32 ReportBufferLength
            );

        /// <summary>
        /// Marshaled in and out, so the report ID placed in byte 0 reaches the device and the
        /// feature data comes back in the same array.
        /// </summary>
        [DllImport("HID.dll", SetLastError = true)]
        unsafe internal static extern bool HidD_GetFeature(
                IntPtr hFile,
                [In, Out]  byte[] ReportBuffer,
                UInt32 ReportBufferLength
            );

        /// <summary>
        /// The caller sets oAttributes.Size before the call; on success VendorID, ProductID and
        /// VersionNumber identify the device.
        /// </summary>
        [DllImport("HID.dll", SetLastError = true)]
        unsafe internal static extern bool HidD_GetAttributes(
                IntPtr hFile,
                ref HIDD_ATTRIBUTES oAttributes
            );


        [StructLayout(LayoutKind.Sequential)]
        internal struct HIDD_ATTRIBUTES
        {
            /// <summary>
            /// Size takes Marshal.SizeOf of this struct, 12 bytes: 4 + 3 × 2, padded to a multiple
            /// of 4.
            /// </summary>
            internal UInt32 Size;
            internal UInt16 VendorID;
            internal UInt16 ProductID;
            internal UInt16 VersionNumber;
        }

        /// <summary>
        /// Packs an I/O control code; for example DeviceType 0x22, Function 0x800, METHOD_BUFFERED
        /// and Access 0 give 0x220000 | 0x2000 = 0x222000, and fields wider than their slots
        /// overlap neighboring bits.
        /// </summary>
        public static uint CTL_CODE(uint DeviceType, uint Function, uint Method, uint Access)
        {
            return ((DeviceType << 16) | (Access << 14) | (Function << 2) | Method);
        }
    }
}
