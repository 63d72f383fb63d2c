/*
 * Talks to a device over a Windows serial port opened with CreateFile, reading and writing one
 * byte per call. A packet goes out framed as 0x1A, then the four address bytes and the packet
 * bytes with any 0x1A, 0x17 or 0x1B escaped, then 0x17, and ReceivePacket undoes that framing.
 * Open must come before any read, write or Clear, which throw ECODE_PORT_NOTOPEN otherwise. Baud
 * is applied only by Open, while Timeout is applied at once if the port is open. Close, Dispose or
 * the finalizer releases the handle.
 */
using System;

namespace DeviceSDK
{
	/// <summary>
	/// 串口包端口(提供对防区串口的操作)
	/// </summary>
	public class SerialPort:IPacketPort,IBytePort,ICommPort,IDisposable
	{
		// 地址长度
		private const int ADDRESS_LEN=4;
		// 包起始字节
		private const byte BYTE_STARTBYTE=0x1A;
		// 包结束字节
		private const byte BYTE_ENDBYTE=0x17;
		// 转义字节
		private const byte BYTE_ESCAPEBYTE=0x1B;
		// 接收状态：尚未收到起始字节
		private const int NEXTBYTE_NONE=0;
		// 接收状态：下一字节为原始数据
		private const int NEXTBYTE_ISRAW=0x41;
		// 接收状态：下一字节为转义数据
		private const int NEXTBYTE_ISESCAPED=0x42;

		// 串口名
		protected string m_strPort;
		// 波特率
		protected int m_baudrate;
		// 串口设备句柄
		protected IntPtr m_hPort=new IntPtr(Microsoft.Win32SDK.INVALID_HANDLE_VALUE);
		// 资源释放标志
		protected bool m_bDisposed;
		// 读写的超时时间
		private uint m_nTimeout;	

		// 包的最大字节数
		protected byte m_packetSize=252;

		// 设备地址
		protected byte[] m_address=new byte[]{0xFF,0xFF,0xFF,0xFF};

		/// <summary>
		/// 默认构造函数 COM1 57600
		/// </summary>
		public SerialPort()
		{
			m_strPort="COM1";
			m_baudrate=57600;
			Timeout=2000;
		}

		/// <summary>
		/// 带参数构造函数
		/// </summary>
		/// <param name="strPortName">端口名称</param>
		public SerialPort(string strPortName)
		{
			// Names of three characters or fewer, such as "COM", are rejected. A name must start
			// with COM or \\.\COM, in any letter case.
			if(strPortName.Length<=3)
			{
				throw new DeviceException((int)DeviceException.DeviceExceptionCode.ECODE_PORTERROR);
			}
			if(((strPortName.ToUpper()).Substring(0,3)!="COM")&&
				(!(strPortName.ToUpper()).StartsWith("\\\\.\\COM",StringComparison.Ordinal)))
				throw new DeviceException((int)DeviceException.DeviceExceptionCode.ECODE_PORTERROR);

				// A short name such as "com3" becomes "\\.\COM3", the device path form. A name
				// that already has the prefix is only upper-cased.
				if(((strPortName.ToUpper()).Substring(0,3)=="COM"))
					m_strPort="\\\\.\\"+strPortName.ToUpper();
				else
					m_strPort=strPortName.ToUpper();

			m_baudrate=57600;	// 默认波特率
			Timeout=2000;
		}

		public SerialPort(string strPortName,string strParams)
		{
			if(strPortName.Length<=3)
			{
				throw new DeviceException((int)DeviceException.DeviceExceptionCode.ECODE_PORTERROR);
			}
			if(((strPortName.ToUpper()).Substring(0,3)!="COM")&&
				(!(strPortName.ToUpper()).StartsWith("\\\\.\\COM",StringComparison.Ordinal)))
				throw new DeviceException((int)DeviceException.DeviceExceptionCode.ECODE_PORTERROR);

			if(((strPortName.ToUpper()).Substring(0,3)=="COM"))
				m_strPort="\\\\.\\"+strPortName.ToUpper();
			else
				m_strPort=strPortName.ToUpper();
			m_baudrate=57600;	// 默认波特率
			Timeout=2000;
			// strParams such as "BAUD=9600;TIMEOUT=500" is split on ';' or ',' and then on '='.
			// Names are not case-sensitive and unknown names are ignored. A value that is not a
			// number makes int.Parse throw FormatException.
			if(strParams!=null&&strParams!="")
			{
				string[] arrParmGrps=strParams.Split(new char[]{';',','});
				foreach(string strGroup in arrParmGrps)
				{
					string[] arrParams=strGroup.Split(new char[]{'='});
					if(arrParams[0].ToUpper()=="BAUD")
					{
						// Only stored here; the rate reaches the port when Open builds the DCB.
						Baud=int.Parse(arrParams[1]);
					}
					else if(arrParams[0].ToUpper()=="TIMEOUT")
					{
						// The port is not open yet, so this only stores the value for Open to
						// apply.
						Timeout=int.Parse(arrParams[1]);
					}
				}
			}
		}

		~SerialPort()
		{
			// Runs only if Dispose was not called, and closes the handle.
			Dispose(false);
		}

		/// <summary>
		/// 释放资源
		/// </summary>
		public virtual void Dispose()
	    {
            Dispose(true);
			GC.SuppressFinalize(this);
	    }

		protected virtual void Dispose(bool bDispose)
		{
            if (!m_bDisposed)
            {
				// The flag is set first, so repeated Dispose calls run Close only once.
				m_bDisposed = true;
				// Close the underlying serial port if still open
				Close();
            }
        }

		public byte[] Address 
		{
			get
			{
				return m_address;
			}
		}

		public void SetAddress(string strAddr)
		{			
				// Copies the first 4 decoded bytes. If the hex string yields fewer than 4 bytes,
				// Array.Copy throws.
				byte []oAddress = Miscellaneous.Assistant.HexToBytes(strAddr);
				Array.Copy(oAddress, m_address, ADDRESS_LEN);
		}

		public string GetAddress()
		{
               return Miscellaneous.Assistant.ToHexString(m_address,0,ADDRESS_LEN);
		}
		/// <summary>
		/// 串口名
		/// </summary>
		public string PortName
		{
			get{return m_strPort;}
			set{m_strPort=value;}
		}

		/// <summary>
		/// 访问器 得到数据包能接受的最大字节数
		/// </summary>
		public byte MaxPacketSize
		{
			get{return m_packetSize;}
		}

		/// <summary>
		/// 波特率
		/// </summary>
		public int Baud
		{
			get{return m_baudrate;}
			set{m_baudrate=value;}
		}

		/// <summary>
		/// 打开端口
		/// </summary>
		/// <returns>成功/失败</returns>
		unsafe public bool Open()
		{
			// Share mode 0 opens the port exclusively, and OPEN_EXISTING fails when no such device
			// exists. On failure m_hPort stays invalid and the method returns false.
			m_hPort=Microsoft.Win32SDK.CreateFile(
				m_strPort,
				Microsoft.Win32SDK.GENERIC_READ|Microsoft.Win32SDK.GENERIC_WRITE,
				0,
				IntPtr.Zero,
				Microsoft.Win32SDK.OPEN_EXISTING,
				0,
				IntPtr.Zero);
			if(m_hPort==new IntPtr(Microsoft.Win32SDK.INVALID_HANDLE_VALUE))
			{
				return false;
			}
			// Asks for 1024-byte input and output queues, then reads the current state and sets 8
			// data bits, no parity (0) and one stop bit (0) at m_baudrate.
			Microsoft.Win32SDK.SetupComm(m_hPort,
				1024,1024);
			Microsoft.Win32SDK.DCB dcb;
			dcb=new Microsoft.Win32SDK.DCB();
			Microsoft.Win32SDK.GetCommState(m_hPort,ref dcb);
			dcb.init(false,false,false,0,false,false,false,false,0);			
			dcb.BaudRate=m_baudrate;
			dcb.ByteSize=8;
			dcb.Parity=0;
			dcb.StopBits=0;
			dcb.XoffChar=0;
			dcb.XonChar=0;
			Microsoft.Win32SDK.SetCommState(m_hPort,ref dcb);
			// Open applies the timeout that was set and resets the address to FF FF FF FF.
			// SetAddress only takes effect when set after Open.
			ApplyTimeout();
			m_address[0] = m_address[1] = m_address[2] = m_address[3] = 0xFF;
			return true;
		}
		/// <summary>
		/// 更新超时设置
		/// </summary>
		private void ApplyTimeout()
		{
			Microsoft.Win32SDK.COMMTIMEOUTS oTimeOuts;
			// Under Win32 rules a read may wait ReadTotalTimeoutMultiplier × bytes requested + the
			// constant. ReadByte asks for 1 byte, so with the default 2000 the limit is 100 + 2000
			// = 2100 ms. A gap of more than 100 ms between bytes also ends a read.
			oTimeOuts.ReadTotalTimeoutConstant=m_nTimeout;
			oTimeOuts.ReadTotalTimeoutMultiplier=100;
			oTimeOuts.ReadIntervalTimeout=100;
			// Writes are limited to 100 ms per byte plus 100 ms.
			oTimeOuts.WriteTotalTimeoutMultiplier=100;
			oTimeOuts.WriteTotalTimeoutConstant=100;
			Microsoft.Win32SDK.SetCommTimeouts(m_hPort,ref oTimeOuts);
		}

		/// <summary>
		/// 得到或设置超时时间
		/// </summary>
		public int Timeout
		{
			get
			{
				return (int)m_nTimeout;
			}
			set
			{
				m_nTimeout=(uint)value;
				// Before Open the handle is invalid, so the value is only stored and Open applies
				// it.
				if(m_hPort!=new IntPtr(Microsoft.Win32SDK.INVALID_HANDLE_VALUE))
				{
					ApplyTimeout();
				}
			}
		}

		/// <summary>
		/// 关闭端口
		/// </summary>
		public void Close()
		{
			// Once the handle has been reset to invalid, further calls do nothing.
			if(m_hPort!=new IntPtr(Microsoft.Win32SDK.INVALID_HANDLE_VALUE))
			{
				Microsoft.Win32SDK.CloseHandle(m_hPort);
				m_hPort=new IntPtr(Microsoft.Win32SDK.INVALID_HANDLE_VALUE);
			}		
		}

		/// <summary>
		/// 查询端口是否打开
		/// </summary>
		public bool IsOpen
		{
			get{
				   if(m_hPort!=new IntPtr(Microsoft.Win32SDK.INVALID_HANDLE_VALUE))
				   {
					   return true;
				   }
					return false;   
			   }
		}

		/// <summary>
		/// 清除缓冲区
		/// </summary>
		public void Clear()
		{
            if (!IsOpen)
            {
				throw new DeviceException((int)DeviceException.DeviceExceptionCode.ECODE_PORT_NOTOPEN);			
            }
		    // Aborts pending reads and writes and discards both the receive and the transmit
		    // buffers.
		    Microsoft.Win32SDK.PurgeComm(m_hPort,(Microsoft.Win32SDK.PURGE_TXABORT|Microsoft.Win32SDK.PURGE_TXCLEAR|Microsoft.Win32SDK.PURGE_RXABORT|Microsoft.Win32SDK.PURGE_RXCLEAR));
		}

		/// <summary>
		/// 从端口读入一个字节
		/// </summary>
		/// <returns>成功返回读到的字节 失败返回-1</returns>
		unsafe public int ReadByte()
		{
            if (!IsOpen)
            {
				throw new DeviceException((int)DeviceException.DeviceExceptionCode.ECODE_PORT_NOTOPEN);			
            }
		    byte[] arrByte=new byte[1];
			uint readNumber=0;
		    // On a timeout ReadFile succeeds with 0 bytes read, so both a timeout and a failure
		    // return -1.
		    if(Microsoft.Win32SDK.ReadFile(m_hPort,arrByte,1,out readNumber,IntPtr.Zero)&&readNumber==1)
			{
                return arrByte[0];
		    }
			return -1;
		}

		/// <summary>
		/// 从端口读入字节
		/// </summary>
		/// <param name="buffer">用来接收字节的数组</param>
		/// <param name="nOffset">从那里开始</param>
		/// <param name="nCount">接收多少个</param>
		/// <returns>返回接收到的字节数</returns>
		public int ReadBytes(byte[] buffer,int nOffset,int nCount)
		{
			// Stops at the first byte that does not arrive and returns how many bytes were stored,
			// so a short count means a timeout or a read failure.
			int d;
			for (int i = 0; i < nCount; i++)
			{
				d=ReadByte();
				if(d<0)
					return i;
				buffer[nOffset+i]=(byte)d;
			}		
			return nCount;
		}

		/// <summary>
		/// 往端口写入一个字节
		/// </summary>
		/// <param name="bytVal">要写入的字节</param>
		public void WriteByte(byte bytVal)
		{
		    // Each byte becomes its own WriteFile call.
		    byte[] arrByte=new byte[1];
		    arrByte[0]=bytVal;
		    WriteBytes(arrByte);
		}
		/// <summary>
		/// 往端口写入若干个字节
		/// </summary>
		/// <param name="arrBytes">要写入的字节数组</param>
		unsafe public void WriteBytes(byte[] arrBytes)
		{
            if (!IsOpen)
            {
				throw new DeviceException((int)DeviceException.DeviceExceptionCode.ECODE_PORT_NOTOPEN);			
            }
            uint writeNumber=0;
		    // A failed or partial write throws ECODE_PORT_BUFF_FULL.
		    if(!Microsoft.Win32SDK.WriteFile(m_hPort,arrBytes,(uint)arrBytes.Length,out writeNumber,IntPtr.Zero)||writeNumber!=arrBytes.Length)
		    {
				throw new DeviceException((int)DeviceException.DeviceExceptionCode.ECODE_PORT_BUFF_FULL);			
		    }
		}

		/// <summary>
		/// 往端口写入字节
		/// </summary>
		/// <param name="buffer">字节数组</param>
		/// <param name="nOffset">从那里开始</param>
		/// <param name="nCount">发送多少个</param>
		public void WriteBytes(byte[] buffer,int nOffset,int nCount)
		{
			byte[] arrBytes=new byte[nCount];
			Array.Copy(buffer,nOffset,arrBytes,0,nCount);
			WriteBytes(arrBytes);
			// Unlike the single-array overload, this one also flushes, waiting for the driver to
			// send the buffered bytes.
			Microsoft.Win32SDK.FlushFileBuffers(m_hPort);
	
		}
		/// <summary>
		/// 发送数据包
		/// </summary>
		/// <param name="oPacket">数据包</param>
		public void SendPacket(FVPacket oPacket)
		{
			// Frame body: the 4 address bytes, then the packet as ToBytes writes it from offset 4.
			byte[] arrPacket=new byte[ADDRESS_LEN+oPacket.PacketSize];
			Array.Copy(m_address,arrPacket,ADDRESS_LEN);
			oPacket.ToBytes(arrPacket,ADDRESS_LEN);
			WriteByte(BYTE_STARTBYTE);
			for (int i = 0; i < arrPacket.Length; i++)
			{
				// A byte equal to any frame marker is sent as 0x1B followed by the byte with bit 7
				// set; for example, 0x17 goes out as 1B 97. ReceivePacket clears bit 7 to restore
				// it.
				if (arrPacket[i] == BYTE_STARTBYTE ||
					arrPacket[i] == BYTE_ENDBYTE||
					arrPacket[i] == BYTE_ESCAPEBYTE)
				{
					WriteByte(BYTE_ESCAPEBYTE);
					WriteByte((byte)(arrPacket[i]|0x80));
				}
				else
				{
					WriteByte(arrPacket[i]);
				}
			}
			WriteByte(BYTE_ENDBYTE); 
		}

		/// <summary>
		/// 接收数据包
		/// </summary>
		/// <returns>数据包</returns>
		unsafe public FVPacket ReceivePacket()
		{
			// nStatus stays NONE until a start byte arrives, so a data byte seen before one
			// throws.
			int nStatus=NEXTBYTE_NONE;
				
			byte nIndex=0;
			int d;
			byte[] arrDataBuff=new byte[256];
			while(true)
			{
				d=ReadByte();
				
				if(d<0)
				{
					throw new DeviceException((int)DeviceException.DeviceExceptionCode.ECODE_PORT_READTIMEOUT);
				}
				// A start byte at any point restarts the frame and drops the bytes gathered so
				// far.
				if (d == BYTE_STARTBYTE)
				{
					nStatus = NEXTBYTE_ISRAW;
					nIndex=0;
				}
				else
				{
					if(d == BYTE_ENDBYTE) // end byte
					{
						// An end byte with nothing stored, including one that arrives before any
						// start byte, throws.
						if(nIndex==0)
						{
							throw new DeviceException((int)DeviceException.DeviceExceptionCode.ECODE_PORT_UNKNOW);
						}
						// Passes the buffer with ADDRESS_LEN as the offset and nIndex, the count
						// of unescaped bytes collected, as the length.
						return  new FVPacket(arrDataBuff, ADDRESS_LEN,nIndex);
					}
					if (d == BYTE_ESCAPEBYTE) // escape byte
					{
						nStatus = NEXTBYTE_ISESCAPED;
					}
					else
					{
						// A frame holds at most 252 bytes, which also keeps the byte-typed nIndex
						// and the 256-byte buffer from overflowing.
						if(nIndex>=252)
						{
							throw new DeviceException((int)DeviceException.DeviceExceptionCode.ECODE_PORT_UNKNOW);
						}
						if (nStatus == NEXTBYTE_ISESCAPED) // if has escape byte
						{
							// Clears the bit 7 the sender set, so 0x9A becomes 0x1A.
							arrDataBuff[nIndex] =(byte)(d&0x7f);   // get data and flag as raw
						}
						else if(nStatus== NEXTBYTE_ISRAW) // else get raw data
						{
							arrDataBuff[nIndex] = (byte)d;
						}
						else
						{
							throw new DeviceException((int)DeviceException.DeviceExceptionCode.ECODE_PORT_UNKNOW);
						}
						nIndex++;
						// Escaping covers one byte only, so the next byte is read as raw again.
						nStatus = NEXTBYTE_ISRAW;
					}
				}
			}
		}
	}
}
