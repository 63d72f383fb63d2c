/*
 * Binds a card object to a reader device and a slot number, and exposes the bound reader, the slot
 * and a stored error code. Binding can happen at construction or later through Attach. Detach
 * clears the reader and resets the slot to 0.
 */
namespace DeviceSDK
{
	/// <summary>
    /// 卡类的基类。提供与读卡器及卡槽的绑定，以及错误代码的获取。
	/// </summary>
    public abstract class CardBase
	{
		protected IDevice m_oDevice;
		protected byte m_nSlot;
		protected int m_iErrorCode;

        public IDevice Reader
        {
            get
            {
                return m_oDevice;
            }
        }

        /** 与读卡器对象绑定 */
        public void Attach(IDevice oDevice, byte nSlot)
        {
            m_oDevice = oDevice;
            m_nSlot = nSlot;
        }
        /** 与读卡器对象绑定，Slot则为0 */
        public void Attach(IDevice oDevice)
        {
            m_oDevice = oDevice;
            m_nSlot = 0;
        }
        /** 解除与读卡器对象的绑定关系 */
        public void Detach()
        {
            m_oDevice = null;
            m_nSlot = 0;
        }        

		public byte Slot 
		{
			get
			{
				return m_nSlot;
			}
		}

		public int ErrorCode 
		{
			get
			{
				return m_iErrorCode;
			}
		}

		protected CardBase()
		{}

        /// <summary>
        /// Leaving out the slot binds to slot 0, the same result as Attach(IDevice).
        /// </summary>
        protected CardBase(IDevice oDevice)
            : this (oDevice, 0)
        {
        }

        protected CardBase(IDevice oDevice, byte nSlot)
        {
            m_oDevice = oDevice;
            m_nSlot = nSlot;
        }
    }
}
