using System;
using System.Messaging;
using MideVio.Neo.QueueMessage;

namespace MideVio.Neo.InfoRequestProcessor.Tests
{
    /// <summary>
    /// Private queues of the broker, named anew for each test.
    /// </summary>
    internal static class Queues
    {
        public static string NewPath()
        {
            return @".\private$\test" + Guid.NewGuid().ToString("N");
        }

        /// <summary>Sends a message and returns it with the Id that sending gave it.</summary>
        public static Message Send(string path, object body, string correlationId)
        {
            Message message = new Message(body);
            if (correlationId != null) message.CorrelationId = correlationId;
            using (MessageQueue queue = new MessageQueue(path)) queue.Send(message);
            return message;
        }

        /// <summary>Receives a message as the service reads it: CorrelationId and XML body included.</summary>
        public static Message Receive(string path, Type bodyType, int seconds)
        {
            using (MessageQueue queue = new MessageQueue(path))
            {
                queue.MessageReadPropertyFilter.CorrelationId = true;
                queue.Formatter = new XmlMessageFormatter(new Type[] { bodyType });
                return queue.Receive(TimeSpan.FromSeconds(seconds));
            }
        }

        public static NeoAbortInfoMessage InfoRequest()
        {
            return new NeoAbortInfoMessage { RequestOwner = new RequestOwnerType { locationName = "Plant", locationNo = "7", name = "Operator" } };
        }
    }
}
