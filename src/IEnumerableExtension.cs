using System.Collections.Generic;

// Called as a plain static method: an extension named ToList would clash with System.Linq.
public static class IEnumerableExtension
{
    public static List<T> ToList<T>(IEnumerable<T> _items)
    {
        return _items != null ? new List<T>(_items) : new List<T>();
    }
}
