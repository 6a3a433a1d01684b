using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds a WCF session channel of contract T to the application server at
    /// net.tcp://host:port/.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel;

        public ServiceWrapper(string host, string port)
        {
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + host + ":" + port + "/")).CreateChannel();
        }
    }
}
