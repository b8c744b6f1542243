using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Gives a WCF client channel for T at net.tcp://{host:port}/{service}, over net.tcp with no
    /// security. The contract requires a session, which net.tcp gives.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            var address = new EndpointAddress("net.tcp://" + valueA + "/" + valueB);
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), address).CreateChannel();
        }
    }
}
