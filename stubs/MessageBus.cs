// Stand-in for the Messaging library, the bus that carries the updater's messages to its tray window:
// Send hands each message to the handlers subscribed to its type.
using System;
using System.Collections.Generic;

namespace Messaging
{
    public static class MessageBus
    {
        private static readonly Dictionary<Type, List<Delegate>> Handlers = new Dictionary<Type, List<Delegate>>();

        public static void Subscribe<T>(Action<T> handler)
        {
            if (!Handlers.ContainsKey(typeof(T))) Handlers[typeof(T)] = new List<Delegate>();
            Handlers[typeof(T)].Add(handler);
        }

        public static void Send<T>(T message)
        {
            List<Delegate> handlers;
            if (!Handlers.TryGetValue(typeof(T), out handlers)) return;
            foreach (Action<T> handler in handlers) handler(message);
        }
    }
}

namespace Messaging.Messages
{
    public class ShowMessage
    {
        public string Message { get; set; }
    }

    public class BalloonMessage
    {
        public string Message { get; set; }
    }

    public class ErrorMessage
    {
        public string Error { get; set; }
    }
}
