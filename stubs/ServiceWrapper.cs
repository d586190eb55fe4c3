// Stand-in for the channel wrapper of the app server's discovery library, which can't be had: it
// opens a WCF channel of contract T over net.tcp to the service path valueB under the base address valueA.
using System;
using System.ServiceModel;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string valueA, string valueB)
        {
            var address = new EndpointAddress(new Uri(new Uri(valueA), valueB));
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), address).CreateChannel();
        }

        public T Channel { get; }
    }
}
