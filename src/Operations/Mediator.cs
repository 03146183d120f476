using System;
using System.Collections.Generic;

namespace Manager.Operations
{
    /// <summary>
    /// Passes messages between the parts of the program by token, synchronously.
    /// </summary>
    public static class Mediator
    {
        private static readonly Dictionary<string, Action<object>> _subscribers = new Dictionary<string, Action<object>>();

        public static void Register(string token, Action<object> callback) =>
            _subscribers[token] = _subscribers.GetValueOrDefault(token) + callback;

        public static void Publish(string token, object args) => _subscribers.GetValueOrDefault(token)?.Invoke(args);
    }
}
