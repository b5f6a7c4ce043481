using System.ServiceModel;

namespace KactusDiscovery
{
	public class ServiceWrapper<T>
	{
		public T Channel { get; private set; }

		// server es "host:puerto"; service, el nombre del servicio en ese servidor
		public ServiceWrapper(string server, string service)
		{
			// SecurityMode.None has to match the server's binding, or connecting fails.
			Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), "net.tcp://" + server + "/" + service).CreateChannel();
		}
	}
}
