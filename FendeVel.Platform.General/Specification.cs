using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace FendeVel.Platform.General
{
    /// <summary>
    /// A named, XML-serializable list of property specifications plus a list of category names,
    /// searched by name or by label.
    /// </summary>
    [XmlRootAttribute("Specification", Namespace = @"", IsNullable = false)]
    public class Specification
    {
        #region Default values
        private const string DefaultName = "Spec";
        #endregion

        #region Contructors and initilization
        private void _init()
        {
            // A new instance has the name "Spec" and empty lists, so every lookup on it returns
            // null.
            Name = DefaultName;
            Properties = new List<SpecificationProperty>();
            Categories = new List<string>();
        }

        public Specification()
        {
            _init();
        }

        public Specification(string name)
        {
            _init();
            Name = name;
        }
        #endregion

        #region Properties
        public List<String> Categories { get; set; }

        public string Name { get; set; }

        public List<SpecificationProperty> Properties { get; set; }
        #endregion

        #region Class Methods
        /// <summary>
        /// Returns the first property whose Name equals name under case-sensitive string.Compare,
        /// or null if none does.
        /// </summary>
        public SpecificationProperty FindByName(string name)
        {
            foreach (SpecificationProperty specProp in Properties)
            {
                if (string.Compare(specProp.Name, name) == 0)
                {
                    return specProp;
                }
            }

            return null;
        }

        /// <summary>
        /// Same search as FindByName, but on Label.
        /// </summary>
        public SpecificationProperty FindByLabel(string label)
        {
            foreach (SpecificationProperty specProp in Properties)
            {
                if (string.Compare(specProp.Label, label) == 0)
                {
                    return specProp;
                }
            }

            return null;
        }

        /// <summary>
        /// Same match as FindByName, reported as a bool with the match in specProp; specProp is
        /// null when the result is false.
        /// </summary>
        public bool TryGetProperty(string name, out SpecificationProperty specProp)
        {
            specProp = null;

            foreach (SpecificationProperty sp in Properties)
            {
                if (string.Compare(name, sp.Name) == 0)
                {
                    specProp = sp;

                    break;
                }
            }

            return specProp != null;
        }

        public override string ToString()
        {
            return Name;
        }

        #endregion        
    }
}
