// Stand-in for the channel wrapper of the app server's discovery library, which can't be had: it
// opens a WCF channel of contract T over net.tcp to servicePath under baseAddress.
using System;
using System.ServiceModel;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string baseAddress, string servicePath)
        {
            var address = new EndpointAddress(new Uri(new Uri(baseAddress), servicePath));
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), address).CreateChannel();
        }

        public T Channel { get; }
    }
}
