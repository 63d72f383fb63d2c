namespace DeviceSDK
{
	/// <summary>
	/// 命令类
	/// </summary>
	public class Command
	{
		// 命令参数
		private byte[] m_params;

		/// <summary>
		/// 命令集
		/// </summary>
		private byte m_bytCmdClass, m_bytCmdIns;
						
		/// <summary>
		/// 命令集
		/// </summary>
		public byte Cla
		{
		   get{return m_bytCmdClass;}
		   set{m_bytCmdClass=value;}		
		}

		/// <summary>
		/// 命令
		/// </summary>
		public byte Ins
		{
			get{return m_bytCmdIns;}
			set{m_bytCmdIns=value;}	
		}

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
				// Adds four header bytes to the parameters: 3 params give 7.
				return (short)(ParamsLen+4);
			}
		}

		/// <summary>
		///构造函数
		/// </summary>
		/// <param name="bytCla">命令集</param>
		/// <param name="bytIns">命令</param>
		/// <param name="iLen">命令参数长度</param>
		public Command(byte bytCla,byte bytIns,short iLen)
		{
			Cla=bytCla;
			Ins=bytIns;
			// A zero length leaves Params null. ParamsLen still reports 0, but indexing Params
			// would throw.
			if(iLen==0)
			{
				m_params=null;
				return;
			}
			m_params=new byte[iLen];
		}
	}
}
