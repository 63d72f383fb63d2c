using System;
using System.Collections;

namespace DeviceSDK
{
	/// <summary>
	/// 8位ISO 11784/11785(FDX-B)编码
	/// </summary>
	public class ID64:Tag
	{
		// 标签ID缓冲区
		protected byte[] m_ID=new byte[5];

		/// <summary>
		/// 普通构造函数
		/// </summary>
		public ID64()
		{
		}

		/// <summary>
		/// 访问器
		/// </summary>
		public override string Id
		{
			get
			{
                return Miscellaneous.Assistant.ToHexString(m_ID, 0, 5);
			}
		}

		/// <summary>
		/// 从字节数组构建
		/// </summary>
		/// <param name="oRaws">数据源</param>
		/// <param name="index">起始字节</param>
		public ID64(byte[] oRaws,int index)
		{
			Load(oRaws,index);
		}

		/// <summary>
		/// 得到当前标签ID号缓冲区
		/// </summary>
		public byte[] IdBuff
		{
			get{return m_ID;}
		}
		/// <summary>
		/// 从源中加载数据
		/// </summary>
		/// <param name="oRaws">数据源</param>
		/// <param name="index">从index开始到index+4</param>
		public void Load(byte[] oRaws,int index)
		{
			Array.Copy(oRaws,index,m_ID,0,5);
		}
		/// <summary>
		/// 数据反转。变为反序
		/// </summary>
		public void Reverse()
		{
			for(int i=0;i<5;i++)
				m_ID[i]=Miscellaneous.Assistant.ReverseBits(m_ID[i]);
		}
		/// <summary>
		/// 转化成位流格式(ISO 11784/11785)
		/// </summary>
		/// <returns>数据对象</returns>
		public BitArray CreateFDX()
		{
			// Builds the 64-bit frame. It starts with nine 1 bits (0xFF plus the top bit of byte
			// 1). Then come the 10 ID nibbles, high nibble first, each followed by its PARITY_BITS
			// entry, which ParseFDX checks as even row parity. Last come 4 column parity bits and
			// a final 0. 9 + 50 + 4 + 1 = 64.
			byte[] PARITY_BITS={0,1,1,0,1,0,0,1,1,0,0,1,0,1,1,0};
			byte[] _oFDXData=new byte[8];
			byte bytTmpXOR=0;
			_oFDXData[0]=0xFF;
			_oFDXData[1]=0x80;
			_oFDXData[1]|=(byte)((this.IdBuff[0]&0xF0)>>1);
			_oFDXData[1]|=(byte)(PARITY_BITS[(this.IdBuff[0]&0xF0)>>4]<<2);
			_oFDXData[1]|=(byte)((this.IdBuff[0]&0x0F)>>2);
			_oFDXData[2]=(byte)((this.IdBuff[0]&0x0F)<<6);
			_oFDXData[2]|=(byte)(PARITY_BITS[this.IdBuff[0]&0x0F]<<5);
			_oFDXData[2]|=(byte)((this.IdBuff[1]&0xF0)>>3);
			_oFDXData[2]|=PARITY_BITS[(this.IdBuff[1]&0xF0)>>4];
			_oFDXData[3]=(byte)((this.IdBuff[1]&0x0F)<<4);
			_oFDXData[3]|=(byte)(PARITY_BITS[this.IdBuff[1]&0x0F]<<3);
			_oFDXData[3]|=(byte)((this.IdBuff[2]&0xF0)>>5);
			_oFDXData[4]=(byte)((this.IdBuff[2]&0xF0)<<3);
			_oFDXData[4]|=(byte)(PARITY_BITS[(this.IdBuff[2]&0xF0)>>4]<<6);
			_oFDXData[4]|=(byte)((this.IdBuff[2]&0x0F)<<2);
			_oFDXData[4]|=(byte)(PARITY_BITS[this.IdBuff[2]&0x0F]<<1);
			_oFDXData[4]|=(byte)((this.IdBuff[3]&0xF0)>>7);
			_oFDXData[5]=(byte)((this.IdBuff[3]&0xF0)<<1);
			_oFDXData[5]|=(byte)(PARITY_BITS[(this.IdBuff[3]&0xF0)>>4]<<4);
			_oFDXData[5]|=(byte)(this.IdBuff[3]&0x0F);
			_oFDXData[6]=(byte)(PARITY_BITS[this.IdBuff[3]&0x0F]<<7);
			_oFDXData[6]|=(byte)((this.IdBuff[4]&0xF0)>>1);
			_oFDXData[6]|=(byte)(PARITY_BITS[(this.IdBuff[4]&0xF0)>>4]<<2);
			_oFDXData[6]|=(byte)((this.IdBuff[4]&0x0F)>>2);
			_oFDXData[7]=(byte)((this.IdBuff[4]&0x0F)<<6);
			_oFDXData[7]|=(byte)(PARITY_BITS[this.IdBuff[4]&0x0F]<<5);
			// Column parity is the XOR of all five bytes, then high nibble XOR low nibble, placed
			// in bits 4..1 of byte 7 with bit 0 left 0. E.g. 12 34 56 78 9A XOR to 0x92, 9^2 =
			// 0xB, so byte 7 gains 0x16.
			bytTmpXOR=(byte)(this.IdBuff[0]^this.IdBuff[1]^this.IdBuff[2]^this.IdBuff[3]^this.IdBuff[4]);
			_oFDXData[7]|=(byte)(((((bytTmpXOR&0xF0)>>4)^(bytTmpXOR&0x0F))&0x0F)<<1);
			return Miscellaneous.Assistant.CreateBits(_oFDXData, 0, 8);
		}
		/// <summary>
		/// 解码
		/// </summary>
		/// <param name="oBits">位流</param>
		/// <returns>解码成功的话，返回64标签的引用，否则返回null</returns>
		public static ID64 ParseFDX(BitArray oBits)
		{
			// Fewer than 64 bits cannot hold a frame. Null means no valid frame was found, not an
			// exception.
			if(oBits.Length<64) 
				return null;
			int i=0,start=10;
			// Scans cyclically for a 0 followed by nine 1s; the extra 9 iterations let the header
			// straddle the end of the stream. Ones before the first 0 do not count, because start
			// begins at 10.
			for(i=0;i<oBits.Length+9;i++)
			{
				//得到同步信号的下标
				if(!oBits[i%oBits.Length]) start=9;
				else if(start<10)
				{
					start--;
					if(start==0) break;
				}
			}
			//没找到同步信号
			if(start!=0) return null;
			int j;
			uint bBitSum;//校验位
			byte []_bytFDXDataId={0,0,0,0,0};//标签ID
			// The first data bit follows the ninth header 1.
			start=i+1;
			//对每一个字节编码
			for(i=0;i<5;i++)
			{
				bBitSum=0;
				//开始对一个字节中每四位编码
				for(j=0;j<4;j++)
				{
					//看高位
					if(oBits[start%oBits.Length])
					{
						_bytFDXDataId[i]|=(byte)(1<<(7-j));
						bBitSum^=1;
					}
					start++;
				}
				//看校验位
				if(oBits[start%oBits.Length])
				{
					bBitSum^=1;
				}
				//如果校验出错，返回失败
				if(bBitSum!=0) return null;
				start++;
				bBitSum=0;
				//看低位
				for(j=0;j<4;j++)
				{
					if(oBits[start%oBits.Length])
					{
						_bytFDXDataId[i]|=(byte)(1<<(3-j));
						bBitSum^=1;
					}
					start++;
				}
				//看校验位
				if(oBits[start%oBits.Length])
				{
					bBitSum^=1;
				}
				//如果校验出错，返回失败
				if(bBitSum!=0) return null;
				start++;
			}
			//纵向运算
			for(i=0;i<4;i++)
			{
				bBitSum=0;
				for(j=0;j<10;j++)
				{
					// Takes bit i of each of the 10 nibbles. The column bits were sent bit 3
					// first, hence start+3-i.
					if((_bytFDXDataId[(i+j*4)/8]&(1<<((i+j*4)%8)))!=0)
						bBitSum^=1;
				}
				if(oBits[(start+3-i)%oBits.Length])
					bBitSum^=1;
				if(bBitSum!=0) 
					return null;
			}
			return new ID64(_bytFDXDataId,0);
		}
	}
}
