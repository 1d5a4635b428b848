using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace PeldeLix.Libs.JSON
{
    public class JSONArray : JSONNode, IEnumerable
    {
        private readonly List<JSONNode> items = new List<JSONNode>();

        public override JSONNode this[int index] => index >= 0 && index < items.Count ? items[index] : Missing;

        public override int Count => items.Count;

        public override IEnumerable<JSONNode> Children => items;

        public override JSONArray AsArray => this;

        public void Add(JSONNode node)
        {
            items.Add(node ?? Missing);
        }

        public void Remove(int index)
        {
            items.RemoveAt(index);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }

        internal override void Write(StringBuilder sb)
        {
            sb.Append('[');
            for (int i = 0; i < items.Count; i++)
            {
                if (i > 0)
                    sb.Append(',');
                items[i].Write(sb);
            }
            sb.Append(']');
        }
    }
}
