/*
 * Collects the string constants the federation server code uses as SQL keywords, connection
 * attribute names, column names and messages, so every caller spells them the same way.
 */
using System;

namespace FendeVel.Platform.FedServer
{
	/// <summary>
	/// Holds only constants, so callers read them as KeyWords members without creating an instance.
	/// </summary>
	public class KeyWords
	{
		//common
		public const string AttrDataHubServiceName = "__SERVER__"; //Home of information about users and groups.
		/// <summary>
		/// AttrGarretraTableServer, AttrTableServer and AttrServer all hold "SERVER" and are kept as
		/// separate constants.
		/// </summary>
		public const string AttrGarretraTableServer = "SERVER";
		public const string AttrTableServer = "SERVER";
		public const string AttrSystem = "SYSTEM";
		public const string AttrServerName = "Server"; //< Name of a service. Reference to the service on which a principal table is defined.
		public const string Connect = "CONNECT";
		public const string AttrDfxType = "DFXTYPE";       //< Type received from DFX
		public const string Infinity = "INFINITY";
		public const string AttrTKTS = "TKTS";
		public const string AttrProtocol = "PROTOCOL";
		public const string AttrBridge = "BRIDGE";
		public const string AttrRemts = "REMTS";
		public const string AttrPublic = "PUBLIC";
		public const string AttrUsers = "USERS";
		public const string AttrSSPI = "SSPI";
		public const string AttrHost = "HOST"; //< Host name for the account database system.
		public const string AttrBaseDir = "BASEDIR";
		public const string AttrUID = "UID";
		/// <summary>
		/// AttrPWD, AttrPASSWORD and AttrSHAREDLOGINPASSWORD are the attribute names whose values
		/// DataHubTask obscures through StringUtil.ObscureValue before it puts SQL into
		/// notification content.
		/// </summary>
		public const string AttrPWD = "PWD";
		public const string AttrPASSWORD = "PASSWORD";
		public const string AttrSHAREDLOGINPASSWORD = "SHAREDLOGINPASSWORD";
		public const string AttrDSN = "DSN";
		public const string AttrSelect = "SELECT";
		//result keywords
		public const string AttrGeneral = "GENERAL";
		public const string AttrSuccess = "Success";
		
		//Protocol
		public const string Administrator = "ADMINISTRATOR";
		public const string AsAdministrator = "AS ADMINISTRATOR";
		public const string AsCurrentRole = "AS CURRENT_ROLE";
		public const string AttrPersonal = "PERSONAL";
		/// <summary>
		/// This is the comma-joined form of AttrPersonal and AttrShared.
		/// </summary>
		public const string AttrPersonalShared = "PERSONAL,SHARED";
		public const string AttrShared = "SHARED";
		public const string AttrRevoke = "REVOKE";
		public const string AttrDataService = "DATA_SERVICE"; // policy column names
		public const string AttrCatalog = "CATALOG";
		public const string AttrVersion = "VERSION";
		public const string AttrDomain = "DOMAIN";
		public const string AttrSchema = "SCHEMA";
		public const string AttrGarretraSql = "TS_SQL";
		public const string AttrGarretraSecurity = "TS_SECURITY";
		public const string AttrOptions = "OPTIONS";
		public const string AttrConopts = "CONOPTS";
		public const string AttrDriver = "DRIVER";
		public const string AttrServer = "SERVER";
		public const string AttrDatabase = "DATABASE";
		public const string AttrName = "NAME";
		public const string AttrPath = "PATH";
		public const string AttrPrimaryPath = "PRIMARYPATH";
		public const string AttrOdbcDsn = "ODBC_DSN";
		public const string AttrTdpid = "TDPID";
		public const string AttrPort = "PORT";
		public const string AttrSocket = "SOCKET";
		public const string AttrOtherOptions = "OTHER_OPTIONS";
		public const string AttrGroup = "GROUP";
		public const string AttrCSO = "CREDENTIALS_SEARCH_ORDER";
		public const string AttrUserCancelled = "User Cancelled";
		public const string AttrContent = "CONTENT";
		public const string AttrYes = "YES";
		public const string AttrNo = "NO";
		/// <summary>
		/// DataHubTask uses this message when a failed command leaves the connection's LastError
		/// empty.
		/// </summary>
		public const string DefaultErrorMessage = "Error";
	}
}
