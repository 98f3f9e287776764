// Stand-in for System.Runtime.Remoting.Channels.Tcp.TcpChannel. Every call site registers its
// channel with ChannelServices.RegisterChannel(chan, true), and Mono's TcpChannel is not an
// ISecurableChannel, so that throws. This client channel hands on to Mono's TcpClientChannel, with
// its properties (such as "name"), and accepts the security flag, but it secures nothing: Windows'
// Negotiate security is not on this machine. It is compiled into each assembly that makes a
// TcpChannel, where a type of the same assembly takes precedence over Mono's (warning CS0436).
using System.Runtime.Remoting.Messaging;

namespace System.Runtime.Remoting.Channels.Tcp
{
    internal class TcpChannel : IChannelSender, ISecurableChannel
    {
        private readonly TcpClientChannel client;

        public TcpChannel(System.Collections.IDictionary properties, IClientChannelSinkProvider clientSinkProvider, IServerChannelSinkProvider serverSinkProvider)
        {
            client = new TcpClientChannel(properties, clientSinkProvider);
        }

        public bool IsSecured { get; set; }

        public string ChannelName
        {
            get { return client.ChannelName; }
        }

        public int ChannelPriority
        {
            get { return client.ChannelPriority; }
        }

        public string Parse(string url, out string objectURI)
        {
            return client.Parse(url, out objectURI);
        }

        public IMessageSink CreateMessageSink(string url, object remoteChannelData, out string objectURI)
        {
            return client.CreateMessageSink(url, remoteChannelData, out objectURI);
        }
    }
}
