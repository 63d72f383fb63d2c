/*
 * Turns reader-level operations into commands of the common class. Each method fills a Command's
 * parameter bytes and sends it through the inherited ExecuteCmd. Any nonzero response status
 * becomes a DeviceException carrying the device's code, and the response length is checked before
 * it is decoded. Multi-byte numbers go out and come back least-significant byte first. All
 * attribute queries share one instruction and differ only by the selector in the first parameter
 * byte. The buffer-returning and zero-offset overloads of ReadData and WriteData delegate to the
 * offset variants.
 */
using System;
using DeviceSDK.Miscellaneous;
using System.IO.Ports;

namespace DeviceSDK
{
    /**
    * 读卡器最为基础的操作接口类。
    * 功能：所有操作类是相对于读卡器而进行的，比如设置读卡器的BEEP，读取读卡器的IO。
  */

    public class Device : DeviceBase
    {
        // common cla
        protected const byte CLA_COMMON = 0x00;

        // get attribute
        protected const byte INS_GETATTR = 0x00;
        // return a/ one byte and return state (4 bytes)

        // set attribute
        protected const byte INS_SETATTR = 0x01;

        // support attribute
        protected const byte ATTR_STATE = 0x00;

        /// <summary>
        /// Attribute selectors sent as the single parameter byte of an INS_GETATTR command.
        /// </summary>
        protected const byte ATTR_DEVICENO = 0x01;
        protected const byte ATTR_DEVICEADDR = 0x02;
        protected const byte ATTR_DEVICEVER = 0x03;
        protected const byte ATTR_DEVICETYPE = 0x04;

        protected const byte ATTR_DEBUGMEMORY = 0x11; // 设置调试存储，目前为1:串口

        // reset device
        protected const byte INS_DEVICERESET = 0x02;

        // beep device
        protected const byte INS_BEEP = 0x03;
        // return none
        // params - [0]: Reserved, [1]: Reserved, [2]: Freq, [3]: Freq(H), [4]: Count, [5]: Count(H),
        //          [6]: On, [7]: On(H), [8]: Off, [9]: Off(H)

        // device read/write
        protected const byte INS_DEVICEREAD = 0x04;
        // params - [0]: Start (4 bytes), [4]: Size (4 bytes)
        // return - [0]: Data

        protected const byte INS_DEVICEWRITE = 0x05;
        // params - [0]: Start (4 bytes), [4]: Size (4 bytes), [8]: Data
        // return - none

        // io read/write
        protected const byte INS_IOREAD = 0x06;
        // params - [0]: IO No[0], [1]: IO No[1], [2]: IO No[2], [3]: IO No[3]
        // return - [0]: IO Value[0], [1]: IO Value[1], [2]: IO Value[2], [3]: IO Value[3]

        protected const byte INS_IOWRITE = 0x07;
        // params - [0]: IO No[0], [1]: IO No[1], [2]: IO No[2], [3]: IO No[3], [4]: IO Value[0], [5]: IO Value[1], [6]: IO Value[2], [7]: IO Value[3]
        // return - none

        protected const byte INS_GETTIME = 0x08;
        // return - [0]: Year, [1]: Month, [2]: Day, [3]: Hour, [4]: Minute, [5]: Second, [6]: Millisecond Low, [7]: Millisecond Heigh

        protected const byte INS_SETTIME = 0x09;
        // params - [0]: Year, [1]: Month, [2]: Day, [3]: Hour, [4]: Minute, [5]: Second, [6]: Millisecond Low, [7]: Millisecond Heigh
        // return - none

        public Device()
            : base()
        {
        }

        public Device(IPacketPort oPort)
            : base(oPort)
        {
        }

        public Device(string strPortName, string strParams)
            : base(strPortName, strParams)
        {
        }

        public virtual string GetDeviceAddr()
        {
            // One parameter byte holds the attribute selector; every getter in this class uses
            // this same request shape.
            Command cmd = new Command(CLA_COMMON, INS_GETATTR, 1);
            cmd.Params[0] = ATTR_DEVICEADDR;
            Response rsp = ExecuteCmd(cmd);

            if (rsp.ErrorCode != 0)
                throw new DeviceException(rsp.ErrorCode);

            // The address takes four bytes, so a shorter reply is a protocol error rather than a
            // value.
            if (rsp.ParamsLen < 4)
                throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_PACKET);

            // The four bytes are passed in received order to Assistant.ToHexString, unlike
            // GetDeviceNo, which reverses them.
            return Miscellaneous.Assistant.ToHexString(rsp.Params, 0, 4);
        }

        public virtual string GetDeviceNo()
        {
            Command cmd = new Command(CLA_COMMON, INS_GETATTR, 1);
            cmd.Params[0] = ATTR_DEVICENO;
            Response rsp = ExecuteCmd(cmd);

            if (rsp.ErrorCode != 0)
                throw new DeviceException(rsp.ErrorCode);

            if (rsp.ParamsLen < 4)
                throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_PACKET);

            // Bytes are printed from last to first, so a reply of 0x78, 0x56, 0x34, 0x12 yields
            // "12345678".
            return string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", rsp.Params[3], rsp.Params[2],
                                                                    rsp.Params[1], rsp.Params[0]);
        }

        /**
       * 获取设备当前状态字
       * @return
       *   int - 设备状态字
       */
        public virtual int GetDeviceState()
        {
            Command cmd = new Command(CLA_COMMON, INS_GETATTR, 1);
            cmd.Params[0] = ATTR_STATE;
            Response rsp = ExecuteCmd(cmd);

            if (rsp.ErrorCode != 0)
                throw new DeviceException(rsp.ErrorCode);

            if (rsp.ParamsLen < 4)
                throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_PACKET);

            // The four-byte status word is decoded by Assistant.ToInt32 starting at offset 0.
            return Miscellaneous.Assistant.ToInt32(rsp.Params, 0, true);
        }

        /**
       * 获取读卡器设备类型。
       * @return 字符串。以十六进制表示的设备类型。
       */
        public virtual string GetDeviceType()
        {
            Command cmd = new Command(CLA_COMMON, INS_GETATTR, 1);
            cmd.Params[0] = ATTR_DEVICETYPE;
            Response rsp = ExecuteCmd(cmd);

            if (rsp.ErrorCode != 0)
                throw new DeviceException(rsp.ErrorCode);

            // Only two bytes are required here, so a reply of two or three bytes is accepted.
            if (rsp.ParamsLen < 2)
                throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_PACKET);

            return Miscellaneous.Assistant.ToHexString(rsp.Params, 0, 2);
        }

        /**
       * 获取读卡器版本，格式为'01.02'。
       * @return 字符串。显示形式为：第一个字节代表主版本，后一个字节代表次版本。
       */
        public virtual string GetDeviceVersion()
        {
            Command cmd = new Command(CLA_COMMON, INS_GETATTR, 1);
            cmd.Params[0] = ATTR_DEVICEVER;
            Response rsp = ExecuteCmd(cmd);

            if (rsp.ErrorCode != 0)
                throw new DeviceException(rsp.ErrorCode);

            if (rsp.ParamsLen < 2)
                throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_PACKET);

            // Each byte is printed as two hex digits, so 0x01 and 0x0A give "01.0A", not "01.10".
            return String.Format("{0:X2}.{1:X2}", rsp.Params[0], rsp.Params[1]);
        }

        /**
       * 控制读卡器是否发出BEEP提示音。
       * @param Freq 意义为发声基频，单位：Hz。
       * @param iCount 发声次数。
       * @param iOn 发声时间，单位：10ms。
       * @param iOff 静音时间，单位：10ms。
       * @return 无返回值。
       */
        public virtual void DoBeep(short Freq, short iCount, short iOn, short iOff)
        {
            // Ten parameter bytes: two reserved zeros, then four 16-bit values, each low byte
            // first.
            Command cmd = new Command(CLA_COMMON, INS_BEEP, 10);

            cmd.Params[0] = 0;
            cmd.Params[1] = 0;
            // Low byte then high byte; for example, 2000 Hz is 0x07D0 and becomes 0xD0, 0x07.
            cmd.Params[2] = (byte)Freq;
            cmd.Params[3] = (byte)(Freq >> 8);
            cmd.Params[4] = (byte)(iCount);
            cmd.Params[5] = (byte)(iCount >> 8);
            cmd.Params[6] = (byte)(iOn);
            cmd.Params[7] = (byte)(iOn >> 8);
            cmd.Params[8] = (byte)(iOff);
            cmd.Params[9] = (byte)(iOff >> 8);

            Response rsp = ExecuteCmd(cmd);

            if (rsp.ErrorCode != 0)
                throw new DeviceException(rsp.ErrorCode);
        }

        /**
       * 格式化读卡器内部存储空间。
       * @return 无返回值。
       * <br>使用此接口前必须预先同现场人员确保由此带来的各种损失将不由我公司承担。
       * 且建议调用时需慎重传送pwd参数。
       */
        public virtual void Format()
        {
            // Uses the built-in default password and eight zero bytes of info.
            this.Format("FOFIA305", new byte[8]);
        }
        /**
       * 格式化读卡器内部存储空间。
       * @param pwd 格式化读卡器内部存储空间需要的密码，目前设为字符串"FOFIA305"。
       * @param oInfo 将向读卡器内部写入8字节数据。
       * @return 无返回值。
       */
        public virtual void Format(string strPwd, byte[] oInfo)
        {
            // success - success
            // else fail and return errorcode

            // 1 - send format command
            // 2 - check response

            // 1
            Command cmd = new Command(CLA_COMMON, INS_DEVICERESET, 16);

            // The 16 parameter bytes are split into the password in bytes 0 to 7 and the info in
            // bytes 8 to 15.
            int i;
            // Only the first eight characters are used, and each char is cast to byte, keeping its
            // low 8 bits. A null password throws before anything is sent.
            for (i = 0; i < 8 && i < strPwd.Length; i++)
            {
                cmd.Params[i] = (byte)strPwd[i];
            }
            // Info beyond eight bytes is ignored, and a shorter array fills fewer bytes of the
            // second half.
            for (i = 0; i < 8 && i < oInfo.Length; i++)
            {
                cmd.Params[i + 8] = oInfo[i];
            }

            Response rsp = ExecuteCmd(cmd);
            if (rsp.ErrorCode != 0)
                throw new DeviceException(rsp.ErrorCode);
        }

        /**
       * 读取读卡器提供的IO的状态。
       * @param nPort 实际未被使用。
       * @return 四字节无符号整数，每字节的值代表对应IO接口的逻辑状态，0x00代表低电平信号，0xFF代表高电平信号。
       */
        public virtual uint ReadIO(int nPort)
        {
            // The request has no parameters, so the reply reports every IO line at once.
            Command cmd = new Command(CLA_COMMON, INS_IOREAD, 0);

            Response rsp = ExecuteCmd(cmd);
            if (rsp.ErrorCode != 0)
                throw new DeviceException(rsp.ErrorCode);

            if (rsp.ParamsLen < 4)
                throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_RSP);

            // Port 
            if (rsp.ParamsLen >= 4)
            {
                // Little-endian assembly, so IO 1 is the lowest byte; for example, 0xFF, 0x00,
                // 0x00, 0xFF gives 0xFF0000FF.
                uint uiIOState = rsp.Params[0] + 0x100 * (uint)rsp.Params[1] + 0x10000 * (uint)rsp.Params[2]
                    + 0x1000000 * (uint)rsp.Params[3];
                return uiIOState;
            }

            return 0;
        }

        /**
       * 写入读卡器提供的IO的状态。
       * @param nPort IO接口编号。
       * @param nValue IO接口的状态字，每字节的值代表对应IO接口的逻辑状态，
       * 0x00代表低电平信号，0xFF代表高电平信号，次序为1号、2号、3号、4号IO状态。
       * @return 无返回值。
       */
        public virtual void WriteIO(uint nPort, uint nValue)
        {
            Command cmd = new Command(CLA_COMMON, INS_IOWRITE, 8);

            // write address & size 
            cmd.Params[0] = (byte)nPort;
            // nPort fills bytes 0 to 3 and nValue bytes 4 to 7, each least-significant byte first.
            // An nValue of 0x000000FF therefore drives IO 1 high and the rest low.
            cmd.Params[1] = (byte)(nPort >> 8);
            cmd.Params[2] = (byte)(nPort >> 16);
            cmd.Params[3] = (byte)(nPort >> 24);
            cmd.Params[4] = (byte)(nValue);
            cmd.Params[5] = (byte)(nValue >> 8);
            cmd.Params[6] = (byte)(nValue >> 16);
            cmd.Params[7] = (byte)(nValue >> 24);

            Response rsp = ExecuteCmd(cmd);
            if (rsp.ErrorCode != 0)
                throw new DeviceException(rsp.ErrorCode);
        }

        /**
       * 设置读卡器的系统时间。
       * @param dt 要设置到读卡器上的时间。
       * @return 无返回值。
       */
        public virtual void SetTime(DateTime dt)
        {
            Command cmd = new Command(CLA_COMMON, INS_SETTIME, 8);

            // write address & size 
            cmd.Params[0] = (byte)(dt.Year % 100);
            // Only two year digits are sent because GetTime adds 2000 back; a year outside 2000 to
            // 2099 does not read back as it was written.
            cmd.Params[1] = (byte)(dt.Month);
            cmd.Params[2] = (byte)(dt.Day);
            cmd.Params[3] = (byte)(dt.Hour);
            cmd.Params[4] = (byte)(dt.Minute);
            cmd.Params[5] = (byte)(dt.Second);
            // Milliseconds 0 to 999 span two bytes; for example, 999 is 0x03E7 and goes out as
            // 0xE7, 0x03.
            cmd.Params[6] = (byte)(dt.Millisecond);
            cmd.Params[7] = (byte)(dt.Millisecond >> 8);

            Response rsp = ExecuteCmd(cmd);
            if (rsp.ErrorCode != 0)
                throw new DeviceException(rsp.ErrorCode);
        }

        /**
       * 读取读卡器的系统时间。
       * @return
       */
        public virtual DateTime GetTime()
        {
            Command cmd = new Command(CLA_COMMON, INS_GETTIME, 0);

            Response rsp = ExecuteCmd(cmd);
            if (rsp.ErrorCode != 0)
                throw new DeviceException(rsp.ErrorCode);

            // Six bytes, year through second, are the minimum a reply must carry.
            if (rsp.ParamsLen < 6)
                throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_RSP);

            // A six- or seven-byte reply carries no milliseconds, so the time is built with zero
            // milliseconds.
            if (rsp.ParamsLen < 8)
            {
                return new DateTime(2000 + rsp.Params[0], rsp.Params[1], rsp.Params[2],
                                                  rsp.Params[3], rsp.Params[4], rsp.Params[5]);
            }

            // Fields the device reports outside the DateTime ranges make the constructor throw
            // ArgumentOutOfRangeException.
            return new DateTime(2000 + rsp.Params[0], rsp.Params[1], rsp.Params[2],
                                              rsp.Params[3], rsp.Params[4], rsp.Params[5],
                                              rsp.Params[6] + rsp.Params[7] * 256);
        }

        /**
         * 读取读卡器内部存储空间的内容。
         * @param nAddr 读取数据的起始位置。
         * @param oDataBuff 指向存放数据的缓冲区。
         * @param nOffeset 数据缓冲区中的偏移。
         * @param nLen 要读取数据的长度。
         * @return 无返回值。
         */
        public virtual void ReadData(uint nAddr, byte[] oDataBuff, uint nOffeset, uint nLen)
        {
            // Eight parameter bytes: the start address, then the length, both little-endian.
            Command cmd = new Command(CLA_COMMON, INS_DEVICEREAD, 8);

            // write address & size 
            cmd.Params[0] = (byte)(nAddr);
            cmd.Params[1] = (byte)(nAddr >> 8);
            cmd.Params[2] = (byte)(nAddr >> 16);
            cmd.Params[3] = (byte)(nAddr >> 24);
            cmd.Params[4] = (byte)(nLen);
            cmd.Params[5] = (byte)(nLen >> 8);
            cmd.Params[6] = (byte)(nLen >> 16);
            cmd.Params[7] = (byte)(nLen >> 24);

            Response rsp = ExecuteCmd(cmd);
            if (rsp.ErrorCode != 0)
                throw new DeviceException(rsp.ErrorCode);

            // The reply must carry at least nLen bytes; any surplus is ignored.
            if (rsp.ParamsLen < nLen)
                throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_RSP);

            // oDataBuff must hold nOffeset + nLen bytes, or the copy throws
            // IndexOutOfRangeException after the device has already answered. An nLen of 0 copies
            // nothing.
            for (int i = 0; i < nLen; i++)
            {
                oDataBuff[nOffeset + i] = rsp.Params[i];
            }
        }

        /**
       * 读取设备内部存储的数据。
       * @param nAddr 读取数据的起始位置。
       * @param nLen 要读取数据的长度。
       * @return 返回长度为nLen的Byte数组，代表读取的数据。
       */
        public virtual byte[] ReadData(uint nAddr, uint nLen)
        {
            // Allocates exactly nLen bytes and fills them from offset 0.
            byte[] oBuff = new byte[nLen];
            ReadData(nAddr, oBuff, 0, nLen);
            return oBuff;
        }

        /**
       * 向设备内部存储空间写入数据。
       * @param nAddr 设备存储空间的起始位置。
       * @param nLen 写入的数据长度。
       * @param oDataBuff 指向要输入的数据缓冲区。
       * @param nOffeset 数据缓冲区中的偏移。
       * @return 无返回值。
       */
        public virtual void WriteData(uint nAddr, uint nLen, byte[] oDataBuff, uint nOffeset)
        {
            // Parameter count is the 8 header bytes plus the data length, cast to short.
            Command cmd = new Command(CLA_COMMON, INS_DEVICEWRITE, (short)(8 + nLen));

            // write address & size 
            cmd.Params[0] = (byte)(nAddr);
            cmd.Params[1] = (byte)(nAddr >> 8);
            cmd.Params[2] = (byte)(nAddr >> 16);
            cmd.Params[3] = (byte)(nAddr >> 24);
            cmd.Params[4] = (byte)(nLen);
            cmd.Params[5] = (byte)(nLen >> 8);
            cmd.Params[6] = (byte)(nLen >> 16);
            cmd.Params[7] = (byte)(nLen >> 24);

            // With a null buffer only the header is filled, while the declared length still says
            // nLen.
            if (oDataBuff != null)
            {
                for (int i = 0; i < nLen; i++)
                {
                    cmd.Params[8 + i] = oDataBuff[nOffeset + i];
                }
            }

            Response rsp = ExecuteCmd(cmd);
            if (rsp.ErrorCode != 0)
                throw new DeviceException(rsp.ErrorCode);
        }

        /**
       * 向设备内部存储空间写入数据。
       * @param nAddr 设备存储空间的起始位置。
       * @param nLen 写入的数据长度。
       * @param oDataBuff 用于输入的Byte数组。
       * @return 无返回值。
       */
        public virtual void WriteData(uint nAddr, uint nLen, byte[] oDataBuff)
        {
            // Reads the data from the start of oDataBuff.
            WriteData(nAddr, nLen, oDataBuff, 0);
        }
  }
}
