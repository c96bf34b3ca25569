using System;
using System.ServiceModel;

namespace KactusDiscovery
{
	/// <summary>
	/// Opens a channel of the contract T to the application server at valueA (host name or address)
	/// and valueB (TCP port). The contract requires a session, so the binding is net.tcp.
	/// </summary>
	public class ServiceWrapper<T>
	{
		public ServiceWrapper(String valueA, String valueB)
		{
			ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/"));
			Channel = factory.CreateChannel();
		}

		public T Channel { get; private set; }
	}
}
