// Stand-in for the Unify wiki's Advanced C# Messenger (one-argument form): a working event hub keyed by event name.
using System;
using System.Collections.Generic;

public static class Messenger<T>
{
    private static readonly Dictionary<string, Action<T>> listeners = new Dictionary<string, Action<T>>();

    public static void AddListener(string eventType, Action<T> handler)
    {
        listeners.TryGetValue(eventType, out Action<T> current);
        listeners[eventType] = current + handler;
    }

    public static void RemoveListener(string eventType, Action<T> handler)
    {
        if (listeners.TryGetValue(eventType, out Action<T> current))
        {
            current -= handler;
            if (current == null)
            {
                listeners.Remove(eventType);
            }
            else
            {
                listeners[eventType] = current;
            }
        }
    }
}
