// Stand-in for the Domino mail server, used to run and test the add-in.
// A small JSON writer for the replies: objects are built with Obj("key", value, ...).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace DominoServer
{
    public static class Json
    {
        /// <summary>An object from key/value pairs; keys keep their order.</summary>
        public static List<KeyValuePair<string, object>> Obj(params object[] pairs)
        {
            var obj = new List<KeyValuePair<string, object>>();
            for (int i = 0; i < pairs.Length; i += 2)
            {
                obj.Add(new KeyValuePair<string, object>((string)pairs[i], pairs[i + 1]));
            }
            return obj;
        }

        public static string Write(object value)
        {
            var sb = new StringBuilder();
            Write(sb, value);
            return sb.ToString();
        }

        static void Write(StringBuilder sb, object value)
        {
            if (value == null)
            {
                sb.Append("null");
            }
            else if (value is string s)
            {
                WriteString(sb, s);
            }
            else if (value is bool b)
            {
                sb.Append(b ? "true" : "false");
            }
            else if (value is int || value is long || value is double)
            {
                sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else if (value is List<KeyValuePair<string, object>> obj)
            {
                sb.Append('{');
                for (int i = 0; i < obj.Count; i++)
                {
                    sb.Append(i == 0 ? "" : ",");
                    WriteString(sb, obj[i].Key);
                    sb.Append(':');
                    Write(sb, obj[i].Value);
                }
                sb.Append('}');
            }
            else
            {
                sb.Append('[');
                bool first = true;
                foreach (object item in (IEnumerable)value)
                {
                    sb.Append(first ? "" : ",");
                    Write(sb, item);
                    first = false;
                }
                sb.Append(']');
            }
        }

        static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                if (c == '"' || c == '\\')
                {
                    sb.Append('\\').Append(c);
                }
                else if (c < ' ')
                {
                    sb.AppendFormat("\\u{0:x4}", (int)c);
                }
                else
                {
                    sb.Append(c);
                }
            }
            sb.Append('"');
        }
    }
}
