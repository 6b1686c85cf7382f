using System;
using System.Collections.Generic;

namespace ChartLib.Elements
{
    /// <summary>
    /// A list of handlers held in a public field: subscribers add themselves with +=, the owner
    /// raises them with Call and drops them all with Clear.
    /// </summary>
    public class SlimEventHandler
    {
        private readonly List<EventHandler> handlers = new List<EventHandler>();

        public static SlimEventHandler operator +(SlimEventHandler slim, EventHandler handler)
        {
            slim.handlers.Add(handler);
            return slim;
        }

        public static SlimEventHandler operator -(SlimEventHandler slim, EventHandler handler)
        {
            slim.handlers.Remove(handler);
            return slim;
        }

        public void Call(object sender)
        {
            foreach (EventHandler handler in handlers.ToArray())
            {
                handler(sender, EventArgs.Empty);
            }
        }

        public void Clear()
        {
            handlers.Clear();
        }
    }
}
