/*
 * Parses and handles a small key=value text form held in ConfigProperty trees: semicolons separate
 * phrases, parentheses nest child groups and commas mark multiple choices. PropertyFromString
 * decides between a single entry and a parsed group. GetPhrases walks the text as a state machine
 * and recurses at each '(', while GetSegment and ExtractValueOf pull one value out of raw text.
 * Other helpers merge trees, drop blank entries, mark entries New or Read against an earlier tree,
 * apply a processor to each leaf, and build key lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace FendeVel.Platform.General
{
    public static class ConfigHelper
    {
        public const char PasswordChar = '*';

        #region Private helper methods

        internal static string TrimExpress(string express)
        {
            // Only the ends are stripped, e.g. " (a=b); " becomes "a=b".
            return express.Trim(new char[] { '=', ';', '{', '}', '(', ')', '[', ']', ' ' });
        }
        #endregion Private helper methods

        /// <summary>
        /// Merges other's top-level entries into config: a matching key takes the new value, and an
        /// unknown key is added.
        /// </summary>
        public static void SetValues(ConfigProperty config, ConfigProperty other)
        {
            ConfigProperty target;
            foreach (ConfigProperty source in other.Elements)
            {
                if(config.TryGetProperty(source.Key, out target))
                {
                    target.SetValue(source.Value);
                }
                else
                {
                    config.Add(source);
                }
            }
        }

        public static ConfigProperty PropertyFromString(string express)
        {
            string value = string.Empty;

            string key = express;
            // Splits at the first '='. Text without '=', or starting with it, becomes a key with
            // an empty value.
            int pos = express.IndexOf('=');
            if (pos > 0)
            {
                key = express.Substring(0, pos);
                value = express.Substring(pos + 1);
                value = ConfigHelper.TrimExpress(value);
            }

            ConfigProperty config = new ConfigProperty();
            // A trimmed value that still holds ';', '=', '(' or ')' makes the whole text go
            // through GetPhrases, and the returned config's own key stays empty. E.g.
            // "a=(x=1;y=2)" gives a child a with children x=1 and y=2.
            if(ConfigHelper.IsComplex(value))
            {
                ConfigHelper.GetPhrases(express, ref config);
            }
            else
            {
                config.Key = key;
                config.SetValue(value);
            }

            return config;
        }

        /// <summary>
        /// Checks only direct children. They are collected first and removed after the loop, so
        /// Elements is not changed while it is being enumerated. Returns how many were removed.
        /// </summary>
        public static int CleanVerify(ConfigProperty config)
        {
            int cleaned = 0;
            List<ConfigProperty> remove = new List<ConfigProperty>();

            if (config.HasElements)
            {
                string key, value;
                foreach (ConfigProperty cp in config.Elements)
                {
                    key = cp.Key.Trim();
                    value = cp.Value.Trim();
                    if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(value))
                    {
                        remove.Add(cp);
                    }
                }

                foreach (ConfigProperty cp in remove)
                {
                    config.Elements.Remove(cp);
                    cleaned++;
                }
            }

            return cleaned;
        }

        /// <summary>
        /// Recurses into children that have elements and processes only leaves. A config with no
        /// elements is processed itself.
        /// </summary>
        public static void SetAll(ConfigProperty config, IProcesser<ConfigProperty> iProcess)
        {
            if (config.HasElements)
            {
                foreach (ConfigProperty cp in config.Elements)
                {
                    if (cp.HasElements)
                    {
                        SetAll(cp, iProcess);
                    }
                    else
                    {
                        iProcess.Process(cp);
                    }
                }
            }
            else
            {
                iProcess.Process(config);
            }
        }

        public static void SetFlagsFromOriginal(ConfigProperty target, ConfigProperty original)
        {
            if(original != null)
            {
                // With a non-empty original, every top-level target entry is first marked New,
                // then those whose key exists in original are marked Read. A null or empty
                // original leaves all states unchanged.
                if(original.Count > 0)
                {
                    foreach(ConfigProperty cp in target.Elements)
                    {
                        cp.State = ConfigState.New;
                    }

                    ConfigProperty config;
                    foreach(ConfigProperty cp in original.Elements)
                    {
                        config = target.Get(cp.Key);
                        if (config != null)
                        {
                            config.State = ConfigState.Read;
                        }
                    }
                }
            }
        }

        internal static bool IsMultiChoiceValue(string express)
        {
            return IsMultiChoice(express, ',');
        }

        internal static bool IsMultiChoiceKey(string express)
        {
            return IsMultiChoice(express, ',');
        }

        /// <summary>
        /// The delimiter must appear after the first character, e.g. ",a" is not multi-choice but
        /// "a,b" is.
        /// </summary>
        internal static bool IsMultiChoice(string express, char delimiter)
        {
            return express.IndexOf(delimiter) > 0;
        }

        internal static bool IsComplex(string express)
        {
            return (HasPhrases(express) || HasSubPhrases(express));
        }

        internal static bool HasKey(string express)
        {
            return (express.IndexOf('=') > 0);
        }

        internal static bool HasPhrases(string express)
        {
            // Unlike HasKey, a ';' or '=' at the first position also counts.
            return (express.IndexOfAny(new char[] { ';', '=' }) >= 0);
        }

        internal static bool HasSubPhrases(string express)
        {
            int open = express.IndexOf('(');
            int close = express.IndexOf(')');

            // True if either bracket appears after index 0, so a lone "(" at the start gives
            // false.
            return (Math.Max(open, close) > 0);
        }

        /// <summary>
        /// Returns the number of characters consumed, which the caller adds to its own position
        /// when recursing. In key mode, ';' is skipped and '=' ends the trimmed key. In value mode,
        /// ';' adds key=value, '(' recurses into a child keyed by the current key, and ')' adds the
        /// pending pair and ends this level. E.g. "x=1;y=2)" adds x=1 and y=2 and returns 8.
        /// </summary>
        internal static int GetPhrases(string express, ref ConfigProperty propConfig)
        {
            int pos = 0;
            bool seenKey = false;
            bool seenValue = false;
            string key = string.Empty;
            string value = string.Empty;
            StringBuilder sb = new StringBuilder();

            while (pos < express.Length)
            {
                char ch = express[pos++];

                if (seenKey)  // ...=value1, value2...; or ...=(subkey=subvalue... ); 
                {
                    switch (ch)
                    {
                        case ';':
                            value = sb.ToString();
                            propConfig.Elements.Add(new ConfigProperty(key, value));
                            seenValue = true;
                            break;
                        case '(':
                            ConfigProperty config = new ConfigProperty() { Key = key };
                            // The nested call consumes up to and including its closing ')', so the
                            // outer loop resumes after the group.
                            pos += GetPhrases(express.Substring(pos), ref config);

                            propConfig.Elements.Add(config);
                            seenValue = true;
                            break;
                        case ')':
                            value = sb.ToString();
                            propConfig.Elements.Add(new ConfigProperty(key, value));

                            return pos;
                        default:
                            sb.Append(ch);
                            break;

                    }
                }
                else             // key=...
                {
                    switch (ch)
                    {
                        case ';':
                            break;
                        case '=':
                            key = sb.ToString();
                            key = ConfigHelper.TrimExpress(key);
                            sb = new StringBuilder();
                            seenKey = true;
                            break;
                        case ')':
                            // Ends this level when no key is pending, such as after a pair already
                            // closed by ';'.
                            return pos;
                        default:
                            sb.Append(ch);
                            break;
                    }
                }

                // loop preparation
                if (seenValue)
                {
                    sb = new StringBuilder();
                    key = string.Empty;
                    seenKey = false;
                    seenValue = false;
                }
            }

            // Text that ends without ';' or ')' still yields its last pair, with the value
            // untrimmed. Text with no '=' adds nothing.
            if (seenKey)
            {
                value = sb.ToString();
                propConfig.Elements.Add(new ConfigProperty(key, value));
            }


            return pos;
        }

        /// <summary>
        /// Reads up to a ';' at depth 0, or to the ')' that brings depth back to 0, and drops only
        /// the outermost brackets. E.g. "(a(b));c" gives "a(b)" and "x;y" gives "x".
        /// </summary>
        internal static string GetSegment(string express)
        {
            StringBuilder sb = new StringBuilder();
            int pos = 0;
            int depth = 0;

            while (pos < express.Length)
            {
                char ch = express[pos++];

                // get out of depth = 0 at ';'     ...{[[[(...);...]]]};...
                if ((depth <= 0) && (ch == ';'))
                {
                    break;
                }

                // ignore brackets at depth = 0    ...(...);...
                if (ch == '(')
                {
                    if (depth != 0)
                    {
                        sb.Append(ch);
                    }
                    depth++;
                }
                else if (ch == ')')
                {
                    depth--;

                    if (depth == 0)
                    {
                        break;
                    }
                    else
                    {
                        sb.Append(ch);
                    }
                }
                else
                {
                    sb.Append(ch);
                }
            }

            return sb.ToString().Trim();
        }

        internal static string ExtractValueOf(string key, string express)
        {
            return ExtractValueOf(key, express, 0);
        }

        /// <summary>
        /// Finds the first occurrence of key anywhere in the text, which can lie inside a longer
        /// key, then returns the segment after the next '='. E.g. key "b" in "a=1;b=(x;y);c=3"
        /// gives "x;y". A missing key or '=' gives empty text.
        /// </summary>
        internal static string ExtractValueOf(string key, string express, int offset)
        {
            string sub = express.Substring(offset);
            int pos = sub.IndexOf(key);
            if (pos >= 0)
            {
                int i1 = sub.IndexOf('=', pos+1);
                if (i1 >= 0)
                {
                    return GetSegment(sub.Substring(i1 + 1));
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Every item is followed by a comma, e.g. a and b give "a,b,".
        /// </summary>
        internal static string CommaDelimitedList(List<string> source)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string s in source)
            {
                sb.Append(s);
                sb.Append(',');
            }

            return sb.ToString();
        }

        public static string ProcessText(string value)
        {
            // Non-empty trimmed text is passed through a ConfigProperty's Value setter and getter
            // and returned in the form that getter yields. Blank text returns empty.
            value = value.Trim();

            if (!string.IsNullOrEmpty(value))
            {
                ConfigProperty config = new ConfigProperty();
                config.Value = value;

                value = config.Value;
            }

            return value;
        }

        /// <summary>
        /// Each child key ends with a comma. A config without children returns its own key with no
        /// comma.
        /// </summary>
        public static string GetKeys(ConfigProperty config)
        {
            StringBuilder sb = new StringBuilder();

            if (config.HasElements)
            {
                foreach (ConfigProperty cp in config.Elements)
                {
                    sb.Append(cp.Key);
                    sb.Append(',');
                }
            }
            else
            {
                sb.Append(config.Key);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Adds " SET " when key exactly equals one of the comma-split originalKeys, then the key
        /// and a space. E.g. key b with "a,b" gives " SET b ", key c gives "c ", and an empty key
        /// gives empty text. Split parts are not trimmed, so "a, b" does not match b.
        /// </summary>
        internal static string GetPrefixedKey(string key, string originalKeys)
        {
            StringBuilder sb = new StringBuilder();

            if (!string.IsNullOrEmpty(key))
            {
                string[] testKeys = originalKeys.Split(',');      // set key=value
                foreach (string testKey in testKeys)
                {
                    if (string.Compare(key, testKey) == 0)
                    {
                        sb.Append(" SET ");
                        break;
                    }
                }
                sb.Append(key);
                sb.Append(' ');
            }

            return sb.ToString();
        }

        /// <summary>
        /// Joins the entries with no separator added here.
        /// </summary>
        internal static string ToPropertyString(List<ConfigProperty> list)
        {
            StringBuilder sb = new StringBuilder();

            foreach (ConfigProperty config in list)
            {
                sb.Append(config.ToPropertyString());
            }

            return sb.ToString();
        }
    }
}
