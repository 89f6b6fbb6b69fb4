// Stand-in for the game server's scripts sending any client message: ".x send NAME {json}" to this session,
// ".x sendall NAME {json}" to every session in the world. NAME is the message's MessageName or class name; the
// JSON gives its fields (MessageJson reads them into the client's own message classes).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using ShardsMessages.RegionToClient;

namespace GameServer
{
    internal partial class GameplayServer
    {
        private void SendCommand(GameSession _session, string _command, string _line)
        {
            string rest = _line.Trim().Substring(_command.Length).Trim();
            int space = rest.IndexOf(' ');
            string name = space < 0 ? rest : rest.Substring(0, space);
            string json = space < 0 ? "{}" : rest.Substring(space + 1);
            object message;
            string messageName;
            try
            {
                Type type = MessageJson.MessageType(name, out messageName);
                using (JsonDocument document = JsonDocument.Parse(json))
                {
                    message = MessageJson.Read(document.RootElement, type);
                }
            }
            catch (Exception e)
            {
                Info(_session, "send: " + e.Message);
                return;
            }
            if (_command == "sendall")
            {
                ToWorld(messageName, message);
            }
            else
            {
                Send(_session.Id, messageName, message);
            }
        }
    }

    // JSON into the client's message classes by their public fields. An object fills its class, or the subclass
    // its "$type" names (e.g. ObjectEventEffectData, BaseEntity, SharedObjectPropertyBool, LabelFormat); an array
    // fills an array, or a struct's fields in order (a Vec3 as [x, y, z]); enums take their names. Script data
    // (ClientMessageData) is a string, a number (double), true/false, an array, an object (a dictionary keyed by
    // strings), or {"$type": T, "Value": v} for any other payload T (ulong, int, float, Vec3, ...).
    internal static class MessageJson
    {
        private static readonly Type[] types = typeof(WorldStateMessage).Assembly.GetTypes();

        private static readonly Dictionary<string, Type> payloads = new Dictionary<string, Type>
        {
            { "string", typeof(string) }, { "double", typeof(double) }, { "bool", typeof(bool) }, { "ulong", typeof(ulong) },
            { "long", typeof(long) }, { "int", typeof(int) }, { "uint", typeof(uint) }, { "float", typeof(float) }, { "byte", typeof(byte) },
        };

        public static Type MessageType(string _name, out string _messageName)
        {
            foreach (Type type in types)
            {
                FieldInfo field = type.GetField("MessageName", BindingFlags.Public | BindingFlags.Static);
                string messageName = field != null && field.IsLiteral ? (string)field.GetValue(null) : null;
                if (messageName != null && (messageName == _name || type.Name == _name))
                {
                    _messageName = messageName;
                    return type;
                }
            }
            throw new ArgumentException("no message named " + _name);
        }

        public static object Read(JsonElement _json, Type _type)
        {
            if (_json.ValueKind == JsonValueKind.Null)
            {
                return null;
            }
            if (_type == typeof(ClientMessageData))
            {
                return ReadData(_json);
            }
            if (_type == typeof(string) || _type.IsPrimitive)
            {
                return _json.Deserialize(_type);
            }
            if (_type.IsEnum)
            {
                return _json.ValueKind == JsonValueKind.String ? Enum.Parse(_type, _json.GetString(), true) : Enum.ToObject(_type, _json.GetInt64());
            }
            if (_type.IsArray)
            {
                JsonElement[] items = _json.EnumerateArray().ToArray();
                Array array = Array.CreateInstance(_type.GetElementType(), items.Length);
                for (int i = 0; i < items.Length; i++)
                {
                    array.SetValue(Read(items[i], _type.GetElementType()), i);
                }
                return array;
            }
            if (typeof(IDictionary).IsAssignableFrom(_type))
            {
                IDictionary dictionary = (IDictionary)Activator.CreateInstance(_type);
                Type[] keyValue = _type.GetGenericArguments();
                foreach (JsonProperty property in _json.EnumerateObject())
                {
                    dictionary[Read(JsonSerializer.SerializeToElement(property.Name), keyValue[0])] = Read(property.Value, keyValue[1]);
                }
                return dictionary;
            }
            FieldInfo[] fields = _type.GetFields(BindingFlags.Public | BindingFlags.Instance);
            if (_json.ValueKind == JsonValueKind.Array)
            {
                object value = Activator.CreateInstance(_type);
                JsonElement[] items = _json.EnumerateArray().ToArray();
                for (int i = 0; i < items.Length && i < fields.Length; i++)
                {
                    fields[i].SetValue(value, Read(items[i], fields[i].FieldType));
                }
                return value;
            }
            JsonElement tag;
            Type type = _json.TryGetProperty("$type", out tag) ? Subclass(_type, tag.GetString()) : _type;
            object obj = Activator.CreateInstance(type);
            foreach (JsonProperty property in _json.EnumerateObject().Where(p => p.Name != "$type"))
            {
                FieldInfo field = type.GetField(property.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (field == null)
                {
                    throw new ArgumentException(type.Name + " has no field " + property.Name);
                }
                field.SetValue(obj, Read(property.Value, field.FieldType));
            }
            return obj;
        }

        public static ClientMessageData Data(string _json)
        {
            using (JsonDocument document = JsonDocument.Parse(_json))
            {
                return ReadData(document.RootElement);
            }
        }

        private static ClientMessageData ReadData(JsonElement _json)
        {
            Type payload;
            JsonElement tag;
            switch (_json.ValueKind)
            {
                case JsonValueKind.String:
                    payload = typeof(string);
                    break;
                case JsonValueKind.Number:
                    payload = typeof(double);
                    break;
                case JsonValueKind.True:
                case JsonValueKind.False:
                    payload = typeof(bool);
                    break;
                case JsonValueKind.Array:
                    payload = typeof(ClientMessageData[]);
                    break;
                default:
                    if (!_json.TryGetProperty("$type", out tag))
                    {
                        payload = typeof(Dictionary<ClientMessageData, ClientMessageData>);
                        break;
                    }
                    string name = tag.GetString();
                    payload = payloads.GetValueOrDefault(name) ?? types.FirstOrDefault(t => t.IsValueType && t.Name == name);
                    if (payload == null)
                    {
                        throw new ArgumentException("no script data type " + name);
                    }
                    _json = _json.GetProperty("Value");
                    break;
            }
            Type data = typeof(ClientMessageData<>).MakeGenericType(payload);
            return (ClientMessageData)Activator.CreateInstance(data, Read(_json, payload));
        }

        private static Type Subclass(Type _base, string _name)
        {
            Type type = types.FirstOrDefault(t => _base.IsAssignableFrom(t) && (t.Name == _name || t.FullName == _name));
            if (type == null)
            {
                throw new ArgumentException("no " + _base.Name + " named " + _name);
            }
            return type;
        }
    }
}
