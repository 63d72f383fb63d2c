/*
 * Builds one reply from the packets a reader returns. The first packet's parameters begin with a
 * little-endian 16-bit error code and a little-endian 16-bit total payload length. The payload is
 * the rest of that first packet, followed in order by the parameters of each later packet.
 */
using System;
using System.Collections.Generic;

namespace DeviceSDK
{
	/// <summary>
	/// 响应类
	/// </summary>
	public class Response
	{
		/// <summary>
		/// 参数
		/// </summary>
		public byte[] Params
		{
			get{return m_params;}
		}
		
		/// <summary>
		/// 参数长度
		/// </summary>
		public short ParamsLen
		{
			get
			{
				if(m_params==null)
				{
					return 0;
				}
				else
				{
                    return (short)(m_params.Length);
				}
			}
		}

		/// <summary>
		/// 数据包长度
		/// </summary>
		public short PacketSize
		{
			get
			{
				return (short)(ParamsLen+4);
			}
		}

		/// <summary>
		/// 错误码
		/// </summary>
		public int ErrorCode
		{
			get{return m_ErrorCode;}
			set{m_ErrorCode=value;}
		}

		/// <summary>
		/// 由指定的数据片组装响应对象
		/// </summary>
		/// <param name="oPackets">数据片</param>
		/// <returns>响应对象</returns>
		public static Response CreateFromPackets(List<FVPacket> oPackets)
		{
			// An empty list, or a first packet with fewer than 4 bytes, is treated as a read
			// timeout.
			if(oPackets.Count==0||oPackets[0].ParamsLen<4)
			{
				throw new DeviceException((int)DeviceException.DeviceExceptionCode.ECODE_PORT_READTIMEOUT);
			}
				Response res=new Response();
                // Example: first parameters 01 00 0A 00 give ErrorCode 1 and totalLen 10.
                res.ErrorCode=oPackets[0].Params[0]+(oPackets[0].Params[1]<<8);
				int totalLen = oPackets[0].Params[2] + (oPackets[0].Params[3] << 8);
				res.m_params = new byte[totalLen];
				// Each copy is checked against the space left, so a packet that would run past
				// totalLen throws ECODE_PORT_UNKNOW instead of overrunning m_params.
				if(oPackets[0].ParamsLen-4>totalLen)
				{
					throw new DeviceException((int)DeviceException.DeviceExceptionCode.ECODE_PORT_UNKNOW);
				}
				Array.Copy(oPackets[0].Params, 4, res.m_params, 0, oPackets[0].ParamsLen-4);
				int nOffSet = oPackets[0].ParamsLen-4;
				for (int i = 1; i < oPackets.Count; i++)
				{
					if(oPackets[i].ParamsLen>totalLen-nOffSet)
					{
						throw new DeviceException((int)DeviceException.DeviceExceptionCode.ECODE_PORT_UNKNOW);
					}
					Array.Copy(oPackets[i].Params, 0, res.m_params, nOffSet, oPackets[i].ParamsLen);
					nOffSet += oPackets[i].ParamsLen;
				}
			return res;
				
		}

		/// <summary>
		/// 构造函数
		/// </summary>
		public Response()
		{
				
		}

		// 响应参数
		private byte[] m_params;

		// 错误码
		private int m_ErrorCode;
	}
}
