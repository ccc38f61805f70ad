/*
 * Moves values between a Chameleon's properties and a ConfigProperty tree of key/value entries.
 * SetValues(chameleon, config) pushes config values into the matching properties and returns the
 * entries no property claims. SetValues(config, chameleon) goes the other way: it writes property
 * values back into config and then calls DropDefaults to remove entries still at their defaults.
 * ProcessOther reduces free text to the entries that are neither excluded nor property names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace FendeVel.Platform.General
{
    public static class ChamHelper
    {
        /// <summary>
        /// Each property adds its Name=Value text followed by "; ", so the result keeps a trailing
        /// separator, e.g. "A=1; B=2; ". An empty list gives an empty string.
        /// </summary>
        public static string ToPropertyString(List<ChameleonProperty> list)
        {
            StringBuilder sb = new StringBuilder();

            foreach (ChameleonProperty chamProp in list)
            {
                sb.Append(chamProp.ToPropertyString());
                sb.Append("; ");
            }

            return sb.ToString();
        }

        /// <summary>
        /// The text is loaded through ConfigProperty.Value, and CleanVerify drops entries with a
        /// blank key or value. Two Remove passes then take out the attrExclude names and the
        /// chameleon's own property names.
        /// </summary>
        public static string ProcessOther(string otherText, Chameleon chameleon, string attrExclude)
        {
            otherText = otherText.Trim();
            ConfigProperty otherConfig = new ConfigProperty() { Value = otherText.Trim() };
            ConfigHelper.CleanVerify(otherConfig);
            otherConfig.Remove(attrExclude); // remove known props

            List<string> keyList = GetKeyList(chameleon);
            // attrExclude is reused to hold the comma-joined property names, e.g. "Width,Height".
            attrExclude = StringUtil.ListToDelimited(keyList, ',');
            otherConfig.Remove(attrExclude); // remove current props - whether known or not
            
            return otherConfig.ToPropertyString(); // string containing hacked props
        }

        public static ConfigProperty SetValues(Chameleon chameleon, ConfigProperty config)
        {
            return SetValues(chameleon, config, false);
        }

        /// <summary>
        /// Each config element is copied onto the chameleon property with the same key, and
        /// unmatched elements go into the returned config. With initial set, InitialValue is
        /// written too, so Changed reads false for those properties afterwards.
        /// </summary>
        public static ConfigProperty SetValues(Chameleon chameleon, ConfigProperty config, bool initial)
        {
            ConfigProperty configHacked = new ConfigProperty();
            ChameleonProperty chamProp = null;

            foreach (ConfigProperty cp in config.Elements)
            {
                bool known = chameleon.TryGetProperty(cp.Key, out chamProp);

                if (known)
                {
                    chamProp.Value = cp.Value;
                    if (initial)
                    {
                        chamProp.InitialValue = cp.Value;
                    }
                }
                else
                {
                    configHacked.Add(cp);
                }
            }

            return configHacked;
        }

        public static List<string> GetKeyList(Chameleon chameleon)
        {
            List<string> keyList = new List<string>();

            // Takes each property's Name, not the dictionary key.
            foreach (KeyValuePair<string, ChameleonProperty> pair in chameleon.Properties)
            {
                keyList.Add(pair.Value.Name);
            }

            return keyList;
        }

        public static void SetValues(ConfigProperty config, Chameleon chameleon)
        {
            ConfigProperty cp = null;
            // Properties from ToChangedList are written as strings: a matching config key is
            // updated, otherwise a new entry is added.
            List<ChameleonProperty> chamList = chameleon.ToChangedList();

            foreach (ChameleonProperty chamProp in chamList)
            {
                if (config.TryGetProperty(chamProp.Name, out cp))
                {
                    cp.SetValue(Convert.ToString(chamProp.Value));
                }
                else
                {
                    config.Add(chamProp.Name, Convert.ToString(chamProp.Value));
                }
            }

            // Entries whose property now equals its default are removed after the merge.
            DropDefaults(config, chameleon);
        }

        public static void DropDefaults(ConfigProperty config, Chameleon chameleon)
        {
            ChameleonProperty chamProp = null;
            List<String> dropList = new List<string>();

            // get list of defaults
            foreach (ConfigProperty cp in config.Elements)
            {
                bool mapped = chameleon.Properties.TryGetValue(cp.Key, out chamProp);
                // Config keys with no chameleon property are never dropped.
                bool defaultValue = (mapped && chamProp.IsDefaultValue);
                if (defaultValue)
                {
                    dropList.Add(cp.Key);
                }
            }

            // remove list
            if (dropList.Count > 0)
            {
                // Keys are collected during the loop and removed afterwards, so Elements is not
                // changed while it is being enumerated.
                config.Remove(StringUtil.ListToDelimited(dropList, ','));
            }
        }
    }
}
