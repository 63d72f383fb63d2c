/*
 * Drives a Hitag S tag through a low-frequency reader. Every operation builds a Command with class
 * LFReader.CLA_LF and instruction LFReader.INS_LF_CARD, whose parameters are 0x00, the tag type
 * 0xE1, a Hitag S instruction and, where needed, a page or block number, and sends it with
 * m_oDevice.ExecuteCmd. A non-zero reader error code is stored in m_iErrorCode and the method
 * returns false, while a reply too short for the expected data throws DeviceException. The page
 * and block primitives are combined into read, compare, write and verify routines for the config
 * byte, the fuse byte and the ID data, and the FDX-B, ID64 and pigeon helpers chain those routines
 * together. Active is the only method that fills the UID.
 */
using System;

namespace DeviceSDK
{
	/// <summary>
	/// HitagS标签
	/// </summary>
	public class HitagS:TTFTag
	{
		// 全局命令
		private const byte ICC_TYPE_HTS=0xE1;        // Hitag S 标签类型 

		// Hitag S命令
		private const byte INS_HTS_ACTIVE=0x00;      // 初始化 
		private const byte INS_HTS_READPAGE=0x02;    // 读页 
		private const byte INS_HTS_WRITEPAGE=0x03;   // 写页 
		private const byte INS_HTS_DEACTIVE=0x04;    // 放弃初始化
		private const byte INS_HTS_READBLOCK=0x05;   // 读块 
		private const byte INS_HTS_WRITEBLOCK=0x06;  // 写块 


		/// <summary>
		/// Config values held in byte 1 of page 1. CODEMASK 0x7C selects the coding bit 0x40, the
		/// memory bits 0x30 and the mode bits 0x0C, and leaves out AUTH 0x80, LOCK 0x02 and LKP
		/// 0x01.
		/// </summary>
		public const byte HTS_CONFIG_CODEMASK = 0x7C;
		public const byte HTS_CONFIG_PLAIN    = 0x00;
		public const byte HTS_CONFIG_AUTH     = 0x80;
		public const byte HTS_CONFIG_MC       = 0x00; // P39
		public const byte HTS_CONFIG_BC       = 0x40; // P39
		public const byte HTS_CONFIG_4K       = 0x00; // P35-P38
		public const byte HTS_CONFIG_8K       = 0x10; // P35-P38
		public const byte HTS_CONFIG_2K       = 0x20; // P35-P38
		public const byte HTS_CONFIG_PIGEON2K = 0x30; // P35-P38
		public const byte HTS_CONFIG_RTF      = 0x00; // P36-P37
		public const byte HTS_CONFIG_TTF64    = 0x04; // P36-P37
		public const byte HTS_CONFIG_TTF128   = 0x08; // P36-P37
		public const byte HTS_CONFIG_TTF32    = 0x0C; // P36-P37
		public const byte HTS_CONFIG_LOCK     = 0x02;
		public const byte HTS_CONFIG_LKP      = 0x01;

		/// <summary>
		/// Fuse bits that FuseData ORs into byte 2 of page 1. Each bit is named after the page
		/// range it covers.
		/// </summary>
		public const byte HTS_FUSE_P4_5       = 0x80;
		public const byte HTS_FUSE_P6_7       = 0x40;
		public const byte HTS_FUSE_P8_11      = 0x20;
		public const byte HTS_FUSE_P12_15     = 0x10;
		public const byte HTS_FUSE_P16_23     = 0x08;
		public const byte HTS_FUSE_P24_31     = 0x04;
		public const byte HTS_FUSE_P32_47     = 0x02;
		public const byte HTS_FUSE_P48_63     = 0x01;

		// 标签的唯一标识码
		protected byte[] m_uid;

		/// <summary>
		/// 普通构造函数
		/// </summary>
		/// <param name="oReader">标签绑定的阅读器</param>
		public HitagS(Device oReader):base(oReader)
		{

		}

		/// <summary>
		/// 得到标签的唯一标识码
		/// </summary>
		public byte[] UID{get{return m_uid;}}

		/// <summary>
		/// 标签UID字符串格式
		/// </summary>
		public string UIDString
		{
			get
			{
				// Stays null until Active succeeds, because Active clears m_uid before it sends
				// anything.
				if(m_uid==null)
				{
					return null;
				}
				// Prints the four UID bytes from last to first, so m_uid {0x01,0x02,0x03,0x04}
				// gives "04030201".
				return string.Format("{0:X2}{1:X2}{2:X2}{3:X2}",
					m_uid[3],
					m_uid[2],
					m_uid[1],
					m_uid[0]);
			}
		}

		/// <summary>
		/// 激活标签
		/// </summary>
		/// <returns>true:成功 false:失败</returns>
		public new bool Active()
		{
			// Hides the base Active and throws away the four configuration bytes.
			byte[] szConfigs;
			return Active(out szConfigs);
		}


		/// <summary>
		/// 激活标签并取得配置
		/// </summary>
		/// <param name="nConfigs">出来：四字节配置</param>
		/// <returns>true:成功 false:失败</returns>
		public bool Active(out byte[] nConfigs)
		{
			// Cleared first so that a failed activation leaves UID and UIDString null rather than
			// holding the previous tag's value.
			m_uid = null;
			Command oCmd  =new Command(LFReader.CLA_LF,LFReader.INS_LF_CARD,3);
			oCmd.Params[0]=0x00;
			oCmd.Params[1]=ICC_TYPE_HTS;
			oCmd.Params[2]=INS_HTS_ACTIVE;
			Response oResp=m_oDevice.ExecuteCmd(oCmd);
			if(oResp.ErrorCode!=0)
			{
				m_iErrorCode=oResp.ErrorCode;
				nConfigs=null;
				return false;
			}
			// The reply must hold at least 8 bytes: bytes 0-3 are the UID and bytes 4-7 go to
			// nConfigs. A shorter reply with error code 0 throws instead of returning false.
			if(oResp.ParamsLen<8)
			{
				throw new DeviceException((int)DeviceException.DeviceExceptionCode.ECODE_UNDEFINEERROR);	
			}
			m_uid=new byte[4];
			Array.Copy(oResp.Params,0,m_uid,0,4);
			nConfigs=new byte[4];
			Array.Copy(oResp.Params,4,nConfigs,0,4);
			return true;
		}

		/// <summary>
		/// 读一页
		/// </summary>
		/// <param name="nPage">读页索引 0--7</param>
		/// <param name="DataBuff">数据缓冲</param>
		/// <param name="nIndex">DataBuff存放的位置</param>
		/// <returns>true:成功 false:失败</returns>
		public bool ReadPage(byte nPage,byte[] DataBuff,int nIndex)
		{
			// Parameters are 0x00, the tag type, the instruction and the page number. The first 4
			// bytes of the reply are the page data.
			Command oCmd  =new Command(LFReader.CLA_LF,LFReader.INS_LF_CARD,4);
			oCmd.Params[0]=0x00;
			oCmd.Params[1]=ICC_TYPE_HTS;
			oCmd.Params[2]=INS_HTS_READPAGE;
			oCmd.Params[3]=nPage;
			Response oResp=m_oDevice.ExecuteCmd(oCmd);
			if(oResp.ErrorCode!=0)
			{
				m_iErrorCode=oResp.ErrorCode;
				return false;
			}
			if(oResp.ParamsLen<4)
			{
				throw new DeviceException((int)DeviceException.DeviceExceptionCode.ECODE_UNDEFINEERROR);	
			}
			// DataBuff must have room for 4 bytes from nIndex on, or Array.Copy throws
			// ArgumentException.
			Array.Copy(oResp.Params,0,DataBuff,nIndex,4);
			return true;
		}
		
		/// <summary>
		/// 写一页
		/// </summary>
		/// <param name="nPage">写页索引 0--7</param>
		/// <param name="DataBuff">数据缓冲</param>
		/// <param name="nIndex">DataBuff存放的位置</param>
		/// <returns>true:成功 false:失败</returns>
		public bool WritePage(byte nPage,byte[] DataBuff,int nIndex)
		{
			// 8 parameter bytes: the 4-byte header followed by the 4 page bytes taken from
			// DataBuff at nIndex. Only the reader's error code is checked; the page is not read
			// back here.
			Command oCmd  =new Command(LFReader.CLA_LF,LFReader.INS_LF_CARD,8);
			oCmd.Params[0]=0x00;
			oCmd.Params[1]=ICC_TYPE_HTS;
			oCmd.Params[2]=INS_HTS_WRITEPAGE;
			oCmd.Params[3]=nPage;
			Array.Copy(DataBuff,nIndex,oCmd.Params,4,4);
			Response oResp=m_oDevice.ExecuteCmd(oCmd);
			if(oResp.ErrorCode!=0)
			{
				m_iErrorCode=oResp.ErrorCode;
				return false;
			}
			return true;
		}

		/// <summary>
		/// 读一块
		/// </summary>
		/// <param name="nBlock">读块索引 0--1</param>
		/// <param name="DataBuff">数据缓冲</param>
		/// <param name="nIndex">DataBuff存放的位置</param>
		/// <returns>true:成功 false:失败</returns>
		public bool ReadBlock(byte nBlock,byte[] DataBuff,int nIndex)
		{
			// Same header as ReadPage, but a block reply must carry at least 16 bytes, which is
			// four pages' worth.
			Command oCmd  =new Command(LFReader.CLA_LF,LFReader.INS_LF_CARD,4);
			oCmd.Params[0]=0x00;
			oCmd.Params[1]=ICC_TYPE_HTS;
			oCmd.Params[2]=INS_HTS_READBLOCK;
			oCmd.Params[3]=nBlock;
			Response oResp=m_oDevice.ExecuteCmd(oCmd);
			if(oResp.ErrorCode!=0)
			{
				m_iErrorCode=oResp.ErrorCode;
				return false;
			}
			if(oResp.ParamsLen<16)
			{
				throw new DeviceException((int)DeviceException.DeviceExceptionCode.ECODE_UNDEFINEERROR);	
			}
			Array.Copy(oResp.Params,0,DataBuff,nIndex,16);
			return true;
		}
		
		/// <summary>
		/// 写一块
		/// </summary>
		/// <param name="nBlock">写块索引 0--1</param>
		/// <param name="DataBuff">数据缓冲</param>
		/// <param name="nIndex">DataBuff存放的位置</param>
		/// <returns>true:成功 false:失败</returns>
		public bool WriteBlock(byte nBlock,byte[] DataBuff,int nIndex)
		{
			// 20 parameter bytes: the 4-byte header plus 16 data bytes taken from DataBuff
			// starting at nIndex.
			Command oCmd  =new Command(LFReader.CLA_LF,LFReader.INS_LF_CARD,20);
			oCmd.Params[0]=0x00;
			oCmd.Params[1]=ICC_TYPE_HTS;
			oCmd.Params[2]=INS_HTS_WRITEBLOCK;
			oCmd.Params[3]=nBlock;
			Array.Copy(DataBuff,nIndex,oCmd.Params,4,16);
			Response oResp=m_oDevice.ExecuteCmd(oCmd);
			if(oResp.ErrorCode!=0)
			{
				m_iErrorCode=oResp.ErrorCode;
				return false;
			}
			return true;
		}

		/// <summary>
		/// 取消初始化
		/// </summary>
		/// <returns>true:成功 false:失败</returns>
		public bool Deactive()
		{
			// Sends the deactivate instruction with no page argument. m_uid keeps its value.
			Command oCmd  =new Command(LFReader.CLA_LF,LFReader.INS_LF_CARD,3);
			oCmd.Params[0]=0x00;
			oCmd.Params[1]=ICC_TYPE_HTS;
			oCmd.Params[2]=INS_HTS_DEACTIVE;
			Response oResp=m_oDevice.ExecuteCmd(oCmd);
			if(oResp.ErrorCode!=0)
			{
				m_iErrorCode=oResp.ErrorCode;
				return false;
			}
			return true;
		}

		/// <summary>
		/// 加锁--单一的加锁指令
		/// </summary>
		/// <param name="bMask">加锁mask</param>
		/// <returns>true:成功 false:失败</returns>
		public bool FuseData(byte bMask)
		{
			// Read-modify-write of page 1. The mask is ORed into byte 2, so this method can only
			// add fuse bits and never clears one. Bytes 0, 1 and 3 are written back unchanged.
			byte[] DataBuff=new byte[4];
			if(!ReadPage(1,DataBuff,0))
				return false;
			DataBuff[2]|=bMask;
			return WritePage(1,DataBuff,0);
		}

		/// <summary>
		/// 写配置--单一的写配置的指令
		/// </summary>
		/// <param name="bytConfig">要写的配置</param>
		/// <returns>true:成功 false:失败</returns>
		public bool WriteConfig(byte bytConfig)
		{
			// Page 1 is read first so that the other three bytes are kept when byte 1 is replaced.
			byte[] DataBuff=new byte[4];
			if(!ReadPage(1,DataBuff,0))
				return false;
			// If the byte already matches, the method returns true without writing, even when the
			// current config has its lock bit set.
			if(DataBuff[1]==bytConfig)
				return true;
			// The LOCK bit 0x02 in the current config blocks any change. The error code is set
			// here even though the reader reported none.
			if((DataBuff[1]&HTS_CONFIG_LOCK)!=0)
			{
				m_iErrorCode=(int)DeviceException.DeviceExceptionCode.ECODE_STANDARDE_CHIP_DATAERROR;
				return false;
			}
			DataBuff[1]=bytConfig;
			if(!WritePage(1,DataBuff,0))
				return false;
			// The page is read back to confirm the tag took the new byte. A mismatch is reported
			// as ECODE_STANDARDE_CHIP_DATAERROR.
			if(!ReadPage(1,DataBuff,0))
				return false;
			if(DataBuff[1]==bytConfig)
				return true;
			m_iErrorCode=(int)DeviceException.DeviceExceptionCode.ECODE_STANDARDE_CHIP_DATAERROR;
			return false;
		}

		/// <summary>
		/// (用于FDX会议用的各个模式)改变标签数据
		/// </summary>
		/// <param name="oIsoData">新数据</param>
		/// <returns>true:成功 false:失败</returns>
		public bool ChangeFDXB(ISO11784 oIsoData)
		{
			// The 16 bytes expected in block 1 come from the ISO11784 data's CreateFDXB bit
			// stream, converted by ToBytes.
			byte[] bytWrite=Miscellaneous.Assistant.ToBytes(oIsoData.CreateFDXB(),0,16,false);
			byte[] bytRead= new byte[16];
			if(!ReadBlock(1,bytRead,0))
				return false;
			// Block 1 is written only when it differs, and is then reread into bytRead so the
			// check below compares against what the tag now holds. If no write happened, the first
			// read is compared again.
			if(!(Miscellaneous.Assistant.IsEqual(bytRead,0,bytWrite,0,16)))
			{
				if(!WriteBlock(1,bytWrite,0))
					return false;
				if(!ReadBlock(1,bytRead,0))
					return false;
			}
			if(!(Miscellaneous.Assistant.IsEqual(bytRead,0,bytWrite,0,16)))
			{
				m_iErrorCode=(int)DeviceException.DeviceExceptionCode.ECODE_STANDARDE_CHIP_DATAERROR;
				return false;
			}
			return true;
		}

		/// <summary>
		/// 检查标签数据
		/// </summary>
		/// <param name="oIsoData">要检查的数据</param>
		/// <param name="bConfig">是否检查配置信息</param>
		/// <returns>true:匹配配置 false:不匹配配置</returns>
		public bool CheckFDXB(ISO11784 oIsoData,bool bConfig)
		{
			byte[] bytWrite=Miscellaneous.Assistant.ToBytes(oIsoData.CreateFDXB(),0,16,false);
			byte[] bytRead= new byte[16];
			if(!ReadBlock(1,bytRead,0))
				return false;
			// A data mismatch sets ECODE_STANDARDE_CHIP_DATAERROR.
			if(!(Miscellaneous.Assistant.IsEqual(bytRead,0,bytWrite,0,16)))
			{
				m_iErrorCode=(int)DeviceException.DeviceExceptionCode.ECODE_STANDARDE_CHIP_DATAERROR;
				return false;
			}
			if(bConfig)
			{
				byte[] bytePage=new byte[4];
				
				if(!ReadPage(1,bytePage,0))
					return false;
				// Only the coding, memory and mode bits count, so the lock and auth bits are
				// ignored. Example: byte 1 = 0x4A gives 0x4A & 0x7C = 0x48, which equals
				// BC|TTF128, so the result is true. A config mismatch returns false without
				// setting m_iErrorCode.
				if((bytePage[1]&HTS_CONFIG_CODEMASK)==(HTS_CONFIG_BC|HTS_CONFIG_TTF128))
					return true;
				else
					return false;
			}
			return true;
		}

		/// <summary>
		/// (用于FDX会议用的各个模式)配置成符合FDX规定的HitagS
		/// </summary>
		/// <param name="bLockConfig">配置锁定</param>
		/// <param name="bLockData">数据锁定</param>
		/// <returns>true:成功 false:失败</returns>
		public bool ConfigFDXB(bool bLockConfig,bool bLockData)
		{
			byte bConfig;
			// The config is 0x48 (BC|TTF128), or 0x4A with the lock bit added.
			if(bLockConfig)
				bConfig=HTS_CONFIG_BC|HTS_CONFIG_TTF128|HTS_CONFIG_LOCK;
			else
				bConfig=HTS_CONFIG_BC|HTS_CONFIG_TTF128;
			// The config is written before fusing because WriteConfig refuses any change once LOCK
			// is set. FuseData rereads page 1, so it keeps the config byte just written.
			if(!WriteConfig(bConfig))
				return false;
			// Locking the data fuses bits 0xC0, which cover pages 4-5 and 6-7.
			if(bLockData)
				return (FuseData(HTS_FUSE_P4_5|HTS_FUSE_P6_7));
			else 
				return true;
		}

		/// <summary>
		/// (用于FDX会议用的各个模式)锁定
		/// </summary>
		/// <param name="oIsoData">要匹配的数据</param>
		/// <param name="bLockConfig">配置锁定</param>
		/// <param name="bLockData">数据锁定</param>
		/// <returns>true:成功 false:失败</returns>
		public bool FuseFDXB(ISO11784 oIsoData,bool bLockConfig,bool bLockData)
		{
			// The data is checked, without the config, before anything is configured or fused, so
			// data that does not match is never locked.
			if(!CheckFDXB(oIsoData,false))
				return false;
			return ConfigFDXB(bLockConfig,bLockData);
		}

		/// <summary>
		/// (用于FDX会议用的各个模式)格式化
		/// </summary>
		/// <param name="oIsoData"></param>
		/// <param name="bLockConfig"></param>
		/// <returns>true:成功 false:失败</returns>
		public bool FormatFDXB(ISO11784 oIsoData,bool bLockConfig,bool bLoakData)
		{
			// The data is written first; the config and any locks are applied only after that
			// succeeds.
			if(!ChangeFDXB(oIsoData))
				return false;
			return ConfigFDXB(bLockConfig,bLoakData);
		}

		/// <summary>
		///(适用于10485,10984,11985)改变标签数据 
		/// </summary>
		/// <param name="oId64">新数据</param>
		/// <returns>true:成功 false:失败</returns>
		public bool ChangeId64(ID64 oId64)
		{
			// 8 expected bytes from the ID64's CreateFDX bit stream. Bytes 0-3 belong in page 4
			// and bytes 4-7 in page 5.
			byte[] bytWrite=Miscellaneous.Assistant.ToBytes(oId64.CreateFDX(),0,8,false);
			byte[] bytRead= new byte[8];
			if(!ReadPage(4,bytRead,0))
				return false;
			if(!ReadPage(5,bytRead,4))
				return false;
			// Each page is compared and written on its own, so a tag whose page 4 already matches
			// has only page 5 written.
			if(!(Miscellaneous.Assistant.IsEqual(bytRead,0,bytWrite,0,4)))
			{
				if(!(WritePage(4,bytWrite,0)))
					return false;
				if(!(ReadPage(4,bytRead,0)))
					return false;
				if(!(Miscellaneous.Assistant.IsEqual(bytRead,0,bytWrite,0,4)))
				{
					m_iErrorCode=(int)DeviceException.DeviceExceptionCode.ECODE_STANDARDE_CHIP_DATAERROR;
					return false;
				}
			}
			// bytRead[4..7] still holds page 5 from the earlier read, because the page 4 branch
			// only touches bytRead[0..3].
			if(!(Miscellaneous.Assistant.IsEqual(bytRead,4,bytWrite,4,4)))
			{
				if(!WritePage(5,bytWrite,4))
					return false;
				if(!ReadPage(5,bytRead,4))
					return false;
				if(!(Miscellaneous.Assistant.IsEqual(bytRead,4,bytWrite,4,4)))
				{
					m_iErrorCode=(int)DeviceException.DeviceExceptionCode.ECODE_STANDARDE_CHIP_DATAERROR;
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// 检查标签数据
		/// </summary>
		/// <param name="oId64">要检查的数据</param>
		/// <returns>true:匹配配置 false:不匹配配置</returns>
		public bool CheckId64(ID64 oId64)
		{
			byte[] bytWrite=Miscellaneous.Assistant.ToBytes(oId64.CreateFDX(),0,8,false);
			byte[] bytRead= new byte[8];
			if(!ReadPage(4,bytRead,0))
				return false;
			if(!ReadPage(5,bytRead,4))
				return false;
			// Compares all 8 bytes. A mismatch returns false without setting m_iErrorCode.
			return Miscellaneous.Assistant.IsEqual(bytRead,0,bytWrite,0,8);
		}

		/// <summary>
		/// 配置TTF64
		/// </summary>
		/// <param name="bLockConfig">配置锁定</param>
		/// <param name="bLockData">数据锁定</param>
		/// <returns>true:成功 false:失败</returns>
		public bool ConfigId64(bool bLockConfig,bool bLockData)
		{
			byte bConfig;
			// The config is 0x24 (2K|TTF64), or 0x26 with the lock bit, written before fusing for
			// the same reason as in ConfigFDXB.
			if(bLockConfig)
				bConfig=HTS_CONFIG_2K|HTS_CONFIG_TTF64|HTS_CONFIG_LOCK;
			else
				bConfig=HTS_CONFIG_2K|HTS_CONFIG_TTF64;
			if(!WriteConfig(bConfig))
				return false;
			// Locking the data fuses only bit 0x80, which covers pages 4-5, where ChangeId64
			// writes the ID.
			if(bLockData)
				return (FuseData(HTS_FUSE_P4_5));
			else 
				return true;
		}
		
		/// <summary>
		/// 加锁
		/// </summary>
		/// <param name="oCode">要匹配的数据</param>
		/// <param name="bLockConfig">配置锁定</param>
		/// <param name="bLockData">数据锁定</param>
		/// <returns>true:成功 false:失败</returns>
		public bool FuseId64(ID64 oCode,bool bLockConfig,bool bLockData)
		{
			// The ID is checked before configuring, so data that does not match is not locked.
			if(!CheckId64(oCode))
				return false;
			return ConfigId64(bLockConfig,bLockData);
		}

		/// <summary>
		/// 格式化
		/// </summary>
		/// <param name="oCode"></param>
		/// <param name="bLockConfig"></param>
		/// <returns>true:成功 false:失败</returns>
		public bool FormatId64(ID64 oCode,bool bLockConfig,bool bLockData)
		{
			if(!ChangeId64(oCode))
				return false;
			return ConfigId64(bLockConfig,bLockData);
		}

		/// <summary>
		/// 配置(适用于pigeon)
		/// </summary>
		/// <param name="bLockConfig">配置锁定</param>
		/// <param name="bLockData">数据锁定</param>
		/// <returns>true:成功 false:失败</returns>
		public bool ConfigPigeon(bool bLockConfig,bool bLockData)
		{
			byte bConfig;
			// The config is 0x34 (PIGEON2K|TTF64), or 0x36 with the lock bit. It differs from
			// ConfigId64 only in the memory bits.
			if(bLockConfig)
				bConfig=HTS_CONFIG_PIGEON2K|HTS_CONFIG_TTF64|HTS_CONFIG_LOCK;
			else
				bConfig=HTS_CONFIG_PIGEON2K|HTS_CONFIG_TTF64;
			if(!WriteConfig(bConfig))
				return false;
			if(bLockData)
				return (FuseData(HTS_FUSE_P4_5));
			else 
				return true;
		}

		/// <summary>
		/// 加锁（适用于pigeon)
		/// </summary>
		/// <param name="oCode">要匹配的数据</param>
		/// <param name="bLockConfig">配置锁定</param>
		/// <param name="bLockData">数据锁定</param>
		/// <returns>true:成功 false:失败</returns>
		public bool FusePigeon(ID64 oCode,bool bLockConfig,bool bLockData)
		{
			// Uses the same page 4-5 ID check as FuseId64 before applying the pigeon config.
			if(!CheckId64(oCode))
				return false;
			return ConfigPigeon(bLockConfig,bLockData);
		}

		/// <summary>
		/// 格式化（适用于pigeon)
		/// </summary>
		/// <param name="oCode"></param>
		/// <param name="bLockConfig"></param>
		/// <returns>true:成功 false:失败</returns>
		public bool FormatPigeon(ID64 oCode,bool bLockConfig,bool bLockData)
		{
			// Writes pages 4 and 5 the same way FormatId64 does, then applies the pigeon config.
			if(!ChangeId64(oCode))
				return false;
			return ConfigPigeon(bLockConfig,bLockData);
		}
	}
}
