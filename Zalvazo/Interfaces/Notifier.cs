using System;
using System.Collections.Generic;

namespace Zalvazo.Interfaces
{
    public delegate void Handler<T>(T args);

    /// <summary>
    /// An event that listeners register with; Broadcast hands the args to each of them.
    /// </summary>
    public interface INotify<T>
    {
        void Register(Handler<T> handler);
        void Unregister(Handler<T> handler);
        void Broadcast(T args);
    }

    /// <summary>
    /// Broadcast calls the optional first handler, then the registered handlers in the order they
    /// registered. Unregister removes a handler equal to the one given (same target and method),
    /// so callers may pass a new delegate instance.
    /// </summary>
    public class Notifier<T> : INotify<T>
    {
        private readonly List<Handler<T>> m_handlers = new List<Handler<T>>();

        public Handler<T> OptionalFirstHandler { get; set; }

        public void Register(Handler<T> handler)
        {
            lock (m_handlers) { m_handlers.Add(handler); }
        }

        public void Unregister(Handler<T> handler)
        {
            lock (m_handlers) { m_handlers.Remove(handler); }
        }

        public void Broadcast(T args)
        {
            if (OptionalFirstHandler != null)
            {
                OptionalFirstHandler(args);
            }
            Handler<T>[] handlers;
            // A copy, so a handler may register or unregister while the broadcast runs.
            lock (m_handlers) { handlers = m_handlers.ToArray(); }
            foreach (Handler<T> handler in handlers)
            {
                handler(args);
            }
        }
    }
}
