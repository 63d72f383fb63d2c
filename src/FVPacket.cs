using System;

namespace DeviceSDK
{
	/// <summary>
	/// 数据包类：四字节包头(命令集、命令、帧号、本包参数长度)加参数
	/// </summary>
	public class FVPacket
	{
		// 包头长度
		private const int HEADER_LEN=4;
		// 最后一帧的帧号
		private const byte FRAME_LAST=0x0F;
		// 最多帧数
		private const int MAX_FRAMES=16;

		// 命令集, 命令, 帧号
		private byte m_bytCla, m_bytIns, m_bytFrame;
		// 本包参数
		private byte[] m_params;

		private FVPacket(byte bytCla,byte bytIns,byte bytFrame,byte[] oParams)
		{
			m_bytCla=bytCla;
			m_bytIns=bytIns;
			m_bytFrame=bytFrame;
			m_params=oParams;
		}

		/// <summary>
		/// 从接收缓冲区buffer[start..end)读出数据包
		/// </summary>
		/// <param name="buffer">接收缓冲区</param>
		/// <param name="start">包起始位置</param>
		/// <param name="end">包结束位置</param>
		public FVPacket(byte[] buffer,int start,int end)
		{
			// The fourth header byte must count exactly the bytes that follow the header.
			if(end-start<HEADER_LEN||buffer[start+3]!=end-start-HEADER_LEN)
			{
				throw new DeviceException((int)DeviceException.DeviceExceptionCode.ECODE_PORT_UNKNOW);
			}
			m_bytCla=buffer[start];
			m_bytIns=buffer[start+1];
			m_bytFrame=buffer[start+2];
			m_params=new byte[buffer[start+3]];
			Array.Copy(buffer,start+HEADER_LEN,m_params,0,m_params.Length);
		}

		/// <summary>
		/// 本包参数
		/// </summary>
		public byte[] Params
		{
			get{return m_params;}
		}

		/// <summary>
		/// 本包参数长度
		/// </summary>
		public short ParamsLen
		{
			get{return (short)m_params.Length;}
		}

		/// <summary>
		/// 数据包长度
		/// </summary>
		public short PacketSize
		{
			get{return (short)(ParamsLen+HEADER_LEN);}
		}

		/// <summary>
		/// 是否为最后一帧
		/// </summary>
		public bool IsLastPacket()
		{
			return m_bytFrame==FRAME_LAST;
		}

		/// <summary>
		/// 把数据包写入缓冲区
		/// </summary>
		/// <param name="buffer">缓冲区</param>
		/// <param name="offset">写入位置</param>
		public void ToBytes(byte[] buffer,int offset)
		{
			buffer[offset]=m_bytCla;
			buffer[offset+1]=m_bytIns;
			buffer[offset+2]=m_bytFrame;
			buffer[offset+3]=(byte)ParamsLen;
			Array.Copy(m_params,0,buffer,offset+HEADER_LEN,m_params.Length);
		}

		/// <summary>
		/// 计算命令的第一帧帧号：16减去帧数，最后一帧为0x0F
		/// </summary>
		/// <param name="packetSize">命令的数据包长度</param>
		/// <param name="maxPacketSize">端口允许的最大包长</param>
		/// <returns>第一帧帧号</returns>
		public static byte calcMultiFrame(int packetSize,int maxPacketSize)
		{
			int nPerFrame=maxPacketSize-HEADER_LEN;
			int nFrames=Math.Max(1,(packetSize-HEADER_LEN+nPerFrame-1)/nPerFrame);
			if(nFrames>MAX_FRAMES)
			{
				throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_PACKET);
			}
			return (byte)(MAX_FRAMES-nFrames);
		}

		/// <summary>
		/// 取出命令在指定帧中的参数片段，组成数据包
		/// </summary>
		/// <param name="oCmd">命令</param>
		/// <param name="bytFrame">帧号</param>
		/// <param name="maxPacketSize">端口允许的最大包长</param>
		/// <returns>数据包</returns>
		public static FVPacket makePacket(Command oCmd,byte bytFrame,int maxPacketSize)
		{
			int nPerFrame=maxPacketSize-HEADER_LEN;
			int nOffset=(bytFrame-calcMultiFrame(oCmd.PacketSize,maxPacketSize))*nPerFrame;
			byte[] oParams=new byte[Math.Min(nPerFrame,oCmd.ParamsLen-nOffset)];
			if(oParams.Length>0)
			{
				Array.Copy(oCmd.Params,nOffset,oParams,0,oParams.Length);
			}
			return new FVPacket(oCmd.Cla,oCmd.Ins,bytFrame,oParams);
		}

		/// <summary>
		/// 帧号之后是否还有帧
		/// </summary>
		/// <param name="bytFrame">下一帧帧号</param>
		public static bool hasNextFrame(byte bytFrame)
		{
			return bytFrame<=FRAME_LAST;
		}
	}
}
