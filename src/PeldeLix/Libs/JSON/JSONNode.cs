using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace PeldeLix.Libs.JSON
{
    /// <summary>
    /// Any JSON value. A key or index that is not there reads as a null node: it compares equal to
    /// null and reads as 0, false, a null string, a null object or an empty array.
    /// </summary>
    public abstract class JSONNode
    {
        internal static readonly JSONNode Missing = new JSONData(null, false);

        public virtual JSONNode this[string key]
        {
            get { return Missing; }
            set { throw new InvalidOperationException("Only a JSON object has keys."); }
        }

        public virtual JSONNode this[int index] => Missing;

        public virtual int Count => 0;

        public virtual IEnumerable<string> Keys => Array.Empty<string>();

        public virtual IEnumerable<JSONNode> Children => Array.Empty<JSONNode>();

        public virtual string AsString => ToString();

        public virtual double AsDouble => 0;

        public virtual int AsInt => (int)AsDouble;

        public virtual long AsLong => (long)AsDouble;

        public float AsFloat => (float)AsDouble;

        public virtual bool AsBool => false;

        public virtual JSONObject AsObject => null;

        public virtual JSONArray AsArray => new JSONArray();

        internal virtual bool IsNull => false;

        public static JSONNode Parse(string text)
        {
            return JSON.Parse(text);
        }

        /// <summary>
        /// Compact JSON.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            Write(sb);
            return sb.ToString();
        }

        internal abstract void Write(StringBuilder sb);

        public static bool operator ==(JSONNode a, object b)
        {
            if (b is null || (b is JSONNode node && node.IsNull))
                return a is null || a.IsNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(JSONNode a, object b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return this == obj;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static implicit operator JSONNode(string value)
        {
            return new JSONData(value, true);
        }

        public static implicit operator JSONNode(int value)
        {
            return new JSONData(value.ToString(CultureInfo.InvariantCulture), false);
        }

        public static implicit operator JSONNode(long value)
        {
            return new JSONData(value.ToString(CultureInfo.InvariantCulture), false);
        }

        public static implicit operator JSONNode(float value)
        {
            return new JSONData(value.ToString("R", CultureInfo.InvariantCulture), false);
        }

        public static implicit operator JSONNode(double value)
        {
            return new JSONData(value.ToString("R", CultureInfo.InvariantCulture), false);
        }

        public static implicit operator JSONNode(bool value)
        {
            return new JSONData(value ? "true" : "false", false);
        }

        public static implicit operator string(JSONNode node)
        {
            return node is null ? null : node.AsString;
        }

        public static implicit operator int(JSONNode node)
        {
            return node is null ? 0 : node.AsInt;
        }

        public static implicit operator long(JSONNode node)
        {
            return node is null ? 0 : node.AsLong;
        }

        public static implicit operator float(JSONNode node)
        {
            return node is null ? 0 : node.AsFloat;
        }

        public static implicit operator double(JSONNode node)
        {
            return node is null ? 0 : node.AsDouble;
        }

        public static implicit operator bool(JSONNode node)
        {
            return !(node is null) && node.AsBool;
        }
    }

    /// <summary>
    /// A string, number, true, false or null, kept as its text so numbers round-trip exactly.
    /// Null text is the JSON null.
    /// </summary>
    internal sealed class JSONData : JSONNode
    {
        private readonly string text;
        private readonly bool quoted;

        internal JSONData(string text, bool quoted)
        {
            this.text = text;
            this.quoted = quoted;
        }

        internal override bool IsNull => text == null;

        public override string AsString => text;

        public override double AsDouble => double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : 0;

        public override int AsInt => int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : (int)AsDouble;

        public override long AsLong => long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l) ? l : (long)AsDouble;

        public override bool AsBool => bool.TryParse(text, out bool b) ? b : AsDouble != 0;

        internal override void Write(StringBuilder sb)
        {
            if (text == null)
                sb.Append("null");
            else if (quoted)
                JSON.WriteString(sb, text);
            else
                sb.Append(text);
        }
    }
}
