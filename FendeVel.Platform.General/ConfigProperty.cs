/*
 * Models a configuration setting as a tree in which each node has a trimmed key and either a plain
 * text value or a list of child nodes, and HasElements decides which of the two the readers use.
 * Setting Value to text that ConfigHelper judges complex parses it into children; plain text goes
 * through SetValue. Lookups, removals and setters act only on direct children and match keys
 * case-insensitively, except the comma-separated multi-key paths, which match case-sensitively.
 * Each node's New, Read or Drop state drives the markers in punctuated property strings and the
 * ADD, SET and DROP verbs in BNF strings, and equality compares the key and then the full property
 * string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace FendeVel.Platform.General
{
    public class ConfigProperty
    { 
        ///<summary>Add Prefix '+'</summary>
        public const string PrefixAdd = "+ ";
        ///<summary>Read Prefix '#'</summary>
        public const string PrefixRead = "# ";
        ///<summary>Drop Prefix '-'</summary>
        public const string PrefixDrop = "- ";

        ///<summary>Bnf "SET "</summary>
        public const string BnfPrefixSet = "SET ";
        ///<summary>Bnf "ADD "</summary>
        public const string BnfPrefixAdd = "ADD ";
        ///<summary>Bnf "DROP "</summary>
        public const string BnfPrefixDrop = "DROP ";

        /// <summary>
        /// A node is either a leaf that uses m_value or a branch that uses m_elements; HasElements
        /// picks which one Value and every serializer read, so m_value is ignored while children
        /// exist.
        /// </summary>
        string m_key;
        string m_value;
        List<ConfigProperty> m_elements;

        #region Construction
        protected string expandValue()
        {
            return expandValue(m_key, m_value);
        }
        /// <summary>
        /// The base version returns the stored value unchanged. ToPropertyString calls it for every
        /// leaf it writes, so a subclass can rewrite values at output time only; the BNF and XML
        /// forms read m_value directly and never call it.
        /// </summary>
        protected virtual string expandValue(string key, string value)
        {
            return value;
        }

        /// <summary>
        /// Defaults for the parameterless and key/value constructors: empty key and value, no child
        /// list, no wrapping, and state New, so a fresh node prints with '+ ' and becomes ADD in
        /// BNF.
        /// </summary>
        void _init()
        {
            m_key = String.Empty;
            m_elements = null;
            m_value = String.Empty;
            State = ConfigState.New;
            MultiChoice = false;
            UseBraces = false;
            UseQuotes = false;
        }

        /// <summary>
        /// Deep copy: each child is copied recursively through the copy constructor, so the new
        /// tree shares no nodes with the source. A leaf's value goes back through the Value setter
        /// and is trimmed or parsed again. With a null source nothing is assigned, so key and value
        /// stay null instead of empty.
        /// </summary>
        void _assign(ConfigProperty prop)
        {
            if (prop == null)
            {
                return;
            }
            this.Key = prop.Key;
            this.State = prop.State;
            this.MultiChoice = prop.MultiChoice;
            this.UseBraces = prop.UseBraces;
            this.UseQuotes = prop.UseQuotes;

            if (prop.HasElements)
            {
                foreach(ConfigProperty p in prop.Elements)
                {
                    Add(new ConfigProperty(p));
                }
            }
            else
            {
                Value = prop.Value;
            }
        }

        public ConfigProperty()
        {
            _init();
        }

        public ConfigProperty(string key, string value)
        {
            _init();
            this.Key = key;
            this.Value = value;
        }

        public ConfigProperty(ConfigProperty obj)
        {
            _assign(obj);
        }

        /// <summary>
        /// Turns every New node in the tree, this one included, into Read, so later punctuated
        /// output shows '# ' and BNF uses SET instead of ADD.
        /// </summary>
        public void ClearAllNew()
        {
            SetStateAll(ConfigState.New, ConfigState.Read);
        }

        /// <summary>
        /// Walks the whole subtree and changes only nodes whose state equals currentState. For
        /// example, with Drop and Read a dropped leaf becomes Read, while New leaves stay New.
        /// </summary>
        public void SetStateAll(ConfigState currentState, ConfigState newState)
        {
            if (State == currentState)
            {
                State = newState;
            }

            if (HasElements)
            {
                foreach (ConfigProperty p in Elements)
                {
                    if (p.HasElements)
                    {
                        p.SetStateAll(currentState, newState);
                    }
                    else if(p.State == currentState)
                    {
                        p.State = newState;
                    }
                }
            }
        }

        /// <summary>
        /// Forces one state onto this node and on every descendant, whatever their current state.
        /// </summary>
        public void SetStateAll(ConfigState state)
        {
            State = state;
            if (HasElements)
            {
                foreach (ConfigProperty p in Elements)
                {
                    if (p.HasElements)
                    {
                        p.SetStateAll(state);
                    }
                    else
                    {
                        p.State = state;
                    }
                }
            }
        }

        /// <summary>
        /// Keys are split on commas without trimming. For each key, only the first direct child
        /// that Get returns is changed; unknown keys are ignored, and a node without children does
        /// nothing.
        /// </summary>
        public void SetState(string keysDelimited, ConfigState state)
        {
            if (HasElements)
            {
                ConfigProperty p = null;
                string[] keys = keysDelimited.Split(',');
                foreach(string k in keys)
                {
                    p = Get(k);
                    if (p != null)
                    {
                        p.State = state;
                    }
                }
            }
        }
        #endregion

        #region Property Attributes
        public bool UseQuotes { get; set; }

        /// <summary>
        /// Wraps the value in braces in the property string and takes precedence over UseQuotes;
        /// BNF and XML output ignore both flags.
        /// </summary>
        public bool UseBraces { get; set; }

        /// <summary>
        /// Read on the parent by ToBNFString: when set, every leaf child is written as KEY (values)
        /// with its square brackets stripped.
        /// </summary>
        public bool MultiChoice { get; set; }

        /// <summary>
        /// Selects PunctPrefix and BnfPrefix. Drop also hides a child from the unpunctuated
        /// property string and reduces it to DROP KEY in BNF.
        /// </summary>
        public ConfigState State { get; set; }

        public bool IsNew
        {
            get{return State == ConfigState.New;}
        }

        public bool IsRead
        {
            get { return State == ConfigState.Read; }
        }

        public bool IsDrop
        {
            get { return State == ConfigState.Drop; }
        }
        #endregion

        #region Property Content
        /// <summary>
        /// Keys PWD and UID, in any case, keep the value exactly as given; all other keys go
        /// through ConfigHelper.TrimExpress. A non-empty value turns the node into a leaf by
        /// dropping its children, while an empty value leaves existing children in place, so Value
        /// still returns them.
        /// </summary>
        internal void SetValue(string value)
        {
            if (String.Compare(m_key, "PWD", true) == 0 || String.Compare(m_key, "UID", true) == 0)
            {
                m_value = value;
            }
            else
            {
                m_value = ConfigHelper.TrimExpress(value);
            }
            if (!String.IsNullOrEmpty(value))
            {
                m_elements = null;
            }
        }

        public string Key
        {
            get { return m_key; }
            set
            {
                // Trimming runs first so TrimExpress sees the bare text; a null key throws here on
                // Trim.
                value = value.Trim();
                m_key = ConfigHelper.TrimExpress(value);
            }
        }

        public string Value
        {
            get
            {
                // A branch returns its children rendered by ConfigHelper.ToPropertyString, so the
                // text reflects the current children and not m_value.
                if (HasElements)
                {
                    return ConfigHelper.ToPropertyString(this.Elements);
                }
                else
                {
                    return m_value;
                }
            }
            set
            {
                //DOES THIS EVALUATE TO A LIST OF PROPERTIES?
                if (ConfigHelper.IsComplex(value))
                {
                    // Reading Elements creates the list if needed, and clearing it means a complex
                    // value replaces the old children rather than extending them.
                    this.Elements.Clear();
                    ConfigProperty configs = ConfigHelper.PropertyFromString(value);
                    // When the parse gives null or an empty node, the child list stays empty,
                    // HasElements is false, and Value falls back to m_value.
                    if (configs != null && !configs.IsEmpty)
                    {
                        if (configs.HasElements)
                        {
                            // Adopts the parsed node's own list object rather than copying its
                            // entries.
                            this.m_elements = configs.Elements;
                        }
                        else
                        {
                            // A parse that yields one keyed node without children becomes the
                            // single child.
                            this.Elements.Add(configs);
                        }
                    }
                }
                else
                {
                    SetValue(value);
                }
            }
        }

        public int Count
        {
            get
            {
                // Counts direct children only and returns 0 for a leaf.
                return (HasElements) ? m_elements.Count : 0;
            }
        }

        public bool HasElements
        {
            // An allocated but empty list counts as no children. This matters because the Elements
            // getter allocates one on first read.
            get {  return (m_elements != null && m_elements.Count > 0); }
        }

        /// <summary>
        /// Considered empty without elements and with an empty key
        /// this one is handy when modifying an existition property  e.g. appending additional properties to the existing set.
        /// </summary>
        public bool IsEmpty
        {
            get { return !HasElements && String.IsNullOrEmpty(m_key); }
        }

        /// <summary>
        /// Joins direct child keys with commas and no spaces, e.g. children A and B give "A,B"; a
        /// leaf gives an empty string.
        /// </summary>
        public string GetKeys()
        {
            if (HasElements)
            {
                int i = 0;
                StringBuilder sb = new StringBuilder();
                foreach (ConfigProperty p in Elements)
                {
                    if (i++ > 0)
                        sb.Append(',');
                    sb.Append(p.Key);
                }
                return sb.ToString();
            }
            return string.Empty;
        }
        #endregion

        #region Fetch

        public ConfigProperty Get(string key)
        {
            return Get(key, 0);
        }
        /// <summary>
        /// Returns the first direct child at or after startIndex whose key matches
        /// case-insensitively, or null. A key that ConfigHelper treats as multi-choice instead
        /// returns a keyless container from GetMultiple holding every exact match, and that
        /// container is never null, even when it is empty.
        /// </summary>
        public ConfigProperty Get(string key, int startIndex)
        {
            if (HasElements)
            {
                if (ConfigHelper.IsMultiChoiceKey(key))
                {
                    return GetMultiple(key, startIndex);
                }
                else
                {
                    ConfigProperty p = null;
                    for (int i = startIndex; i < Elements.Count; ++i)
                    {
                        p = Elements[i];
                        if (p.Equals(key))
                        {
                            return p;
                        }
                    }
                }
            }
            return null;
        }
        public ConfigProperty Get(string key, string subKey)
        {
            return Get(key, subKey, 0);
        }
        /// <summary>
        /// Matches a child by key and then requires that child to have a direct child of its own
        /// keyed subKey.
        /// </summary>
        public ConfigProperty Get(string key, string subKey, int startIndex)
        {
            if (HasElements)
            {
                ConfigProperty p = null;
                for (int i = startIndex; i < Elements.Count; ++i)
                {
                    p = Elements[i];
                    if (p.Equals(key) && p.Contains(subKey))
                    {
                        return p;
                    }
                }
            }
            return null;
        }

        public bool TryGetProperty(string keyName, out ConfigProperty prop)
        {
            prop = Get(keyName);
            return prop != null;
        }


        public ConfigProperty Get(ConfigProperty property)
        {
            return Get(property, 0);
        }
        /// <summary>
        /// A match needs the same key under case-sensitive comparison and an identical property
        /// string, values and children included, because the test goes through Compare.
        /// </summary>
        public ConfigProperty Get(ConfigProperty property, int startIndex)
        {
            if (HasElements)
            {
                ConfigProperty p = null;
                for (int i = startIndex; i < Elements.Count; ++i)
                {
                    p = Elements[i];
                    if (p.Equals(property))
                    {
                        return p;
                    }
                }
            }
            return null;
        }
        public ConfigProperty Get(string key, ConfigProperty propertyMatch)
        {
            return Get(key, propertyMatch, 0);
        }
        /// <summary>
        /// The child must have the key and hold a direct child that equals propertyMatch under
        /// Compare.
        /// </summary>
        public ConfigProperty Get(string key, ConfigProperty propertyMatch, int startIndex)
        {
            if (HasElements)
            {
                ConfigProperty p = null;
                for (int i = startIndex; i < Elements.Count; ++i)
                {
                    p = Elements[i];
                    if (p.Equals(key) && p.Contains(propertyMatch))
                    {
                        return p;
                    }
                }
            }
            return null;
        }
        public ConfigProperty GetAll(string key)
        {
            return GetAll(key, 0);
        }
        /// <summary>
        /// Collects references to matching direct children into a new keyless node, so edits to the
        /// result's children change this tree. The result is never null and is empty when nothing
        /// matches.
        /// </summary>
        public ConfigProperty GetAll(string key, int startIndex)
        {
            ConfigProperty result = new ConfigProperty();
            if (HasElements)
            {
                if (ConfigHelper.IsMultiChoiceKey(key))
                {
                    return GetMultiple(key, startIndex);
                }
                else
                {
                    for (int i = startIndex; i < Elements.Count; ++i)
                    {
                        ConfigProperty p = Elements[i];
                        if (p.Equals(key))
                        {
                            result.Elements.Add(p);
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Unlike the single-key form, this always scans from index 0.
        /// </summary>
        public ConfigProperty GetAll(string key, string subKey)
        {
            ConfigProperty result = new ConfigProperty();
            if (HasElements)
            {
                for (int i = 0; i < Elements.Count; ++i)
                {
                    ConfigProperty p = Elements[i];
                    if (p.Equals(key) && p.Contains(subKey))
                    {
                        result.Elements.Add(p);
                    }
                }
            }
            return result;
        }
        public ConfigProperty GetAll(string key, ConfigProperty propMatch)
        {
            ConfigProperty result = new ConfigProperty();
            if (HasElements)
            {
                for (int i = 0; i < Elements.Count; ++i)
                {
                    ConfigProperty p = Elements[i];
                    if (p.Equals(key) && p.Contains(propMatch))
                    {
                        result.Elements.Add(p);
                    }
                }
            }
            return result;
        }

        public ConfigProperty GetAllNot(string key)
        {
            return GetAllNot(key, 0);
        }
        /// <summary>
        /// Keeps the children whose key differs from key. The test here is ordinal and
        /// case-sensitive, so 'port' does not exclude a child keyed 'PORT'. Children are added
        /// through Add, which skips keyless ones.
        /// </summary>
        public ConfigProperty GetAllNot(string key, int startIndex)
        {
            ConfigProperty result = new ConfigProperty();
            if (HasElements)
            {
                if(ConfigHelper.IsMultiChoiceKey(key))
                {
                    return GetMultiple(key, startIndex, false);
                }
                else
                {
                    for (int i = startIndex; i < Count; ++i)
                    {
                        ConfigProperty p = Elements[i];
                        if (!key.Equals(p.Key))
                        {
                            result.Add(p);
                        }
                    }
                }
            }
            return result;
        }
        internal ConfigProperty GetMultiple(string multiKeys, int startIndex)
        {
            return GetMultiple(multiKeys, startIndex, true);
        }
        /// <summary>
        /// Splits multiKeys on commas without trimming and compares each piece case-sensitively
        /// with each child's key, so 'A, B' never matches B because of the leading space. For
        /// example, keys 'A,B' over children A, C and B give A and B when matching and C when not.
        /// </summary>
        internal ConfigProperty GetMultiple(string multiKeys, int startIndex, bool matching)
        {
            ConfigProperty result = new ConfigProperty();
            if (HasElements)
            {
                bool isMatch = false;
                string[] keys = multiKeys.Split(',');
                for (int i = startIndex; i < Count; ++i)
                {
                    ConfigProperty p = Elements[i];
                    foreach (string k in keys)
                    {
                        isMatch = (String.Compare(k, p.Key) == 0);
                        if (isMatch)
                        {
                            break;
                        }
                    }
                    // Equivalent to isMatch == matching.
                    if (matching && isMatch != false || !matching && isMatch == false)
                    {
                        result.Add(p);
                    }
                }
            }
            return result;
        }

        public int CountOf(string key)
        {
            return CountOf(key, 0);
        }
        /// <summary>
        /// Counts direct children from startIndex whose key matches case-insensitively; a leaf
        /// gives 0.
        /// </summary>
        public int CountOf(string key, int startIndex)
        {
            int count = 0;
            if (HasElements)
            {
                for (int i = startIndex; i < Elements.Count; ++i)
                {
                    if (Elements[i].Equals(key))
                    {
                        ++count;
                    }
                }
            }
            return count;
        }

        public string ValueOf(string key)
        {
            return ValueOf(key, 0);
        }
        /// <summary>
        /// Returns an empty string, not null, when no child matches. Otherwise it returns the first
        /// match's Value, which for a branch child is its children rendered as a property string.
        /// </summary>
        public string ValueOf(string key, int startIndex)
        {
            int index = IndexOf(key, startIndex);
            if (index >= 0)
            {
                return Get(key, startIndex).Value;
            }
            return String.Empty;
        }
        protected int IndexOf(ConfigProperty compare)
        {
            return IndexOf(compare, 0);
        }

        /// <summary>
        /// Position of the first direct child that equals compare under Compare, or -1.
        /// </summary>
        protected int IndexOf(ConfigProperty compare, int startIndex)
        {
            if (HasElements)
            {
                List<ConfigProperty> elems = Elements;
                for (int i = startIndex; i < elems.Count; ++i)
                {
                    if (elems[i].Equals(compare))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        public ConfigProperty Item(string key)
        {
            return Get(key);
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException for a leaf as well as for an index outside 0 to
        /// Count-1; the message reports Count.
        /// </summary>
        public ConfigProperty Item(int index)
        {
            if (HasElements && index >= 0 && index < Elements.Count)
            {
                return Elements[index];
            }
            throw new ArgumentOutOfRangeException("index", String.Format("Index:{0} max: {1}", index, this.Count));
        }

        public bool TryGetIndexOf(string key, out int index)
        {
            return TryGetIndexOf(key, out index, 0);
        }
        public bool TryGetIndexOf(string key, out int index, int startIndex)
        {
            index = IndexOf(key, startIndex);
            return index >= 0;
        }

        protected int IndexOf(string key)
        {
            return IndexOf(key, 0);
        }
        /// <summary>
        /// Case-insensitive key match from startIndex, returning -1 when nothing matches or on a
        /// leaf; Contains, Set and Remove build on it.
        /// </summary>
        protected int IndexOf(string key, int startIndex)
        {
            if (HasElements)
            {
                List<ConfigProperty> elems = Elements;
                for (int i = startIndex; i < elems.Count; ++i)
                {
                    if (elems[i].Equals(key))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }
        public int IndexOf(string key, string subKey)
        {
            return IndexOf(key, subKey, 0);
        }

        public int IndexOf(string key, string subKey, int startIndex)
        {
            if (HasElements)
            {
                for (int i = startIndex; i < Elements.Count; ++i)
                {
                    ConfigProperty p = Elements[i];
                    if (p.Equals(key) && p.Contains(subKey))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }
        public int IndexOf(string key, ConfigProperty propertyMatch)
        {
            return IndexOf(key, propertyMatch, 0);
        }
        public int IndexOf(string key, ConfigProperty propertyMatch, int startIndex)
        {
            if (HasElements)
            {
                ConfigProperty p = null;
                for (int i = startIndex; i < Elements.Count; ++i)
                {
                    p = Elements[i];
                    if (p.Equals(key) && p.Contains(propertyMatch))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }
        #endregion

        #region Remove

        /// <summary>
        /// Removes the children and the value but keeps the key, the state and the wrapping flags.
        /// The list is emptied before it is dropped, so code still holding the old list object sees
        /// it empty.
        /// </summary>
        public void Clear()
        {
            if (HasElements)
            {
                m_elements.Clear();
            }
            m_elements = null;
            m_value = String.Empty;
        }

        /// <summary>
        /// Looks at direct children only, without recursing into grandchildren.
        /// </summary>
        public bool Contains(string key)
        {
            return IndexOf(key) >= 0;
        }
        public bool Contains(string key, string subKey)
        {
            return IndexOf(key, subKey) >= 0;
        }
        public bool Contains(ConfigProperty prop)
        {
            return IndexOf(prop) >= 0;
        }
        public bool Contains(string key, ConfigProperty propMatch)
        {
            return IndexOf(key, propMatch) >= 0;
        }

        /// <summary>
        /// List.Remove goes through the overridden Equals, so it deletes the first child with the
        /// same key and property string, which may be an equal earlier child rather than this
        /// instance.
        /// </summary>
        public void Remove(ConfigProperty prop)
        {
            if (HasElements)
            {
                Elements.Remove(prop);
            }
        }

        public void Remove(string key)
        {
            Remove(key, 0, true);
        }

        public void RemoveNot(string key)
        {
            Remove(key, 0, false);
        }

        public void Remove(string key, int startIndex)
        {
            Remove(key, startIndex, true);
        }

        public void RemoveNot(string key, int startIndex)
        {
            Remove(key, startIndex, false);
        }

        /// <summary>
        /// A single key with matching set removes only the first match at or after startIndex. A
        /// multi-choice key, or matching false, goes to RemoveMultiple, which removes every hit, so
        /// RemoveNot('A') deletes all children not keyed exactly 'A'.
        /// </summary>
        internal void Remove(string key, int startIndex, bool matching)
        {
            if (HasElements)
            {
                if (ConfigHelper.IsMultiChoiceKey(key) || !matching)
                {
                    RemoveMultiple(key, startIndex, matching);
                }
                else
                {
                    int index = IndexOf(key, startIndex);
                    if (index >= 0)
                    {
                        Elements.Remove(Elements[index]);
                    }
                }
            }
        }

        /// <summary>
        /// Prunes Drop nodes at every depth. Each child is cleaned recursively before its own state
        /// is checked, and removals wait until the loop ends because a List can't change while
        /// foreach enumerates it.
        /// </summary>
        public void RemoveDropped()
        {
            List<ConfigProperty> removeList = new List<ConfigProperty>();
            if (HasElements)
            {
                foreach (ConfigProperty p in Elements)
                {
                    if (p.HasElements)
                    {
                        p.RemoveDropped();
                    }
                    if (p.IsDrop)
                    {
                        removeList.Add(p);
                    }
                }
                foreach (ConfigProperty p in removeList)
                {
                    Elements.Remove(p);
                }
            }
        }

        /// <summary>
        /// Removes only the first child that has the key and holds a direct child equal to
        /// propMatching.
        /// </summary>
        public void Remove(string key, ConfigProperty propMatching)
        {
            if (HasElements)
            {
                ConfigProperty prop = Get(key, propMatching);
                if (prop != null)
                {
                    Elements.Remove(prop);
                }
            }
        }


        /// <summary>
        /// Removes every direct child with the key, matched case-insensitively from index 0, and
        /// always returns null. Matches are collected first so removals don't shift the index loop.
        /// </summary>
        public ConfigProperty RemoveAll(string key)
        {
            if (HasElements)
            {
                List<ConfigProperty> keep = new List<ConfigProperty>();
                for (int i = 0; i < Elements.Count; ++i)
                {
                    ConfigProperty p = Elements[i];
                    if (p.Equals(key))
                    {
                        keep.Add(p);
                    }
                }
                foreach (ConfigProperty p in keep)
                {
                    Elements.Remove(p);
                }
            }
            return null;
        }

        internal void RemoveMultiple(string multiKeys, int startIndex)
        {
            RemoveMultiple(multiKeys, startIndex, true);
        }

        /// <summary>
        /// Uses the same key test as GetMultiple but deletes the chosen children; for example, keys
        /// 'A,B' with matching false over A, C and B remove C.
        /// </summary>
        internal void RemoveMultiple(string multiKeys, int startIndex, bool matching)
        {
            if (HasElements)
            {
                List<ConfigProperty> removeList = new List<ConfigProperty>();
                bool isMatch = false;
                string[] keys = multiKeys.Split(',');
                for (int i = startIndex; i < Count; ++i)
                {
                    ConfigProperty p = Elements[i];
                    foreach (string k in keys)
                    {
                        isMatch = (String.Compare(k, p.Key) == 0);
                        if (isMatch)
                        {
                            break;
                        }
                    }
                    if (matching && isMatch != false || !matching && isMatch == false)
                    {
                        removeList.Add(p);
                    }
                }
                foreach (ConfigProperty p in removeList)
                {
                    Elements.Remove(p);
                }
            }
        }
        #endregion

        #region Add or Set
        /// <summary>
        /// Reading the getter on a leaf leaves an empty list behind, though HasElements still
        /// reports false. The setter stores the caller's list object itself.
        /// </summary>
        public List<ConfigProperty> Elements
        {
            get { if (m_elements == null) m_elements = new List<ConfigProperty>(); return m_elements; }
            set { m_elements = value; }
        }
        public void Set(string key, string express)
        {
            Set(key, express, 0);
        }
        /// <summary>
        /// Updates the first matching child at or after startIndex, or appends a new child through
        /// Add when none matches. The append happens even if a child with the key exists before
        /// startIndex.
        /// </summary>
        public void Set(string key, string express, int startIndex)
        {
            int index = IndexOf(key, startIndex);
            if (index >= 0)
            {
                // TrimExpress runs before the Value setter, which may then parse the text into
                // children if it is complex.
                Elements[index].Value = ConfigHelper.TrimExpress(express);
            }
            else
            {
                Add(key, express);
            }
        }

        /// <summary>
        /// Very tricky, depending on message, the value could be the key i.e.
        /// INSTANCENAME, (PORT=25521), the [Instance are the key and port is the value in an element.  The second element has the value and so forth.
        /// </summary>
        /// <param name="prop"></param>
        public void Set(ConfigProperty prop)
        {
            // Copies prop so the stored child is independent of the caller's object. Matching is
            // by key only, case-insensitively, and a keyless copy is not appended because Add
            // skips it.
            ConfigProperty replace = new ConfigProperty(prop);
            int index = IndexOf(replace.Key, 0);
            if (index >= 0)
            {
                Elements[index] = replace;            
            }
            else
            {
                Add(replace);
            }
        }

        /// <summary>
        /// Very tricky, depending on message, the value could be the key i.e.
        /// INSTANCENAME, (PORT=25521), the [Instance are the key and port is the value in an element.  The second element has the value and so forth.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="prop"></param>
        public void Set(string key, ConfigProperty prop)
        {
            Set(key, prop, 0);
        }

        /// <summary>
        /// The matched child's children are replaced by prop itself, not a copy. Without a match,
        /// Add(key, prop) appends a new child keyed key that wraps prop.
        /// </summary>
        public void Set(string key, ConfigProperty prop, int startIndex)
        {
            int index = IndexOf(key, startIndex);
            if (index >= 0)
            {
                Elements[index].Elements.Clear();
                Elements[index].Elements.Add(prop);
            }
            else
            {
                Add(key, prop);
            }
        }

        public void Set(ConfigProperty key, string express)
        {
            Set(key, express, 0);
        }

        /// <summary>
        /// Finds the child by key and full property string through Compare and does nothing when
        /// none is found; unlike the string-key form, it never adds.
        /// </summary>
        public void Set(ConfigProperty key, string express, int startIndex)
        {
            int index = IndexOf(key, startIndex);
            if (index >= 0)
            {
                Elements[index].Value = ConfigHelper.TrimExpress(express);
            }
        }

        public void Set(ConfigProperty key, ConfigProperty prop)
        {
            Set(key, prop, 0);
        }
        /// <summary>
        /// Uses the same matching as the overload above and leaves the found child with prop as its
        /// only child.
        /// </summary>
        public void Set(ConfigProperty key, ConfigProperty prop, int startIndex)
        {

            int index = IndexOf(key, startIndex);
            if (index >= 0)
            {
                Elements[index].Elements.Clear();
                Elements[index].Elements.Add(prop);
            }
        }

        public void Add(string key, string express)
        {
            Add(key, express, false);
        }
        /// <summary>
        /// Always appends, even when a child with the same key already exists.
        /// </summary>
        public void Add(string key, string express, bool isPasswordOrUid)
        {
            // A null key throws in the Key setter; an empty key is accepted here, unlike in
            // Add(ConfigProperty).
            ConfigProperty newProp = new ConfigProperty { Key = key };
            if (!String.IsNullOrEmpty(express))
            {
                // The flag keeps the value out of complex parsing, so it stays a plain value;
                // SetValue still leaves it untrimmed only when the key is PWD or UID.
                if (isPasswordOrUid)
                {
                    newProp.SetValue(express);
                }
                else
                {
                    // Other values are trimmed and then stored plainly, or parsed into children of
                    // the new node when ConfigHelper judges them complex.
                    express = ConfigHelper.TrimExpress(express);
                    if (!ConfigHelper.IsComplex(express))
                    {
                        newProp.SetValue(express);
                    }
                    else
                    {
                        newProp.Value = ConfigHelper.TrimExpress(express);
                    }
                }
            }
            Elements.Add(newProp);
        }

        /// <summary>
        /// Wraps property, uncopied, as the only child of a new child keyed key; e.g. Add('K', leaf
        /// A=1) prints as K=(A=1; ); in the property string.
        /// </summary>
        public void Add(string key, ConfigProperty property)
        {
            key = key.Trim();
            ConfigProperty newProp = new ConfigProperty { Key = key };
            newProp.Elements.Add(property);

            Elements.Add(newProp);
        }

        /// <summary>
        /// Parses express and appends each top-level parsed child, or the single parsed node;
        /// entries without a key are dropped by Add(ConfigProperty).
        /// </summary>
        public void Add(string express)
        {
            ConfigProperty properties = ConfigHelper.PropertyFromString(express);
            if (properties.HasElements)
            {
                foreach (ConfigProperty p in properties.Elements)
                {
                    Add(p);
                }
            }
            else
            {
                Add(properties);
            }
        }

        /// <summary>
        /// Appends the same instance, not a copy, and ignores null or keyless properties without an
        /// error.
        /// </summary>
        public void Add(ConfigProperty property)
        {
            if (property != null && !String.IsNullOrEmpty(property.Key))
            {
                Elements.Add(property);
            }
        }

        public void AddFrom(ConfigProperty property)
        {
            if (property != null && property.HasElements)
            {
                // The source's own key doesn't matter: a keyless container such as GetAll's result
                // hands on its keyed children too.
                foreach (ConfigProperty p in property.Elements)
                {
                    if (!String.IsNullOrEmpty(p.Key))
                    {
                        Elements.Add(p);
                    }
                }
            }
        }
        #endregion

        #region String Representation
        /// <summary>
        /// Compare uses this text, so a change to the property format also changes which nodes
        /// compare equal.
        /// </summary>
        public override string ToString()
        {
            return ToPropertyString();
        }
        public string ToPropertyString()
        {
            return ToPropertyString(0, false, false);
        }

        public string ToPropertyString(bool punct)
        {
            return ToPropertyString(0, punct, false);
        }
        public string ToPropertyString(bool punct, bool clearPassword)
        {
            return ToPropertyString(0, punct, clearPassword);
        }

        /// <summary>
        /// Writes KEY= before the content, wraps children in parentheses and ends every entry with
        /// '; ', e.g. a node K with leaves A=1 and B=2 gives 'K=(A=1; B=2; ); '. The level is
        /// raised on entry and used only for tab indentation when punct is set, so top-level
        /// children get one tab. Dropped children are left out unless punct is set, in which case
        /// every node is shown with its state marker.
        /// </summary>
        internal string ToPropertyString(int level, bool punct, bool clearPassword)
        {
            ++level;
            StringBuilder sb = new StringBuilder();
            // A keyless node, such as a GetAll result, writes its children without KEY= or
            // parentheses, e.g. 'A=1; B=2; '.
            bool isKey = !String.IsNullOrEmpty(m_key);
            if (isKey)
            {
                if (punct)
                    sb.Append(PunctPrefix);
                sb.Append(m_key);
                sb.Append('=');
            }
            if (HasElements)
            {
                if (isKey)
                    sb.Append('(');

                int i = 0;
                foreach (ConfigProperty p in Elements)
                {
                    if (punct)
                    {
                        sb.Append(Environment.NewLine);
                        for (int t = 0; t < level; ++t)
                            sb.Append('\t');
                    }
                    if (p.HasElements)
                    {
                        // A branch child writes its own marker inside the recursive call, and only
                        // when it has a key.
                        if (!p.IsDrop || punct)
                        {
                            sb.Append(p.ToPropertyString(level, punct, clearPassword));
                        }
                    }
                    else
                    {
                        // The marker is written before the drop test, so in punct mode a dropped
                        // leaf appears as '- KEY=value; '.
                        if (punct)
                            sb.Append(p.PunctPrefix);
                        if (!p.IsDrop || punct)
                        {
                            string childValue = expandValue(p.m_key, p.m_value);
                            // Masking matches the key "PWD" case-insensitively, as SetValue does;
                            // the mask length equals the value length, e.g. "abc" becomes "***".
                            if (clearPassword && childValue != null && String.Compare("PWD", p.m_key, true) == 0)
                            {
                                childValue = new string('*', childValue.Length);
                            }
                            // Braces win over quotes; the tripled braces in the format produce
                            // literal { and } around the value.
                            if (p.UseBraces)
                            {
                                sb.Append(string.Format("{0}={{{1}}}; ", p.m_key, childValue));
                            }
                            else if (p.UseQuotes)
                            {
                                sb.Append(string.Format("{0}=\"{1}\"; ", p.m_key, childValue));
                            }
                            else
                            {
                                sb.Append(string.Format("{0}={1}; ", p.m_key, childValue));
                            }
                        }
                    }
                    ++i;
                }
                if (punct)
                {
                    sb.Append(Environment.NewLine);
                    for (int t = 0; t < level; ++t)
                        sb.Append('\t');
                }

                if (isKey)
                    sb.Append("); ");
            }
            else
            {
                string val;
                if (UseBraces) //this is to handle a literal value that really requires braces, such as when pushing a value to ADDRESS through CONFIG MONIKER
                {
                    val = String.Format("{{{0}}}", expandValue());
                }
                else if (UseQuotes) //this is to handle a literal value that really requires quotes
                {
                    val = String.Format("\"{0}\"", expandValue());
                }
                else
                {
                    val = expandValue();
                }

                // Here the wrapping is applied before masking, so a quoted PWD of abc becomes
                // '*****', covering the quotes too. A PWD child inside a branch is masked before
                // wrapping and keeps its quotes.
                if (clearPassword && String.Compare("PWD", m_key, true) == 0)
                {
                    val = new string('*', val.Length);
                }
                sb.Append(val);
                // A keyless node with an empty value produces nothing rather than a bare '; '.
                if (sb.Length > 0)
                {
                    sb.Append("; ");
                }
            }
            return sb.ToString();
        }

        public string ToBNFString()
        {
            return ToBNFString(0, false);
        }

        public string ToBNFString(bool punct)
        {
            return ToBNFString(0, punct);
        }

        /// <summary>
        /// Level 1 is the command level. The root, called at level 0, writes its key without a
        /// verb. Its direct leaf children get ADD, SET or DROP from their state, and branches at
        /// level 1 get the verb before their key and their children in parentheses. E.g. root
        /// CONFIG with a New leaf A='x' and a dropped leaf B gives: CONFIG ADD A 'x', DROP B, when
        /// neither multi-choice test applies.
        /// </summary>
        internal string ToBNFString(int level, bool punct)
        {
            const int commandLevel = 1;
            bool isKey = !String.IsNullOrEmpty(m_key);

            StringBuilder sb = new StringBuilder();
            if (isKey)
            {
                if (level == commandLevel)
                    sb.Append(BnfPrefix);
                sb.Append(m_key);
                sb.Append(' ');
            }
            if (HasElements)
            {
                ++level; //Went into the lvl
                // The root's children aren't parenthesised because level is only 1 there; deeper
                // keyed branches are.
                if (isKey && level > 1)
                    sb.Append('(');

                int i = 0;
                foreach (ConfigProperty p in Elements)
                {
                    if (i > 0)
                    {
                        sb.Append(", ");
                    }
                    if (punct)
                    {
                        sb.Append(Environment.NewLine);
                        for (int t = 0; t < level; ++t)
                            sb.Append('\t');
                    }
                    if (p.HasElements)
                    {
                        sb.Append(p.ToBNFString(level, punct));
                    }
                    else
                    {
                        if (level == commandLevel)
                            sb.Append(p.BnfPrefix);
                        // Dropped leaves show only their key, without their value.
                        if (p.IsDrop)
                        {
                            sb.Append(p.Key);
                        }
                        else if (this.MultiChoice || ConfigHelper.IsMultiChoiceValue(p.m_value))
                        {   
                            // Trim removes every leading and trailing square bracket, so key A
                            // with value [a,b] is written as A (a,b).
                            sb.Append(string.Format("{0} ({1})", p.m_key, p.m_value.Trim('[', ']')));
                        }
                        else if (!String.IsNullOrEmpty(p.m_value))
                        {
                            sb.Append(string.Format("{0} '{1}'", p.m_key, p.m_value));
                        }
                        else
                        {
                            // A leaf with an empty value writes just its key, without quotes.
                            sb.Append(string.Format("{0}", p.m_key));
                        }
                    }
                    ++i;
                }
                if (punct)
                {
                    sb.Append(Environment.NewLine);
                    for (int t = 0; t < level ; ++t)
                        sb.Append('\t');
                }
                if(isKey && level > 1)
                    sb.Append(')');
            }
            else
            {
                // A leaf reached directly writes its raw value; quoting and multi-choice forms are
                // applied only in the parent's loop.
                sb.Append(m_value);
            }
            return sb.ToString();
        }
        
        #region Prefix
        /// <summary>
        /// Maps Drop, Read and New to '- ', '# ' and '+ '; any other state gives no marker.
        /// </summary>
        private string PunctPrefix
        {
            get
            {
                switch (this.State)
                {
                    case ConfigState.Drop:
                        return PrefixDrop;
                    case ConfigState.Read:
                        return PrefixRead;
                    case ConfigState.New:
                        return PrefixAdd;
                    default: 
                        return String.Empty;
                }
            }
        }
        
        /// <summary>
        /// Read maps to SET, New to ADD and Drop to DROP, each with a trailing space; any other
        /// state gives none.
        /// </summary>
        private string BnfPrefix
        {
            get
            {
                switch (State)
                {
                    case ConfigState.Drop:
                        return BnfPrefixDrop;
                    case ConfigState.Read:
                        return BnfPrefixSet;
                    case ConfigState.New:
                        return BnfPrefixAdd;
                    default:
                        return String.Empty;
                }
            }
        }
        #endregion
        #endregion

        #region XML String Representation
        public string ToXMLString()
        {
            return ToXMLString(0);
        }
        /// <summary>
        /// Nests keys as element names, e.g. K with leaf A=1 gives
        /// &lt;K&gt;&lt;A&gt;1&lt;/A&gt;&lt;/K&gt;. State, the wrapping flags and password masking
        /// aren't applied, and dropped children are written too.
        /// </summary>
        internal string ToXMLString(int level)
        {
            ++level;
            StringBuilder sb = new StringBuilder();
            sb.Append(String.Format("<{0}>", m_key));
            if (HasElements)
            {
                int i = 0;
                foreach (ConfigProperty p in Elements)
                {
                    if (p.HasElements)
                    {
                        sb.Append(p.ToXMLString(level));
                    }
                    else
                    {
                        sb.Append(String.Format("<{0}>{1}</{0}>", p.m_key, p.m_value));
                    }
                    ++i;
                }
            }
            else
            {
                sb.Append(m_value);
            }
            sb.Append(String.Format("</{0}>", m_key));
            --level;
            return sb.ToString();
        }
        #endregion
        internal void AddKeyValue(string key, string value)
        {
            key = key.Trim();
            value = value.Trim();

            SetValue(value);
        }

        #region Static Representation

        #region fields
        static readonly ConfigProperty s_empty;

        #endregion

        static ConfigProperty()
        {
            s_empty = new ConfigProperty { Key = String.Empty };
        }

        /// <summary>
        /// Every call returns the same shared instance, so changes made through it are seen by all
        /// later callers; while untouched it reports IsEmpty as true.
        /// </summary>
        public static ConfigProperty Empty
        {
            get { return s_empty; }
        }


        #endregion

        #region IComparable Members

        #region Operators
        /// <summary>
        /// Routes through Compare, so == means the same key and the same property string rather
        /// than the same instance; a check such as p != null also goes through Compare.
        /// </summary>
        public static bool operator ==(ConfigProperty i1, ConfigProperty i2)
        {
            return Compare(i1, i2) == 0;
        }
        public static bool operator !=(ConfigProperty i1, ConfigProperty i2)
        {
            return Compare(i1, i2) != 0;
        }
        public static bool operator <(ConfigProperty i1, ConfigProperty i2)
        {
            return Compare(i1, i2) < 0;
        }
        public static bool operator <=(ConfigProperty i1, ConfigProperty i2)
        {
            return Compare(i1, i2) <= 0;
        }
        public static bool operator >(ConfigProperty i1, ConfigProperty i2)
        {
            return Compare(i1, i2) > 0;
        }
        public static bool operator >=(ConfigProperty i1, ConfigProperty i2)
        {
            return Compare(i1, i2) >= 0;
        }
        public override bool Equals(object other)
        {
            return (other != null && other is ConfigProperty && ConfigProperty.Compare(this, other as ConfigProperty) == 0);
        }
        public bool Equals(ConfigProperty other)
        {
            return (ConfigProperty.Compare(this, other) == 0);
        }
        public int CompareTo(ConfigProperty other)
        {
            return ConfigProperty.Compare(this, other);
        }
        /// <summary>
        /// A single constant for every instance stays consistent with the key-and-text Equals,
        /// whose result can change whenever the node is edited.
        /// </summary>
        public override int GetHashCode()
        {
            return 23; //You are not IInterable so you don't implement it
        }
        #endregion
        /// <summary>
        /// When DataHelper.ReferenceCompare reports that it has decided, its result is returned.
        /// Otherwise keys are compared case-sensitively and, if they are equal, the full property
        /// strings; e.g. A=1 and A=2 share a key, so 'A=1; ' and 'A=2; ' decide and the first sorts
        /// lower.
        /// </summary>
        public static int Compare(ConfigProperty i1, ConfigProperty i2)
        {
            int result;
            if (DataHelper.ReferenceCompare<ConfigProperty>(i1, i2, out result))
                return result;

            result = String.Compare(i1.Key, i2.Key);
            if (result == 0)
            {
                result = String.Compare(i1.ToString(), i2.ToString());
            }
            return result;
        }


        /// <summary>
        /// Private key test behind every single-key lookup; inside the class, p.Equals(key) with a
        /// string resolves here instead of to Equals(object).
        /// </summary>
        bool Equals(string key)
        {
            return (this.CompareKey(key) == 0);
        }

        /// <summary>
        /// Case-insensitive comparison, so 'port' matches 'PORT'.
        /// </summary>
        public int CompareKey(string key)
        {
            return String.Compare(Key, key, true);
        }

        #endregion
    }
}
