using System.IO;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;

namespace Automation
{
  /// <summary>
  /// Client sink placed after the binary formatter: it reads each reply into memory and closes the
  /// reply stream. Mono's remoting HTTP client leaves that stream open, which keeps its connection
  /// busy, so without this every call leaks a connection and the third call to a server stalls.
  /// </summary>
  public class ResponseClosingSinkProvider : IClientChannelSinkProvider
  {
    public IClientChannelSinkProvider Next { get; set; }

    public IClientChannelSink CreateSink(IChannelSender channel, string url, object remoteChannelData)
    {
      return new Sink(Next.CreateSink(channel, url, remoteChannelData));
    }

    class Sink : BaseChannelSinkWithProperties, IClientChannelSink
    {
      readonly IClientChannelSink next;

      public Sink(IClientChannelSink next) { this.next = next; }

      public IClientChannelSink NextChannelSink { get { return next; } }

      public void ProcessMessage(IMessage msg, ITransportHeaders requestHeaders, Stream requestStream,
        out ITransportHeaders responseHeaders, out Stream responseStream)
      {
        Stream reply;
        next.ProcessMessage(msg, requestHeaders, requestStream, out responseHeaders, out reply);
        responseStream = new MemoryStream();
        reply.CopyTo(responseStream);
        reply.Close();
        responseStream.Position = 0;
      }

      public void AsyncProcessRequest(IClientChannelSinkStack sinkStack, IMessage msg, ITransportHeaders headers, Stream stream)
      {
        next.AsyncProcessRequest(sinkStack, msg, headers, stream);
      }

      public void AsyncProcessResponse(IClientResponseChannelSinkStack sinkStack, object state, ITransportHeaders headers, Stream stream)
      {
        sinkStack.AsyncProcessResponse(headers, stream);
      }

      public Stream GetRequestStream(IMessage msg, ITransportHeaders headers)
      {
        return next.GetRequestStream(msg, headers);
      }
    }
  }
}
