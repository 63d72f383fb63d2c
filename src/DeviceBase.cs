/*
 * Manages the communication port behind a reader and runs the command and response exchange over
 * it. ExecuteCmd clears the port and sends the command, possibly split across several packets.
 * Unless the command's class byte has its high bit set, it then collects packets into a Response.
 * The port can come from the constructor, from Attach, or from a serial port name. Only an
 * explicit Dispose disposes and releases the port.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace DeviceSDK
{
    /**
    * 读卡器基类。
    * 功能：提供针对读卡器类的基础功能接口。它为狭义的读卡器提供通信端口管理，命令发送，响应接收等操作。
  */

    public abstract class DeviceBase : IDevice
    {
        /** 通信端口是否已打开 */
        public virtual bool IsValid
        {
            get
            {
                return m_oPort != null && m_oPort.IsOpen;
            }
        }
        /** 读卡器当前已执行命令次数 */
        protected int m_frameId = 0;
        /** 读卡器采用的通信端口 */
        protected IPacketPort m_oPort = null;
        /** 指明对象是否已经被析构 */
        protected Boolean m_bDisposed = false;

        protected DeviceBase()
        {
        }

        protected DeviceBase(IPacketPort oPort)
        {
            m_oPort = oPort;
        }


        protected DeviceBase(string strPortName, string strParams)
            : this()
        {
            // The name is upper-cased, so "com3" is accepted just like "COM3".
            string strUpperName = strPortName.ToUpper();

            if (strUpperName.Length < 3)
            {
                throw new DeviceException(DeviceException.ERRCODE_FUNCTION_PARAM);
            }

            // Accepted forms start with COM or with \\.\COM. A name shorter than seven characters
            // that does not start with COM is rejected without the second test being reached.
            if ((strUpperName.Substring(0, 3) == "COM") || (strUpperName.Length >= 7 && strUpperName.Substring(0, 7) == @"\\.\COM"))
            {
                // The name and parameter string are handed to a new SerialPort, which is then
                // attached as this reader's port.
                Attach(new SerialPort(strPortName, strParams));
            }
            else
            {
                // 无效的端口名
                throw new DeviceException(DeviceException.ERRCODE_FUNCTION_PARAM);
            }
        }

        ~DeviceBase()
        {
            Dispose(false);
        }

        public virtual void Dispose()
        {
            Dispose(true);

            // 告知系统不需要调用析构函数
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// 析构处理
        /// </summary>
        /// <param name="bDispose">True时代表为显式调用析构，否则为析构函数调用</param>
        protected virtual void Dispose(bool bDispose)
        {
            // The flag is set before cleanup, so a second call, or a failure part-way through,
            // never disposes the port twice.
            if (!m_bDisposed)
            {
                // 标记为已析构，若析构中出现异常不再重复析构
                m_bDisposed = true;

                // bDispose为True时为显式析构，否则是析构函数中被调用；
                // 析构函数中无需清理托管资源
                if (bDispose)
                {
                    //in Debug mode, caller might call Dispose twice
                    if (m_oPort != null)
                    {
                        m_oPort.Dispose();
                        m_oPort = null;
                    }

                }
            }
        }

        /** 使用的通信端口 */
        public IPacketPort Port
        {
            get
            {
                return m_oPort;
            }
        }

        /** 与读卡器对象绑定通信端口 */
        public void Attach(IPacketPort oPort)
        {
            m_oPort = oPort;
        }

        /** 解除通信端口与读卡器对象的绑定关系，但不会关闭通讯端口 */
        public void Detach()
        {
            m_oPort = null;
        }

        /**
       * 打开设备,处理设备连接前的初始化操作
       * @param
       *   无
       * @return
       *   bool: true表示设备可用;False表示设备不可用
       */
        public virtual bool Open()
        {
            // Requires an attached port; with none, this dereferences null.
            return m_oPort.Open();
        }

        /**
         * 关闭指定端口到所连接读卡器的通信连接。
         * @return 无返回值。
         */
        public virtual void Close()
        {
            //as it might be called in destructor without opening
            if (m_oPort != null)
                m_oPort.Close();
        }

        /**
       * 发送指令到设备
       * @param
       *   Command oCmd - 要发送的读卡器指令
       */
        public virtual void SendCmd(Command oCmd)
        {
            // Counts commands sent; it is incremented once per command, not per packet.
            m_frameId++;

            // calcMultiFrame derives the first frame value from the command size and the port's
            // maximum packet size. One packet is sent per frame value until hasNextFrame reports
            // no further frame.
            byte b = FVPacket.calcMultiFrame(oCmd.PacketSize, m_oPort.MaxPacketSize);

            do
            {
                FVPacket oPacket = FVPacket.makePacket(oCmd, b, m_oPort.MaxPacketSize);
                m_oPort.SendPacket(oPacket);

                b++;
            }
            while (FVPacket.hasNextFrame(b));
        }

        /**
       * 从设备返回数据帧
       * @return
       *   Response - 读卡器返回的响应帧
       */
        public virtual Response ReceiveRsp()
        {
            List<FVPacket> aryPackets = new List<FVPacket>();
            // At most 16 packets are read, stopping early at the one marked last. A null packet
            // from the port abandons the whole response and returns null.
            for (byte i = 0; i < 16; i++)
            {
                FVPacket oPacket = Port.ReceivePacket();
                if (oPacket == null)
                    return null;

                aryPackets.Add(oPacket);

                if (oPacket.IsLastPacket())
                    break;
            }

            return Response.CreateFromPackets(aryPackets);
        }
        /**
       * 发送指令到设备并返回设备响应
       * @param
       *   Command oCmd - 指定要发送的读卡器指令
       * @return
       *   Response - 读卡器执行指令后的返回响应
       */
        public virtual Response ExecuteCmd(Command oCmd)
        {
            // Clears stale port data first so an earlier reply is not read as this command's
            // response.
            Port.Clear();
            SendCmd(oCmd);
            // A command whose class byte has its high bit set expects no reply, and null is
            // returned. The common class 0x00 and the LF class 0x11 both always wait for a
            // response.
            if ((oCmd.Cla & 0x80) == 0)
            {
                return ReceiveRsp();
            }
            else
            {
                return null;
            }
        }
  }
}
