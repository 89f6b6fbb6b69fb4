// The client's network framework: message data as binary XML through DataContractSerializer with known types.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Xml;

namespace MessageCore
{
    internal static class MessageSerializer
    {
        // Every message has the same root element, so data can be read as a type with matching fields.
        private const string RootName = "Data";
        private const string MessageNamespacePrefix = "ShardsMessages";

        private static readonly ConcurrentDictionary<Type, DataContractSerializer> serializers = new ConcurrentDictionary<Type, DataContractSerializer>();
        private static readonly ConcurrentDictionary<Assembly, Type[]> knownTypes = new ConcurrentDictionary<Assembly, Type[]>();

        private static readonly Type[] payloadTypes =
        {
            typeof(bool), typeof(byte), typeof(int), typeof(uint), typeof(long), typeof(ulong),
            typeof(float), typeof(double), typeof(string),
        };

        public static byte[] Serialize(object _message)
        {
            // The buffer is read after the writer is disposed, so all written data is in it.
            var buffer = new MemoryStream();
            using (XmlDictionaryWriter writer = XmlDictionaryWriter.CreateBinaryWriter(buffer))
            {
                GetSerializer(_message.GetType()).WriteObject(writer, _message);
            }
            return buffer.ToArray();
        }

        public static T Deserialize<T>(byte[] _data)
        {
            // Null or empty data gives default(T), which is null for message classes.
            if (_data == null || _data.Length == 0)
            {
                return default(T);
            }
            // Max quotas put no limit on the size or depth of incoming data.
            using (XmlDictionaryReader reader = XmlDictionaryReader.CreateBinaryReader(_data, XmlDictionaryReaderQuotas.Max))
            {
                return (T)GetSerializer(typeof(T)).ReadObject(reader);
            }
        }

        private static Type[] GetKnownTypes(Assembly _assembly)
        {
            return knownTypes.GetOrAdd(_assembly, CollectKnownTypes);
        }

        private static DataContractSerializer GetSerializer(Type _type)
        {
            // One serializer per type, and the known types are collected once per assembly.
            return serializers.GetOrAdd(_type, t => new DataContractSerializer(t, RootName, "", GetKnownTypes(t.Assembly)));
        }

        // The message classes of the ShardsMessages namespaces, the types their fields use, every
        // subclass of those in the assembly, and each one-parameter generic subclass (such as
        // ClientMessageData<T>) closed over the plain payload types, the assembly's structs, an
        // array of its base and dictionaries keyed by its base or by string.
        private static Type[] CollectKnownTypes(Assembly _assembly)
        {
            Type[] all = LoadableTypes(_assembly).Where(IsContractCandidate).ToArray();
            var found = new HashSet<Type>();
            var pending = new Queue<Type>();

            Action<Type> add = null;
            add = t =>
            {
                // Open, pointer and by-ref types can't be serialized and add nothing.
                if (t == null || t.IsGenericParameter || t.IsPointer || t.IsByRef)
                {
                    return;
                }
                if (t.IsArray)
                {
                    // An array contributes only its element type.
                    add(t.GetElementType());
                    return;
                }
                if (t.IsGenericType)
                {
                    // Arguments are kept even when the generic type is from another assembly, as
                    // with List<T>.
                    foreach (Type argument in t.GetGenericArguments())
                    {
                        add(argument);
                    }
                }
                // Only closed, visible types of this assembly are kept.
                if (t.Assembly != _assembly || t.ContainsGenericParameters || !IsContractCandidate(t))
                {
                    return;
                }
                if (found.Add(t))
                {
                    pending.Enqueue(t);
                }
            };

            foreach (Type t in all.Where(t => t.Namespace != null && t.Namespace.StartsWith(MessageNamespacePrefix) && !t.ContainsGenericParameters))
            {
                add(t);
            }

            int lastCount = -1;
            // Repeats until nothing new is found, since a newly added subclass can bring in more
            // field types.
            while (found.Count != lastCount)
            {
                lastCount = found.Count;
                while (pending.Count > 0)
                {
                    Type t = pending.Dequeue();
                    foreach (FieldInfo field in t.GetFields(BindingFlags.Public | BindingFlags.Instance))
                    {
                        add(field.FieldType);
                    }
                    foreach (PropertyInfo property in t.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                    {
                        if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
                        {
                            add(property.PropertyType);
                        }
                    }
                    // Base classes join so their subclasses are picked up in the pass below.
                    add(t.BaseType);
                }

                Type[] bases = found.Where(t => t.IsClass).ToArray();
                foreach (Type t in all)
                {
                    if (!t.ContainsGenericParameters && bases.Any(b => t.IsSubclassOf(b)))
                    {
                        add(t);
                    }
                    else if (t.IsGenericTypeDefinition && t.GetGenericArguments().Length == 1 && bases.Contains(t.BaseType))
                    {
                        foreach (Type argument in PayloadsFor(t.BaseType, found))
                        {
                            add(t.MakeGenericType(argument));
                        }
                    }
                }
            }
            return found.ToArray();
        }

        private static IEnumerable<Type> PayloadsFor(Type _base, HashSet<Type> _found)
        {
            return payloadTypes
                .Concat(_found.Where(t => t.IsValueType && !t.IsEnum))
                .Concat(new[]
                {
                    _base.MakeArrayType(),
                    typeof(Dictionary<,>).MakeGenericType(_base, _base),
                    typeof(Dictionary<,>).MakeGenericType(typeof(string), _base),
                })
                .ToList();
        }

        private static bool IsContractCandidate(Type _type)
        {
            // Leaves out static classes, delegates and compiler-generated types.
            return _type.IsVisible
                && !_type.IsInterface
                && !(_type.IsAbstract && _type.IsSealed)
                && !typeof(Delegate).IsAssignableFrom(_type)
                && !_type.IsDefined(typeof(CompilerGeneratedAttribute), false);
        }

        private static IEnumerable<Type> LoadableTypes(Assembly _assembly)
        {
            try
            {
                return _assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // When some types fail to load, the ones that loaded are still used.
                return e.Types.Where(t => t != null);
            }
        }
    }
}
