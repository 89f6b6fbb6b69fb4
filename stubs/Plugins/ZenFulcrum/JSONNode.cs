// Stand-in for ZenFulcrum Embedded Browser's JSONNode: a working JSON value; parsing and writing go through System.Text.Json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

namespace ZenFulcrum.EmbeddedBrowser
{
    public class JSONNode
    {
        public enum NodeType
        {
            Null,
            Array,
            Object,
            String,
            Number,
            Bool,
            Invalid,
        }

        private List<JSONNode> arrayValue;
        private Dictionary<string, JSONNode> objectValue;
        private string stringValue;
        private double numberValue;
        private bool boolValue;

        public JSONNode(NodeType type = NodeType.Null)
        {
            Type = type;
            if (type == NodeType.Array)
            {
                arrayValue = new List<JSONNode>();
            }
            else if (type == NodeType.Object)
            {
                objectValue = new Dictionary<string, JSONNode>();
            }
        }

        public NodeType Type { get; private set; }

        public static JSONNode InvalidNode => new JSONNode(NodeType.Invalid);

        public JSONNode this[int index]
        {
            get
            {
                return arrayValue != null && index >= 0 && index < arrayValue.Count ? arrayValue[index] : InvalidNode;
            }
            set
            {
                if (arrayValue == null)
                {
                    throw new InvalidOperationException("JSONNode is not an array");
                }
                while (arrayValue.Count <= index)
                {
                    arrayValue.Add(new JSONNode());
                }
                arrayValue[index] = value ?? new JSONNode();
            }
        }

        public JSONNode this[string key]
        {
            get
            {
                return objectValue != null && key != null && objectValue.TryGetValue(key, out JSONNode node) ? node : InvalidNode;
            }
            set
            {
                if (objectValue == null)
                {
                    throw new InvalidOperationException("JSONNode is not an object");
                }
                objectValue[key] = value ?? new JSONNode();
            }
        }

        public static JSONNode Parse(string json)
        {
            using (JsonDocument document = JsonDocument.Parse(json))
            {
                return FromElement(document.RootElement);
            }
        }

        private static JSONNode FromElement(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    JSONNode obj = new JSONNode(NodeType.Object);
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        obj.objectValue[property.Name] = FromElement(property.Value);
                    }
                    return obj;
                case JsonValueKind.Array:
                    JSONNode array = new JSONNode(NodeType.Array);
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        array.arrayValue.Add(FromElement(item));
                    }
                    return array;
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    return element.GetDouble();
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return element.GetBoolean();
                default:
                    return new JSONNode();
            }
        }

        public string AsJSON
        {
            get
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    using (Utf8JsonWriter writer = new Utf8JsonWriter(stream))
                    {
                        Write(writer);
                    }
                    return Encoding.UTF8.GetString(stream.ToArray());
                }
            }
        }

        private void Write(Utf8JsonWriter writer)
        {
            switch (Type)
            {
                case NodeType.Array:
                    writer.WriteStartArray();
                    foreach (JSONNode item in arrayValue)
                    {
                        item.Write(writer);
                    }
                    writer.WriteEndArray();
                    break;
                case NodeType.Object:
                    writer.WriteStartObject();
                    foreach (KeyValuePair<string, JSONNode> pair in objectValue)
                    {
                        writer.WritePropertyName(pair.Key);
                        pair.Value.Write(writer);
                    }
                    writer.WriteEndObject();
                    break;
                case NodeType.String:
                    writer.WriteStringValue(stringValue);
                    break;
                case NodeType.Number:
                    writer.WriteNumberValue(numberValue);
                    break;
                case NodeType.Bool:
                    writer.WriteBooleanValue(boolValue);
                    break;
                default:
                    writer.WriteNullValue();
                    break;
            }
        }

        public override string ToString()
        {
            return AsJSON;
        }

        public static implicit operator JSONNode(string value)
        {
            return value == null ? new JSONNode() : new JSONNode(NodeType.String) { stringValue = value };
        }

        public static implicit operator JSONNode(double value)
        {
            return new JSONNode(NodeType.Number) { numberValue = value };
        }

        public static implicit operator JSONNode(int value)
        {
            return new JSONNode(NodeType.Number) { numberValue = value };
        }

        public static implicit operator JSONNode(bool value)
        {
            return new JSONNode(NodeType.Bool) { boolValue = value };
        }

        public static implicit operator string(JSONNode node)
        {
            switch (node?.Type)
            {
                case NodeType.String:
                    return node.stringValue;
                case NodeType.Number:
                    return node.numberValue.ToString(CultureInfo.InvariantCulture);
                case NodeType.Bool:
                    return node.boolValue ? "true" : "false";
                case NodeType.Array:
                case NodeType.Object:
                    return node.AsJSON;
                default:
                    return null;
            }
        }

        public static implicit operator double(JSONNode node)
        {
            switch (node?.Type)
            {
                case NodeType.Number:
                    return node.numberValue;
                case NodeType.Bool:
                    return node.boolValue ? 1 : 0;
                case NodeType.String:
                    return double.TryParse(node.stringValue, NumberStyles.Float, CultureInfo.InvariantCulture, out double parsed) ? parsed : 0;
                default:
                    return 0;
            }
        }

        public static implicit operator int(JSONNode node)
        {
            return (int)(double)node;
        }

        public static implicit operator bool(JSONNode node)
        {
            switch (node?.Type)
            {
                case NodeType.Bool:
                    return node.boolValue;
                case NodeType.Number:
                    return node.numberValue != 0;
                case NodeType.String:
                    return node.stringValue == "true";
                default:
                    return false;
            }
        }
    }
}
