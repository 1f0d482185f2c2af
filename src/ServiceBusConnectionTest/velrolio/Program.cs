/*
 * Connects to a Service Bus topic subscription over AMQP WebSockets with a SAS token, then polls
 * it forever, printing each message body or a note when nothing arrives.
 */
using System;
using System.Linq;
using Azure;
using Azure.Messaging.ServiceBus;

namespace velrolio
{
    class Program
    {
        static void Main(string[] args)
        {
            string subscription = "sub-store-1";
            // args[0] must hold the namespace and args[1] the SAS token; with fewer than two
            // arguments this throws IndexOutOfRangeException.
            string sasToken = args[1];
            AzureSasCredential credential = new AzureSasCredential(sasToken);
            
            Console.WriteLine("Beginning to read messages from " + subscription);

            ServiceBusClientOptions options = new ServiceBusClientOptions();
            options.TransportType = ServiceBusTransportType.AmqpWebSockets;
            ServiceBusClient client = new ServiceBusClient(args[0], credential, options);
            // ReceiveAndDelete removes each message on delivery, so no completion call follows and
            // a received message is not redelivered.
            ServiceBusReceiver receiver = client.CreateReceiver("CharmCloud2StoreTopic", subscription, new ServiceBusReceiverOptions { ReceiveMode = ServiceBusReceiveMode.ReceiveAndDelete });
            while (true) {
                // Blocks up to five seconds, yielding null when no message arrives in that window.
                ServiceBusReceivedMessage result = receiver.ReceiveMessageAsync(new TimeSpan(0, 0, 5)).Result;
                if (result == null) {
                    Console.WriteLine("Received nothing...");
                }
                else {
                    BinaryData body = result.Body;
                    // Concatenation calls BinaryData.ToString, which decodes the body bytes as
                    // UTF-8.
                    Console.WriteLine("Received Something " + body);
                }
                
            }
        }
    }
}
