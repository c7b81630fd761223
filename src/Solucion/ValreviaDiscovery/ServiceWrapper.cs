using System.ServiceModel;

namespace ValreviaDiscovery
{
    // Abre el canal WCF hacia el servidor de aplicaciones: host y puerto.
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string puerto)
        {
            // No transport security; the address always ends in /KSoConseWCF, so the server must
            // listen there.
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + host + ":" + puerto + "/KSoConseWCF")).CreateChannel();
        }
    }
}
