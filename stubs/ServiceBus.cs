// Stand-in for a Service Bus namespace: each line of standard input is a message.
#:sdk Microsoft.NET.Sdk.Web
#:package AMQPNetLite.Core@2.5.5
using System.Net.Sockets;
using System.Net.WebSockets;
using Amqp;
using Amqp.Framing;
using Amqp.Listener;
using Amqp.Sasl;

// Relays WebSocket AMQP clients to a local listener serving one subscription; every CBS token
// request gets status 200, whereas Service Bus validates the token.
var host = new ContainerHost(new Address("amqp://localhost"));
host.Listeners[0].SASL.EnableMechanism("MSSBCBS", SaslProfile.Anonymous);
host.RegisterRequestProcessor("$cbs", new Cbs());
host.RegisterMessageSource("/CharmCloud2StoreTopic/Subscriptions/sub-store-1", new Lines());
host.Open();
var app = WebApplication.Create();
app.UseWebSockets();
app.Run(async context =>
{
    using var stream = WebSocketStream.Create(await context.WebSockets.AcceptWebSocketAsync("amqp"), WebSocketMessageType.Binary);
    using var amqp = new TcpClient("localhost", 5672).GetStream();
    await Task.WhenAny(stream.CopyToAsync(amqp), amqp.CopyToAsync(stream));
});
app.Run("https://localhost");

class Cbs : IRequestProcessor
{
    public int Credit => 10;
    public void Process(RequestContext request) => request.Complete(new Message { ApplicationProperties = new ApplicationProperties { ["status-code"] = 200 } });
}

class Lines : IMessageSource
{
    public async Task<ReceiveContext> GetMessageAsync(ListenerLink link) =>
        new ReceiveContext(link, new Message { BodySection = new Data { Binary = System.Text.Encoding.UTF8.GetBytes(await Console.In.ReadLineAsync() ?? await new TaskCompletionSource<string>().Task) } });
    public void DisposeMessage(ReceiveContext receive, DispositionContext disposition) => disposition.Complete();
}
