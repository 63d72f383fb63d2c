/*
 * Contract for a reader: port binding, opening and closing, and the command and response exchange.
 */
using System;

namespace DeviceSDK
{
  public interface IDevice : IDisposable
  {
		IPacketPort Port
		{
			get;
		}

		void Attach( IPacketPort oPort );
		void Detach();

		bool Open();
		void Close();
		bool IsValid { get;}
		void SendCmd( Command oCmd );
		Response ReceiveRsp();
		Response ExecuteCmd( Command oCmd );
  }


}
