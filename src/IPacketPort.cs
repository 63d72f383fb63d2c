using System;

namespace DeviceSDK
{
	/// <summary>
	/// 包端口：以数据包为单位与读卡器通信
	/// </summary>
	public interface IPacketPort:IDisposable
	{
		bool Open();
		void Close();
		bool IsOpen { get;}
		void Clear();
		/** 数据包能接受的最大字节数 */
		byte MaxPacketSize { get;}
		void SendPacket(FVPacket oPacket);
		FVPacket ReceivePacket();
	}

	/// <summary>
	/// 字节端口
	/// </summary>
	public interface IBytePort
	{
	}

	/// <summary>
	/// 通信端口
	/// </summary>
	public interface ICommPort
	{
	}
}
