using System;
using System.Collections.Generic;
using System.Linq;
using FendeVel.Platform.FedServer;

namespace FendeVel.Platform.FedServer
{
	public class DataHubItem
	: IDataHubItem
	, IEquatable<DataHubItem>
	, IComparable
	, IComparable<DataHubItem>
	, System.ComponentModel.INotifyPropertyChanged
	{
		private FendeVel.Platform.General.ConfigProperty m_config;

		private string mID;
		private string mName;
		private string mParentName;
		private string mDescription;

		[NonSerialized]

		private System.ComponentModel.PropertyChangedEventHandler mPropertyChanged = null;

		#region Constructors

		/// <summary>
		/// Resets every field to its empty state. Config and OriginalConfig end up null, so the
		/// next Config read builds a fresh one.
		/// </summary>
		private void _init()
		{
			// Clean members
			mID = string.Empty;
			FedServerID = 0;
			Name = string.Empty;
			ParentName = string.Empty;
			this.Description = string.Empty;
			this.Config = null;
			this.OriginalConfig = null;
			this.Touched = DateTime.Now;
		}

		/// <summary>
		/// Copies everything except mID. Through the copy constructor mID was just cleared, so the
		/// copy's ID falls back to its name. Through Assign, this item keeps its own mID.
		/// </summary>
		private void _assign(DataHubItem item)
		{
			// Copy members
			this.Name = item.Name;
			this.ParentName = item.ParentName;
			this.Description = item.Description;
			this.Touched = item.Touched;
			this.FedServerID = item.FedServerID;

			m_config = null;
			// The Config getter never returns null and creates a config on the source when it has
			// none, so this branch always runs.
			if (null != item.Config)
			{
				// Each item gets its own ConfigProperty instance built from the source's, so edits
				// to one item's top-level config object do not land on the other.
				this.Config = new FendeVel.Platform.General.ConfigProperty(item.Config);
			}

			// Two Configs are needed to determine the differences
			this.OriginalConfig = null;
			if (null != item.OriginalConfig)
			{
				this.OriginalConfig = new FendeVel.Platform.General.ConfigProperty(item.OriginalConfig);
			}
		}

		/// <summary>
		/// Runs _init first, so Assign(IomItem) also clears FedServerID, ParentName and both
		/// configs.
		/// </summary>
		private void _assign(FendeVel.Iom.IomItem item)
		{
			_init();

			// Copy pertinent members
			this.ID = item.ID;
			// SetName is used rather than Name, so no "name" change notification is raised here.
			this.SetName(item.Name);
			this.Description = item.Description;
		}

		public DataHubItem()
		{
			_init();
		}

		public DataHubItem(DataHubItem item)
		{
			_init();
			_assign(item);
		}

		public DataHubItem(FendeVel.Iom.IomItem item)
		{
			_init();
			_assign(item);
		}

		public DataHubItem(string name)
		{
			_init();
			Name = name;
		}
		#endregion

		public virtual void Init() { _init(); }
		public virtual void Assign(DataHubItem item) { _assign(item); }
		public virtual void Assign(FendeVel.Iom.IomItem item) { _assign(item); }

		public virtual ItemType ItemType
		{
			get { return ItemType.BaseItem; }
		}

		/// <summary>
		/// The base item permits nothing: every CanDo value, TestConnect and Login included,
		/// returns false. Derived classes call this for the actions they do not handle.
		/// </summary>
		public virtual bool Can(CanDo canDo)
		{
			switch (canDo)
			{
				case CanDo.TestConnect:
				case CanDo.Login:
					break;

				default:
					break;
			}
			return false;
		}

		/// <summary>
		/// Determine if this item is a child of specified item
		/// Its child if this parent equals item's name
		/// </summary>
		public bool IsChildOf(DataHubItem item )
		{
			// Case-sensitive, culture-aware match of this ParentName against the other item's
			// Name. A null item throws.
			return (string.Compare(this.ParentName, item.Name) == 0);
		}

		public void SetDataHub(FedServerConnect hub)
		{
			this.FedServerID = hub.ID;
			Touch();
		}

		public void Touch() { Touched = DateTime.Now; }

		public bool SameDataHub(DataHubItem item)
		{
			// A FedServerID of 0 means no server is assigned, so two unassigned items never count
			// as sharing a hub.
			return ((this.FedServerID != 0) && (this.FedServerID == item.FedServerID));
        }
        #region Config management for compare needs

        /// <summary>
        /// Get/set storage for the config this item had when retrieved from the garteno.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
		public FendeVel.Platform.General.ConfigProperty OriginalConfig { set; get; }

		/// <summary>
		/// Flags true if this item has a valid xml config configuration
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public bool HasConfig { get { return (m_config != null); } }

		/// <summary>
		/// Gets/sets xml configuration for this item;
		/// property is created on use
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public FendeVel.Platform.General.ConfigProperty Config
		{
			get
			{
				// Created on first read. Catalogs, schemas and data sources get the OPTIONS key;
				// other item types get an empty key.
				if (null == m_config)
				{
					// Create
					m_config = new FendeVel.Platform.General.ConfigProperty();

                    if (this.IsCatalog || this.IsSchema || this.IsDataSource)
					{
						// This configuration element must exist
						m_config.Key = KeyWords.AttrOptions;
					}
				}
				return m_config;
			}
			set
			{
				m_config = value;
			}
		}
		#endregion
		#region Basic Properties
		/// <summary>
		/// Returns true if this object is valid
		/// </summary>
		public virtual bool IsValid
		{
			get { return (!string.IsNullOrEmpty(this.Name)); }
		}

		/// <summary>
		/// Gets/sets ID for this item;
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public string ID
		{
			set
			{
				mID = value;
				// Listeners receive "ID", while the other setters send lowercase names such as
				// "name" and "parentName". Bindings must use these exact strings.
				Notify("ID");
			}
			get { return GetID(); }
		}

		/// <summary>
		/// Gets ID for this item, falling back to its name;
		/// override to handle unique requirements
		/// </summary>
		protected virtual string GetID()
		{
			// Example: with mID empty and Name "Sales", ID is "Sales".
			return string.IsNullOrEmpty(mID) ? mName : mID;
		}

		/// <summary>
		/// Gets/sets name for this item;
		/// </summary>
		public string Name
		{
			set
			{
				SetName(value);
				Notify(Attr.Name);
			}
			get { return mName; }
		}

		/// <summary>
		/// Sets name for this item;
		/// </summary>
		protected virtual void SetName(string value)
		{
			mName = value;
		}

		/// <summary>
		/// Gets/sets ParentName which was commonly known as Catalogname and Domain
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public virtual string ParentName
		{
			set
			{
				mParentName = value;
				Notify(Attr.ParentName);
			}
			get { return mParentName; }
		}

		/// <summary>
		/// Gets/sets time of last touch;
		/// used to determine concurrent updates
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public DateTime Touched { set; get; }

		/// <summary>
		/// Gets age of item since last touched
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public TimeSpan Age { get { return System.DateTime.Now.Subtract(this.Touched); } }

		/// <summary>
		/// Gets fully qualified quoted name for this item;
		/// item is separated from parent items by dots as in "x"."y"
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public virtual string QuotedFullName
		{
			get
			{
				string name = string.Empty;
				if (!string.IsNullOrEmpty(ParentName))
				{
					// Example: ParentName "cat" and Name "s1" give "cat"."s1". Only ParentName and
					// Name are used, so any deeper qualification must already be in ParentName.
					name = string.Format("\"{0}\".\"{1}\"", ParentName, Name);
				}
				else
				{
					name = string.Format("\"{0}\"", Name);
				}
				return name;
			}
		}

		/// <summary>
		/// Gets fully qualified name for this item;
		/// item is separated from parent items by dots
		/// as in catalog.schema.item
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public virtual string FullName
		{
			get
			{
				if (!string.IsNullOrEmpty(ParentName))
				{
					// Example: cat.s1. Without a ParentName this is just Name.
					return string.Format("{0}.{1}", ParentName, Name);
				}
				else
				{
					return Name;
				}
			}
		}

		[System.Xml.Serialization.XmlIgnore]
		public int FedServerID { set; get; }

        #endregion

		/// <summary>
		/// Get/set user-provided description
		/// </summary>
		public string Description
		{
			set
			{
				mDescription = value;
				Notify(Attr.Description);
			}
			get { return mDescription; }
		}

		#region ItemType Helpers

		[System.Xml.Serialization.XmlIgnore]
		public bool IsDataHub
		{
			get { return (this.ItemType == ItemType.FedServerConnect); }
		}

		[System.Xml.Serialization.XmlIgnore]
		public bool IsDataService
		{
			get { return (this.ItemType == ItemType.DataService); }
		}

		[System.Xml.Serialization.XmlIgnore]
		public bool IsCatalog
		{
			get { return (this.ItemType == ItemType.Catalog); }
		}

		[System.Xml.Serialization.XmlIgnore]
		public bool IsSchema
		{
			get { return (this.ItemType == ItemType.Schema); }
		}

		[System.Xml.Serialization.XmlIgnore]
		public bool IsDataSource
		{
			get { return (this.ItemType == ItemType.DataSource); }
		}

		[System.Xml.Serialization.XmlIgnore]
		public bool IsUser
		{
			get { return (this.ItemType == ItemType.User); }
		}

		[System.Xml.Serialization.XmlIgnore]
		public bool IsExternalAccount
		{
			get { return (this.ItemType == ItemType.ExternalAccount); }
		}

		[System.Xml.Serialization.XmlIgnore]
		public bool IsUserMap
		{
			get { return (this.ItemType == ItemType.UserMap); }
		}
		#endregion

		/// <summary>
		/// Save config for later determination of config changes
		/// </summary>
		public void StoreConfig()
		{
			// Snapshot used later by CompareConfig. Reading Config creates an empty one if none
			// exists.
			this.OriginalConfig = new FendeVel.Platform.General.ConfigProperty(this.Config);
		}

		/// <summary>
		/// Compare saved config and set state as Add, Modify, or Remove
		/// </summary>
		public void CompareConfig()
		{
			// Without a snapshot, no element state is changed. Only keys present in the current
			// config are marked; keys found only in the snapshot get no state here.
			if (this.OriginalConfig != null)
			{
				foreach (FendeVel.Platform.General.ConfigProperty param in this.Config.Elements)
				{
					if (param.State != FendeVel.Platform.General.ConfigState.Remove)
					{
						// Elements already marked Remove keep that state. Others become Modify
						// when the snapshot holds their key, otherwise New.
						param.State = (this.OriginalConfig.Contains(param.Key)) ? 
									FendeVel.Platform.General.ConfigState.Modify : 
									FendeVel.Platform.General.ConfigState.New;
					}
				}
			}
		}

		public override string ToString()
		{
			// Do fully qualified name because this is what the IDE connection
			// expects in its connect property.
			return this.FullName;
		}

		#region Comparison Operators

		/// <summary>
		/// Compares the left item to the right item and tests if it is sorted earlier
		/// </summary>
		public static bool operator < ( DataHubItem i1, DataHubItem i2 )
		{
			return ( Compare( i1, i2 ) < 0 );
		}

		/// <summary>
		/// Compares the left item to the right item and tests if it is sorted earlier or the same
		/// </summary>
		public static bool operator <= ( DataHubItem i1, DataHubItem i2 )
		{
			return (Compare( i1, i2 ) <= 0);
		}
		
		/// <summary>
		/// Compares the left item to the right item and tests if it is sorted after the other
		/// </summary>
		public static bool operator > ( DataHubItem i1, DataHubItem i2 )
		{
			return (Compare( i1, i2 ) > 0);
		}

		/// <summary>
		/// Compares the left item to the right item and tests if it is sorted after or the same as the other
		/// </summary>
		public static bool operator >= ( DataHubItem i1, DataHubItem i2 )
		{
			return (Compare( i1, i2 ) >= 0);
		}

		#endregion Comparison Operators

		#region IComparable/IComparable<> Methods

		/// <summary>
		/// Compares this item with the specified item.
		/// </summary>
		public int CompareTo( DataHubItem other )
		{
			return Compare( this, other );
		}

		/// <summary>
		/// Compares this item with the specified item.
		/// </summary>
		public int CompareTo( object obj )
		{
			// Null or a non-DataHubItem sorts before this item.
			int nResult = 1;
			if ( obj != null )
			{
				DataHubItem item = obj as DataHubItem;
				if ( item != null )
				{
					nResult = Compare( this, item );
				}
			}
			return nResult;
		}


		#endregion IComparable/IComparable<> Methods

		#region IEquatable<>, Object Equality Methods

		/// <summary>
		/// Returns the hash code for this instance.
		/// </summary>
		public override int GetHashCode()
		{
			int hash = 23;
			// Overflow wraps in the default unchecked context.
			hash = hash * 37 + this.FedServerID;
			hash = hash * 37 + this.ParentName.GetHashCode();
			hash = hash * 37 + this.ID.GetHashCode();
			return hash;
		}

		private static bool Equals( DataHubItem i1, DataHubItem i2 )
		{
			if ( object.ReferenceEquals( i1, i2 ) )
			{
				// Both are null or terminated at same reference
				return true;
			}
			else if ( object.ReferenceEquals( null, i1 ) || object.ReferenceEquals( null, i2 ))
			{
				// One is null, cannot be the same
				return false;
			}
			// Both exist
			else if ( i1.FedServerID != i2.FedServerID )
			{
				// Different PFMs
				return false;
			}
			// Otherwise, they are the same when the parent names and IDs match, as in GetHashCode.
			return ( 0 == string.Compare( i1.ParentName, i2.ParentName, false ) && 0 == string.Compare( i1.ID, i2.ID, false ));
		}

		public override bool Equals( object other )
		{
			return Equals( this, other as DataHubItem );
		}

		public bool Equals( DataHubItem other )
		{
			return Equals( this, other );
		}

		public static bool operator ==( DataHubItem i1, DataHubItem i2 )
		{
			return Equals( i1, i2 );
		}

		public static bool operator !=( DataHubItem i1, DataHubItem i2 )
		{
			return !Equals( i1, i2 );
		}

		/// <summary>
		/// Ordering uses FedServerID, then ParentName, then Name, while Equals uses FedServerID and
		/// ID. Example: any item on server 1 sorts before any item on server 2, whatever the names.
		/// </summary>
		public static int Compare( DataHubItem i1, DataHubItem i2 )
		{
			int compare;
			// When ReferenceCompare settles the result, its out value is returned as is.
			if ( FendeVel.Platform.General.DataHelper.ReferenceCompare<DataHubItem>( i1, i2, out compare ))
			{
				return compare;
			}
			else
			{
				// Both were not null
				// Compare PFM convention
				if ( i1.FedServerID > i2.FedServerID )
				{
					return +1;
				}
				else if ( i1.FedServerID < i2.FedServerID )
				{
					return -1;
				}
				
				compare = string.Compare( i1.ParentName, i2.ParentName, false );
				if ( 0 == compare )
				{
					compare = string.Compare( i1.Name, i2.Name, false );
				}

				return compare;
			}
		}

		#endregion

		#region INotifyPropertyChanged Members
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
		{
			// Add and remove lock on this instance so concurrent subscriptions do not lose
			// handlers.
			[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
			add { mPropertyChanged += value; }

			[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
			remove { mPropertyChanged -= value; }
		}

		protected void Notify( string property )
		{
			// The handler is read once into a local, so a concurrent remove cannot null it between
			// the check and the call.
			System.ComponentModel.PropertyChangedEventHandler notify = mPropertyChanged;

			if (notify != null)
			{
				notify( this, new System.ComponentModel.PropertyChangedEventArgs( property ) );
			}
		}
		#endregion

		// Singleton for an empty item
		static readonly DataHubItem	sEmptyItem			= new DataHubItem();

		/// <summary>
		/// Retieves the singleton DataHubItem representing an empty Item
		/// </summary>
		public static DataHubItem Empty { get { return sEmptyItem; } }
	}
}
