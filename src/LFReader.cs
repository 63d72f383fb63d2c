/*
 * Sends low-frequency commands, class 0x11, to a reader, building on the common device operations.
 * Each slot-less method forwards to its Ex variant with slot 0. A nonzero response status is
 * raised as a DeviceException, as in Device.
 */
using System;

namespace DeviceSDK
{
    /// <summary>
    /// 低频读卡器操作基类，这部分设备操作接口直接操作读卡器，
    /// 可以控制读卡器的相应动作，也可以管理读卡器的相关信息。
    /// 它也是针对低频设备接口的抽象基类，为单槽低频设备应用程序提供操作接口。
    /// </summary>
    public class LFReader : Device
    {
        internal const byte CLA_LF = 0x11;

        // config LF
        internal const byte INS_LF_CONFIG = 0x00;
        //params - [0]:nSlot, [1]:Card Type, [2]:RFU, [3]:Gain

        // reset LF
        internal const byte INS_LF_RESET = 0x01;
        // params - [0]:nSlot, [1]:reserved
        // params - [2]:On_Time, [3]:On_time(H)

        // get attribute
        internal const byte INS_LF_GETATTR = 0x02;

        // set attribute
        internal const byte INS_LF_SETATTR = 0x03;

        // read card
        internal const byte INS_LF_CARD = 0x04;

        public LFReader()
            : base()
        {
        }

        public LFReader(IPacketPort oPort)
            : base(oPort)
        {
        }

        public LFReader(string strPortName, string strParams)
            : base(strPortName, strParams)
        {
        }

        public void LFConfig(byte nGain)
        {
            // Forwards with slot 0 and card type 0, so only the gain is chosen by the caller.
            LFConfigEx(0, 0, nGain);
        }

        public void LFConfigEx(byte nSlot, byte nCardType, byte nGain)
        {
            // Four parameter bytes: slot, card type, a reserved zero, then the gain.
            Command cmd = new Command(CLA_LF, INS_LF_CONFIG, 4);

            //protocol param
            cmd.Params[0] = nSlot;
            cmd.Params[1] = nCardType;
            cmd.Params[2] = 0;  // RFU
            cmd.Params[3] = nGain;

            Response rsp = ExecuteCmd(cmd);

            if (rsp.ErrorCode != 0)
                throw new DeviceException(rsp.ErrorCode);
        }

        public void LFReset(Int16 _ms)
        {
            LFResetEx(0, _ms);
        }

        public void LFResetEx(byte nSlot, short _ms)
        {
            Command cmd = new Command(CLA_LF, INS_LF_RESET, 4);

            cmd.Params[0] = nSlot;
            cmd.Params[1] = 0; // Reserved

            // The 16-bit value is sent low byte first; for example, 300 is 0x012C and goes out as
            // 0x2C, 0x01.
            cmd.Params[2] = (byte)_ms;
            cmd.Params[3] = (byte)(_ms >> 8);

            Response rsp = ExecuteCmd(cmd);
            if (rsp.ErrorCode != 0)
                throw new DeviceException(rsp.ErrorCode);
        }
  }
}
