using System;
using System.Collections.Generic;
using FendeVel.Platform.FedServer;

namespace FendeVel.Platform.FedServer
{
	public class DataService : DataHubItem
	{
		private const string DefaultVersion = "1.0";
		#region Members

		private string mDomain;
		private string mCatalog;
		private string mCatalogOriginal;
		private ServiceType mServiceType;
		private string mVersion;
		#endregion

		#region Construction

		/// <summary>
		/// Version must be set to a non-null value because its setter calls Trim.
		/// </summary>
		private void _init()
		{
			// Clean members
			this.ServiceType = ServiceType.None;
			this.Version = DefaultVersion;
			this.Domain = string.Empty;
			this.Catalog = string.Empty;
			this.mCatalogOriginal = string.Empty;
		}

		private void _assign( DataService ds )
		{
			// Copy members
			this.Version = ds.Version;
			this.ServiceType = ds.ServiceType;
			this.Domain = ds.Domain;
			this.Catalog = ds.Catalog;
			this.mCatalogOriginal = ds.mCatalogOriginal;
		}

		public DataService()
		{
			_init();
		}

		/// <summary>
		/// _init is not called here because _assign sets all five fields.
		/// </summary>
		public DataService( DataService ds )
			: base( ds )
		{
			_assign( ds );
		}

		public DataService( string name )
			: base( name )
		{
			_init();
		}

		public DataService( string name, ServiceType serviceType )
			: base( name )
		{
			_init();
			this.ServiceType = serviceType;
		}
		#endregion

		/// <summary>
		/// Returns true if this service uses the external account in connecting.
		/// </summary>
		public bool UsesExternalAccount
		{
			// True for every type except BASE, including None.
			get { return !(this.ServiceType == ServiceType.BASE); }
		}

		/// <summary>
		/// Flags true if this type of service supports the concept
		/// of having a unique catalog qualified to its domain.
		/// As in myDS.myDom.myCatalog
		/// </summary>
		public bool HasMainCatalog
		{
			get
			{
				return (this.ServiceType == ServiceType.ORACLE) 
					|| (this.ServiceType == ServiceType.DB2UNXPC)
					|| (this.ServiceType == ServiceType.TERADATA)
					|| (this.ServiceType == ServiceType.MYSQL)
					;
			}
		}

		/// <summary>
		/// True if this data service is tied to base GARRETRA.
		/// </summary>
		public bool IsServiceToDataHub
		{
			get { return (this.ServiceType == ServiceType.GARRETRA_TABLE_SERVER); }
		}

		public bool HasDomain
		{
			// Checks only the stored value, so Domain can return the service Name while HasDomain
			// is false.
			get { return (!string.IsNullOrEmpty(mDomain)); }
		}

		/// <summary>
		/// Get/set domain name; domain name defaults to this service's name
		/// </summary>
		public string Domain
		{
			set
			{
				mDomain = value;
				Notify(Attr.Domain);
			}
			// Falls back to Name when no domain is stored.
			get { return (string.IsNullOrEmpty(mDomain)) ? Name : mDomain; }
		}

		/// <summary>
		/// Gets/sets service type
		/// </summary>
		public ServiceType ServiceType
		{
			get
			{
				return mServiceType;
			}
			set
			{
				mServiceType = value;
				Notify(Attr.ServiceType);
			}
		}

		/// <summary>
		/// Get service type as string;
		/// handles errors in conversion to common service type
		/// </summary>
		public string ServiceTypeName
		{
			get { return ServiceTypeToString( ServiceType ); }
			set { ServiceType = StringToServiceType( value ); }
		}

		public string Version
		{
			get
			{
				return mVersion;
			}
			set
			{
				// A null value throws from Trim.
				mVersion = value.Trim();
				Notify( Attr.Version );
			}
		}

		public string Catalog
		{
			set
			{
				mCatalog = value;
				Notify( Attr.Catalog );
			}
			get { return mCatalog; }
		}

		public string CatalogOriginal
		{
			set
			{
				// Sets both the current and the original catalog, so HasCatalogChanged reads false
				// right after this.
				this.mCatalogOriginal = mCatalog = value;
			}
			get { return mCatalogOriginal; }
		}

		public bool HasCatalogChanged
		{
			// Case-insensitive, so renaming "Sales" to "SALES" does not count as a change.
			get { return (0 != string.Compare( mCatalog, mCatalogOriginal, true )); }
		}

		/// <summary>
		/// Gets list of driver types
		/// </summary>
		public List<DriverType> DriverTypes
		{
			// Built anew on every read, so changes to the returned list are not kept.
			get { return GetDriverList( ServiceType ); }
		}

		/// <summary>
		/// Returns true if this object is the special BASE service.
		/// </summary>
		public bool IsBaseService
		{
			get
			{
				return (this.ServiceType == ServiceType.BASE);
			}
		}

		public override bool Can( CanDo canDo )
		{
			// The BASE service cannot be tested, edited, deleted or renamed. Actions not listed
			// fall through to the base rule, which returns false.
			switch ( canDo )
			{
				case CanDo.TestConnect:
					return ( !IsBaseService );

				case CanDo.Edit:
				case CanDo.Delete:
				case CanDo.Rename:
					return ( !IsBaseService );

				default:
					break;
			}
			return base.Can( canDo );
		}

		public override void Init()
		{
			base.Init();
			_init();
		}

		public override void Assign( DataHubItem item )
		{
			// Base fields are always copied; service fields are copied only when the source is a
			// DataService.
			base.Assign(item);
			if ( item is DataService )
			{
				_assign( (DataService) item );
			}
		}

		private bool IsValidDriver( DriverType driverType )
		{
			foreach ( DriverType type in this.DriverTypes )
			{
				if (driverType == type)
				{
					return true;
				}
			}
			return false;
		}

		private bool IsValidDriver( string driverName )
		{
			DriverType dt = DriverType.None;
			return ( ( FendeVel.Platform.General.StringUtil.TryParse<DriverType>( driverName, ref dt ))
				&& IsValidDriver( dt ) );
		}

		/// <summary>
		/// Fetch matching config for driver
		/// </summary>
		public FendeVel.Platform.General.ConfigProperty GetDriverConfig( string driverName )
		{
			// Searches the CONOPTS element using a DRIVER property carrying driverName. Reading
			// Config creates it if absent.
			return this.Config.Get( KeyWords.AttrConopts, new FendeVel.Platform.General.ConfigProperty( KeyWords.AttrDriver, driverName ) );
        }
        #region overrides
		public override ItemType ItemType
		{
			get { return ItemType.DataService; }
        }
        #endregion
        #region static utilities
        /// <summary>
		/// Find service type by name.
		/// </summary>
		public static ServiceType StringToServiceType( string serviceTypeName )
		{
			// Case-sensitive. "SERVER" maps to GARRETRA_TABLE_SERVER, and ServiceTypeToString maps
			// it back, so the pair round-trips. Unknown names give None.
			if ( 0 == string.Compare( serviceTypeName, KeyWords.AttrGarretraTableServer ) )
			{
				return ServiceType.GARRETRA_TABLE_SERVER;
			}
			return FendeVel.Platform.General.StringUtil.FromString<ServiceType>( serviceTypeName, ServiceType.None );
		}

		public static string ServiceTypeToString( ServiceType serviceType )
		{
			if ( serviceType == ServiceType.GARRETRA_TABLE_SERVER )
			{
				return KeyWords.AttrGarretraTableServer;
			}
			return serviceType.ToString();
		}

		public static List<DriverType> GetDriverList( ServiceType serviceType )
		{
			List<DriverType> drivers;
			// A type without an entry yields a new empty list.
			if ( !ServiceDrivers.TryGetValue( serviceType, out drivers ) )
			{
				drivers = new List<DriverType>();
			}
			return drivers;
		}

		/// <summary>
		/// Gets valid service types;
		/// it is okay to re-initialize every time (performance isn't an object)
		/// </summary>
		static private Dictionary<ServiceType, List<DriverType>> s_serviceDrivers = null;
		static private Dictionary<ServiceType, List<DriverType>> ServiceDrivers
		{
			get
			{
				// Filled in a local dictionary, so a reader on another thread never sees one half filled.
				Dictionary<ServiceType, List<DriverType>> serviceDrivers = new Dictionary<ServiceType, List<DriverType>>();

				// Initialize the ServiceType/DataService drivers for all row database data services so that the 
				// Driver property is forced to be set.  Non-row oriented services (ex:BASE, SAP) do not require the 
				// the same forcing.
				List<DriverType> types = null;
				// Enum.GetValues repeats aliased values and Add throws on a repeated key, so
				// ServiceType must not give two names the same value. Every type gets an entry,
				// empty when it needs no driver.
				foreach ( ServiceType serviceType in System.Enum.GetValues( typeof( ServiceType ) ) )
				{
					types = new List<DriverType>();
					switch ( serviceType )
					{
					case ServiceType.GARRETRA_TABLE_SERVER:
					case ServiceType.BASE:
						types.Add( DriverType.BASE );
						break;
					case ServiceType.ORACLE: // service may not have a domain; TC only requires a driver for oracle.
					case ServiceType.ORACLE_RDB: // service may not have a domain; TC only requires a driver for oracle.
						types.Add( DriverType.ORACLE );
						types.Add( DriverType.ODBC );
						break;
					case ServiceType.TERADATA:
						types.Add( DriverType.TERADATA );
						types.Add( DriverType.ODBC );
						break;
					case ServiceType.SQLSERVER:
						types.Add( DriverType.ODBC );
						break;
					case ServiceType.DB2UNXPC:
						types.Add( DriverType.DB2 );
						types.Add( DriverType.ODBC );
						break;
					case ServiceType.MYSQL:
						types.Add( DriverType.MYSQL );
						types.Add( DriverType.ODBC );
						break;
					case ServiceType.SAP:
						types.Add( DriverType.SAP );
						break;

					default:
						break;
					}
					serviceDrivers.Add( serviceType, types );
				}
				s_serviceDrivers = serviceDrivers;
				return serviceDrivers;
			}
		}
		#endregion	// static utilities
	}

}
