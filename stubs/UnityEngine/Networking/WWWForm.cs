// Stand-in for UnityEngine's WWWForm: named text fields sent as an application/x-www-form-urlencoded body.
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace UnityEngine
{
    public sealed class WWWForm
    {
        private readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString(CultureInfo.InvariantCulture)); }

        public Dictionary<string, string> headers
        {
            // The body is always url-encoded here; Unity's form switches to multipart/form-data
            // once binary data is added, which this stub cannot hold.
            get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
        }

        public byte[] data
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (KeyValuePair<string, string> f in fields)
                {
                    if (sb.Length > 0)
                        sb.Append('&');
                    sb.Append(System.Uri.EscapeDataString(f.Key)).Append('=').Append(System.Uri.EscapeDataString(f.Value));
                }
                return Encoding.UTF8.GetBytes(sb.ToString());
            }
        }
    }
}
