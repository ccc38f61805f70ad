// Stand-in for the native data access engine (DACAPI): connect-string parsing and editing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace DacEngine
{
    /// <summary>
    /// An ordered list of KEY=value elements, as in "DSN=x;UID=me;PWD={a;b};". Keys match whatever
    /// their case; a value holding ';' is written in braces.
    /// </summary>
    public class ConnectString
    {
        private const string EncryptedMark = "@ENC@";
        private static readonly byte[] s_key = SHA256.HashData(Encoding.UTF8.GetBytes("DacEngine.ConnectString"));

        public List<KeyValuePair<string, string>> Elements { get; } = new List<KeyValuePair<string, string>>();

        public static ConnectString Parse(string text)
        {
            ConnectString cs = new ConnectString();
            text = text ?? string.Empty;
            int pos = 0;
            while (pos < text.Length)
            {
                int eq = text.IndexOf('=', pos);
                int semi = text.IndexOf(';', pos);
                if (eq < 0 || (semi >= 0 && semi < eq))
                {
                    string lone = (semi < 0 ? text.Substring(pos) : text.Substring(pos, semi - pos)).Trim();
                    if (lone.Length > 0)
                    {
                        cs.Elements.Add(new KeyValuePair<string, string>(lone, string.Empty));
                    }
                    pos = semi < 0 ? text.Length : semi + 1;
                    continue;
                }

                string key = text.Substring(pos, eq - pos).Trim();
                pos = eq + 1;
                while (pos < text.Length && text[pos] == ' ')
                {
                    pos++;
                }

                string value;
                if (pos < text.Length && (text[pos] == '{' || text[pos] == '('))
                {
                    value = Enclosed(text, ref pos);
                    int next = text.IndexOf(';', Math.Min(pos, text.Length));
                    pos = next < 0 ? text.Length : next + 1;
                }
                else
                {
                    int next = text.IndexOf(';', pos);
                    value = (next < 0 ? text.Substring(pos) : text.Substring(pos, next - pos)).Trim();
                    pos = next < 0 ? text.Length : next + 1;
                }

                if (key.Length > 0)
                {
                    cs.Elements.Add(new KeyValuePair<string, string>(key, value));
                }
            }

            return cs;
        }

        /// <summary>
        /// A value in braces, where "}}" stands for "}", or in parentheses, which may nest and are
        /// kept; pos moves past it.
        /// </summary>
        private static string Enclosed(string text, ref int pos)
        {
            StringBuilder sb = new StringBuilder();
            bool braces = text[pos] == '{';
            int depth = 0;
            for (int i = braces ? pos + 1 : pos; i < text.Length; i++)
            {
                char ch = text[i];
                if (braces && ch == '}' && i + 1 < text.Length && text[i + 1] == '}')
                {
                    sb.Append('}');
                    i++;
                    continue;
                }
                if (braces && ch == '}')
                {
                    pos = i + 1;
                    return sb.ToString();
                }
                sb.Append(ch);
                depth += !braces && ch == '(' ? 1 : !braces && ch == ')' ? -1 : 0;
                if (!braces && depth == 0)
                {
                    pos = i + 1;
                    return sb.ToString();
                }
            }
            pos = text.Length;
            return sb.ToString();
        }

        private int IndexOf(string key)
        {
            return Elements.FindIndex(e => string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase));
        }

        public bool Has(string key)
        {
            return IndexOf(key) >= 0;
        }

        /// <summary>
        /// The element's value, or "" when it is missing.
        /// </summary>
        public string Get(string key)
        {
            int i = IndexOf(key);
            return i < 0 ? string.Empty : Elements[i].Value;
        }

        public void Set(string key, string value)
        {
            int i = IndexOf(key);
            if (i < 0)
            {
                Elements.Add(new KeyValuePair<string, string>(key, value ?? string.Empty));
            }
            else
            {
                Elements[i] = new KeyValuePair<string, string>(Elements[i].Key, value ?? string.Empty);
            }
        }

        public void Remove(string key)
        {
            Elements.RemoveAll(e => string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Elements of other replace those of the same key here; the rest are added.
        /// </summary>
        public void Merge(ConnectString other)
        {
            foreach (KeyValuePair<string, string> e in other.Elements)
            {
                Set(e.Key, e.Value);
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> e in Elements)
            {
                bool nested = e.Value.StartsWith("(") && e.Value.EndsWith(")");
                string value = !nested && e.Value.IndexOfAny(new[] { ';', '{', '}' }) >= 0 ? "{" + e.Value.Replace("}", "}}") + "}" : e.Value;
                sb.Append(e.Key).Append('=').Append(value).Append(';');
            }

            return sb.ToString();
        }

        public static string Encrypt(string value)
        {
            if (value.StartsWith(EncryptedMark, StringComparison.Ordinal))
            {
                return value;
            }

            using (Aes aes = Aes.Create())
            {
                aes.Key = s_key;
                aes.GenerateIV();
                byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(value), aes.IV);
                return EncryptedMark + Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
            }
        }

        public static string Decrypt(string value)
        {
            if (!value.StartsWith(EncryptedMark, StringComparison.Ordinal))
            {
                return value;
            }

            byte[] data = Convert.FromBase64String(value.Substring(EncryptedMark.Length));
            using (Aes aes = Aes.Create())
            {
                aes.Key = s_key;
                return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
            }
        }
    }
}
