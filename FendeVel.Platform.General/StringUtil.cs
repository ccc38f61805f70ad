using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace FendeVel.Platform.General
{
    /// <summary>
    /// Text helpers: formatting by TextFormat, enum parsing, delimited lists and hiding of secret
    /// values.
    /// </summary>
    public static class StringUtil
    {
        public const string ObscuredText = "********";

        /// <summary>
        /// Applies the flags of format in turn: spacing first, then case.
        /// </summary>
        public static string FormatString(string text, TextFormat format)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            if ((format & TextFormat.RemoveUnderScore) != 0)
            {
                text = text.Replace("_", string.Empty);
            }

            if ((format & TextFormat.AddWhiteSpace) != 0)
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < text.Length; i++)
                {
                    if (i > 0 && char.IsUpper(text[i]) && char.IsLower(text[i - 1]))
                    {
                        sb.Append(' ');
                    }
                    sb.Append(text[i]);
                }
                text = sb.ToString();
            }

            if ((format & TextFormat.RemoveWhiteSpace) != 0)
            {
                text = RemoveWhiteSpace(text);
            }

            if ((format & TextFormat.UpperCase) != 0)
            {
                text = text.ToUpperInvariant();
            }
            else if ((format & TextFormat.LowerCase) != 0)
            {
                text = text.ToLowerInvariant();
            }
            else if ((format & TextFormat.NameCase) != 0)
            {
                text = text.Trim();
                text = text.Length == 0 ? text : char.ToUpperInvariant(text[0]) + text.Substring(1).ToLowerInvariant();
            }
            else if ((format & TextFormat.ProperCase) != 0)
            {
                char[] chars = text.ToLowerInvariant().ToCharArray();
                for (int i = 0; i < chars.Length; i++)
                {
                    if (i == 0 || char.IsWhiteSpace(chars[i - 1]))
                    {
                        chars[i] = char.ToUpperInvariant(chars[i]);
                    }
                }
                text = new string(chars);
            }

            return text;
        }

        /// <summary>
        /// Parses an enum member by name, ignoring case; returns defaultValue when it does not
        /// parse.
        /// </summary>
        public static T FromString<T>(string text, T defaultValue) where T : struct
        {
            T value = defaultValue;
            return TryParse<T>(text, ref value) ? value : defaultValue;
        }

        /// <summary>
        /// Leaves value as it was when text names no member of T.
        /// </summary>
        public static bool TryParse<T>(string text, ref T value) where T : struct
        {
            T parsed;
            if (!string.IsNullOrEmpty(text) && Enum.TryParse<T>(text.Trim(), true, out parsed))
            {
                value = parsed;
                return true;
            }

            return false;
        }

        /// <summary>
        /// ["a", "b"] with ',' gives "a,b".
        /// </summary>
        public static string ListToDelimited(List<string> list, char delimiter)
        {
            return string.Join(delimiter.ToString(), list);
        }

        public static string RemoveWhiteSpace(string text)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char ch in text)
            {
                if (!char.IsWhiteSpace(ch))
                {
                    sb.Append(ch);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Hides the value of key in property text: "UID=a;PWD=secret;" gives "UID=a;PWD=********;".
        /// A braced value (with "}}" for '}') or a quoted one is hidden whole.
        /// </summary>
        public static string ObscureValue(string text, string key)
        {
            return ObscureValue(text, key, false);
        }

        /// <summary>
        /// As ObscureValue(text, key); with sql set, a quoted value after the key is hidden too, as
        /// in "xset sharedloginpassword 'secret'". Keys match whatever their case.
        /// </summary>
        public static string ObscureValue(string text, string key, bool sql)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(key))
            {
                return text;
            }

            string name = @"(\b" + Regex.Escape(key) + @"\b";
            text = Regex.Replace(text, name + @"\s*=\s*)(\{(?:[^}]|\}\})*\}|'(?:[^']|'')*'|""(?:[^""]|"""")*""|[^;'""\s)}]*)",
                "${1}" + ObscuredText, RegexOptions.IgnoreCase);
            if (sql)
            {
                text = Regex.Replace(text, name + @"\s+)'(?:[^']|'')*'", "${1}'" + ObscuredText + "'", RegexOptions.IgnoreCase);
            }

            return text;
        }
    }
}
