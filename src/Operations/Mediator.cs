using System;
using System.Collections.Generic;

namespace Manager.Operations
{
    /// <summary>
    /// Passes messages between the parts of the program by token, synchronously.
    /// </summary>
    public static class Mediator
    {
        private static readonly Dictionary<string, List<Action<object>>> _subscribers = new Dictionary<string, List<Action<object>>>();

        public static void Register(string token, Action<object> callback)
        {
            if (!_subscribers.TryGetValue(token, out var callbacks))
                _subscribers[token] = callbacks = new List<Action<object>>();
            callbacks.Add(callback);
        }

        public static void Publish(string token, object args)
        {
            if (_subscribers.TryGetValue(token, out var callbacks))
                foreach (var callback in callbacks)
                    callback(args);
        }
    }
}
