// Stand-in for the application server: hosts ServidorKSoConse at net.tcp://localhost:PORT/KSoConseWCF.
// mono KSoConseWCF.exe [port]   (8523 by default)
using System;
using System.ServiceModel;
using System.Threading;
using KSoConseBD.ServiceReference;

namespace KSoConseWCF
{
    public static class Program
    {
        public static ServiceHost Abrir(int puerto)
        {
            ServiceHost host = new ServiceHost(typeof(ServidorKSoConse));
            host.AddServiceEndpoint(typeof(IKSoConseWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + puerto + "/KSoConseWCF");
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            int puerto = args.Length > 0 ? int.Parse(args[0]) : 8523;
            Abrir(puerto);
            Console.WriteLine("KSoConseWCF escuchando en net.tcp://localhost:" + puerto + "/KSoConseWCF (Ctrl+C para salir)");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
