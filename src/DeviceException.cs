/*
 * Carries a numeric error code alongside an optional message, so that both device status codes and
 * local failures can be thrown the same way. The 0x20x constants cover communication failures,
 * 0x21x protocol failures and 0x220 bad arguments. The nested enum gives named aliases for several
 * of these codes.
 */
using System;

namespace DeviceSDK
{
    /// <summary>
    /// 读卡器操作异常，携带错误代码。
    /// </summary>
    public class DeviceException : ApplicationException
    {
        public const int S_OK = 0;

        public const int ERRCODE_LF_UNKNOWN = 0x300;

        // communication errors
        public const int ERRCODE_COMM_OPEN = 0x201;
        public const int ERRCODE_COMM_RECV = 0x202;
        public const int ERRCODE_COMM_SEND = 0x203;
        public const int ERRCODE_COMM_PACKET = 0x20A;
        public const int ERRCODE_COMM_CRC = 0x20B;
        public const int ERRCODE_COMM_THREAD = 0x20C;

        // protocol errors
        public const int ERRCODE_PROTOCOL_PACKET = 0x210;
        public const int ERRCODE_PROTOCOL_RSP = 0x211;

        // function errors
        public const int ERRCODE_FUNCTION_PARAM = 0x220;

        /// <summary>
        /// 端口与标签操作的错误代码
        /// </summary>
        public enum DeviceExceptionCode
        {
            /// <summary>
            /// Most members reuse the int constants, so an enum value and the matching constant
            /// compare equal after a cast.
            /// </summary>
            ECODE_PORTERROR = 0x200,
            ECODE_PORT_NOTOPEN = ERRCODE_COMM_OPEN,
            ECODE_PORT_READTIMEOUT = ERRCODE_COMM_RECV,
            ECODE_PORT_BUFF_FULL = ERRCODE_COMM_SEND,
            ECODE_PORT_UNKNOW = ERRCODE_COMM_PACKET,
            ECODE_UNDEFINEERROR = ERRCODE_PROTOCOL_RSP,
            ECODE_STANDARDE_CHIP_DATAERROR = 0x301
        }

        private int m_iError;

        public int ErrorCode
        {
            get
            {
                return m_iError;
            }
        }

        public DeviceException(int iErroCode)
        {
            m_iError = iErroCode;
        }

        public DeviceException(int iErroCode, string strInfo)
            : base(strInfo)
        {
            m_iError = iErroCode;
        }

        public override string ToString()
        {
            // Reports only the code as four hex digits, such as "Error Code is 0210" for a bad
            // packet, and leaves out the message.
            return "Error Code is " + m_iError.ToString("X4");
        }
    }
}
