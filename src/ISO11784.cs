using System;
using System.Collections;

namespace DeviceSDK
{
	/// <summary>
	/// ISO 11784 动物编码(10位国家代码, 38位国内代码)
	/// </summary>
	public class ISO11784
	{
		// 国家代码
		protected int m_nCountry;
		// 国内代码
		protected long m_nNational;

		/// <summary>
		/// 普通构造函数
		/// </summary>
		/// <param name="nCountry">国家代码(10位)</param>
		/// <param name="nNational">国内代码(38位)</param>
		public ISO11784(int nCountry,long nNational)
		{
			m_nCountry=nCountry;
			m_nNational=nNational;
		}

		/// <summary>
		/// 转化成ISO 11785 FDX-B的128位帧
		/// </summary>
		/// <returns>位流，位0最先发送</returns>
		public BitArray CreateFDXB()
		{
			// The 64 code bits, least significant first: national code (bits 0-37), country code
			// (38-47), the data block flag (48, 0: no extension data), 14 reserved bits and the
			// animal flag (63).
			ulong nCode=((ulong)m_nNational&0x3FFFFFFFFF)|((ulong)(m_nCountry&0x3FF)<<38)|(1UL<<63);
			byte[] oData=BitConverter.GetBytes(nCode);
			if(!BitConverter.IsLittleEndian)
				Array.Reverse(oData);
			// The CRC of ISO 11785: CCITT polynomial, bits least significant first, from 0.
			ushort nCrc=0;
			foreach(byte b in oData)
			{
				nCrc^=b;
				for(int i=0;i<8;i++)
					nCrc=(ushort)((nCrc&1)!=0?(nCrc>>1)^0x8408:nCrc>>1);
			}
			// Header 00000000001, then the 8 data bytes, the 2 CRC bytes and 3 extension bytes,
			// each least significant bit first and followed by a control 1: 11 + 13 x 9 = 128.
			BitArray oBits=new BitArray(128);
			oBits[10]=true;
			byte[] oBytes=new byte[13];
			Array.Copy(oData,oBytes,8);
			oBytes[8]=(byte)nCrc;
			oBytes[9]=(byte)(nCrc>>8);
			for(int n=0;n<13;n++)
			{
				for(int i=0;i<8;i++)
					oBits[11+n*9+i]=(oBytes[n]&(1<<i))!=0;
				oBits[11+n*9+8]=true;
			}
			return oBits;
		}
	}
}
