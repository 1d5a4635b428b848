using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace PeldeLix.Libs.JSON
{
    /// <summary>
    /// Keys keep the order in which they were first added; adding a key again replaces its value in
    /// place.
    /// </summary>
    public class JSONObject : JSONNode, IEnumerable
    {
        private readonly List<string> order = new List<string>();
        private readonly Dictionary<string, JSONNode> values = new Dictionary<string, JSONNode>();

        public override JSONNode this[string key]
        {
            get { return key != null && values.TryGetValue(key, out JSONNode value) ? value : Missing; }
            set { Add(key, value); }
        }

        public override int Count => order.Count;

        public override IEnumerable<string> Keys => order;

        public override IEnumerable<JSONNode> Children
        {
            get
            {
                foreach (string key in order)
                    yield return values[key];
            }
        }

        public override JSONObject AsObject => this;

        public void Add(string key, JSONNode value)
        {
            if (!values.ContainsKey(key))
                order.Add(key);
            values[key] = value ?? Missing;
        }

        public bool Has(string key)
        {
            return values.ContainsKey(key);
        }

        public JSONObject Adding(string key, JSONNode value)
        {
            Add(key, value);
            return this;
        }

        public JSONObject Accumulate(string key, JSONNode value)
        {
            return Adding(key, value);
        }

        /// <summary>
        /// Stores the node's JSON text as a string value.
        /// </summary>
        public void AddStringified(string key, JSONNode node)
        {
            Add(key, node.ToString());
        }

        public bool GetBool(string key, bool defaultValue)
        {
            return Has(key) ? this[key].AsBool : defaultValue;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Children.GetEnumerator();
        }

        internal override void Write(StringBuilder sb)
        {
            sb.Append('{');
            for (int i = 0; i < order.Count; i++)
            {
                if (i > 0)
                    sb.Append(',');
                JSON.WriteString(sb, order[i]);
                sb.Append(':');
                values[order[i]].Write(sb);
            }
            sb.Append('}');
        }
    }
}
