// Stand-in for the SimpleJSON library (JSON, JSONNode, JSONClass, JSONData): a small tree of nodes
// whose parsing and writing System.Text.Json does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        /// <summary>The tree of a JSON text, or null when the text is not JSON.</summary>
        public static JSONNode Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            try
            {
                using (var doc = JsonDocument.Parse(text))
                    return JSONNode.From(doc.RootElement);
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }

    public abstract class JSONNode
    {
        /// <summary>A child by key; null when there is none or the node holds no keys.</summary>
        public virtual JSONNode this[string key]
        {
            get { return null; }
            set { throw new InvalidOperationException("A JSON value holds no keys."); }
        }

        /// <summary>The node's text: a value's own text, or the JSON text of an object.</summary>
        public abstract string Value { get; }

        /// <summary>The value as a whole number; 0 when it is not one.</summary>
        public int AsInt
        {
            get
            {
                return int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? n : 0;
            }
        }

        public JSONClass AsObject
        {
            get { return this as JSONClass; }
        }

        public virtual void Add(string key, JSONNode item)
        {
            throw new InvalidOperationException("A JSON value holds no keys.");
        }

        public static implicit operator string(JSONNode node)
        {
            return node == null ? null : node.Value;
        }

        public static implicit operator JSONNode(string value)
        {
            return new JSONData(value);
        }

        /// <summary>The node as JSON text.</summary>
        public override string ToString()
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                    Write(writer);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        internal abstract void Write(Utf8JsonWriter writer);

        internal static JSONNode From(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var obj = new JSONClass();
                    foreach (var p in e.EnumerateObject())
                        obj.Add(p.Name, From(p.Value));
                    return obj;
                case JsonValueKind.String:
                    return new JSONData(e.GetString());
                default:
                    // Numbers, true, false, null and arrays keep their JSON text.
                    return new JSONData(e.GetRawText(), true);
            }
        }
    }

    /// <summary>A JSON object: keys in the order they were added, each once.</summary>
    public class JSONClass : JSONNode
    {
        readonly List<KeyValuePair<string, JSONNode>> items = new List<KeyValuePair<string, JSONNode>>();

        public override JSONNode this[string key]
        {
            get
            {
                int i = IndexOf(key);
                return i < 0 ? null : items[i].Value;
            }
            set { Add(key, value); }
        }

        public override string Value
        {
            get { return ToString(); }
        }

        /// <summary>Sets the key's node, replacing one the key already has.</summary>
        public override void Add(string key, JSONNode item)
        {
            int i = IndexOf(key);
            var pair = new KeyValuePair<string, JSONNode>(key, item);
            if (i < 0)
                items.Add(pair);
            else
                items[i] = pair;
        }

        int IndexOf(string key)
        {
            return items.FindIndex(p => p.Key == key);
        }

        internal override void Write(Utf8JsonWriter writer)
        {
            writer.WriteStartObject();
            foreach (var p in items)
            {
                writer.WritePropertyName(p.Key);
                if (p.Value == null)
                    writer.WriteNullValue();
                else
                    p.Value.Write(writer);
            }
            writer.WriteEndObject();
        }
    }

    /// <summary>A JSON value. Made from a string it is a JSON string.</summary>
    public class JSONData : JSONNode
    {
        readonly string text;
        readonly bool raw;

        public JSONData(string value)
        {
            text = value;
        }

        /// <summary>A value read from JSON that is not a string: its JSON text as it came.</summary>
        internal JSONData(string json, bool raw)
        {
            text = json;
            this.raw = raw;
        }

        public override string Value
        {
            get { return text; }
        }

        internal override void Write(Utf8JsonWriter writer)
        {
            if (raw)
                writer.WriteRawValue(text);
            else if (text == null)
                writer.WriteNullValue();
            else
                writer.WriteStringValue(text);
        }
    }
}
