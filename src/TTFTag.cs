namespace DeviceSDK
{
	/// <summary>
	/// TTF(Tag Talks First)标签的基类，与读卡器绑定
	/// </summary>
	public abstract class TTFTag:CardBase
	{
		/// <summary>
		/// 普通构造函数
		/// </summary>
		/// <param name="oReader">标签绑定的阅读器</param>
		protected TTFTag(Device oReader):base(oReader)
		{
		}
	}
}
