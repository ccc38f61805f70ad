/*
 * Holds one text entry with a sequence number, item type and parent name, and joins lists of
 * entries into a single semicolon-separated string.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace FendeVel.Platform.FedServer
{
    public class Config
    {
        private void _init()
        {
            Data = String.Empty;
            Sequence = 0;
            Type = ItemType.None;
            ParentName = string.Empty;
        }

        private void _assign(Config obj)
        {
            Data = obj.Data;
            Sequence = obj.Sequence;
            Type = obj.Type;
            ParentName = obj.ParentName;
        }

        public Config()
        {
            _init();
        }

        /// <summary>
        /// The copy constructor skips _init because _assign overwrites all four properties.
        /// </summary>
        public Config(Config obj)
        {
            _assign(obj);
        }

        public Config(String data)
        {
            _init();

            Data = data;
        }

        public String Data { get; set; }
        public Int32 Sequence { get; set; }
        public ItemType Type { get; set; }
        public string ParentName { get; set; }


        /// <summary>
        /// Trims each entry and puts ';' only once text exists, so ["", "a", "b"] gives "a;b" while
        /// ["a", "", "b"] gives "a;;b".
        /// </summary>
        public static string PropertyString(List<Config> list)
        {
            StringBuilder sb = new StringBuilder();

            foreach (Config ci in list)
            {
                if (sb.Length > 0)
                {
                    sb.Append(";");
                }

                sb.Append(ci.Data.Trim());
            }

            return sb.ToString();
        }
    }
}
