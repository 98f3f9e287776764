// Stand-in for the background service, whose program is not part of this project: it serves
// FenraVio.RemotingInterface by .NET Remoting as the well-known singleton "PeldadorRemoting" on
// ServiceTcpPort, doing the work with the project's own classes (see PeldadorRemoting.cs). It runs
// until it is stopped.
using System;
using System.Configuration;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading;

namespace PeldadorService
{
    public class Program
    {
        public static void Main(string[] args)
        {
            int port = int.Parse(ConfigurationManager.AppSettings["ServiceTcpPort"] ?? "33946");
            ChannelServices.RegisterChannel(new TcpChannel(port), false);
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(PeldadorRemoting), "PeldadorRemoting", WellKnownObjectMode.Singleton);
            Console.WriteLine("PeldadorRemoting listening on tcp://localhost:" + port + "/PeldadorRemoting");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
