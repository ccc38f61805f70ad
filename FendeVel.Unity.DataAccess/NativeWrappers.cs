/*
 * Declares the enums and the connect-string holder shared by the wrappers. Wrapper code casts
 * these enums to and from int when it calls native code, so every member's number must stay as
 * written.
 */
using System;

namespace FendeVel.Unity.DataAccess
{
	public enum DFDataTypes 
	{
		Unknown = 0,
		Boolean = 1,
		Integer = 2,
		Real = 3, 
		String = 4,
		Date = 5
	}

	public enum DFErrorTypes
	{
		NonCritical = 1,
		/// <summary>
		/// Critical is 0, so a default DFErrorTypes value means Critical.
		/// </summary>
		Critical = 0
	}

	//-----------------------------------------------------------------
	// Common type and constant conversions
	public enum DataSourceTypes
	{
		/// <summary>
		/// IxroRel.GetDataSource() uses Null when it wants a generic source.
		/// </summary>
		Null = 0,
		ODBC = 1,
		DFTK = 2,
		SQLITE = 3,
		/// <summary>
		/// Federation server sources, as the admin part names them.
		/// </summary>
		DBMS = DFTK,
		/// <summary>
		/// DBMS and Enterprise are aliases of DFTK with the value 2, so all three compare equal and
		/// cannot be told apart at run time.
		/// </summary>
		Enterprise = DFTK
	}

	public enum DatabaseEngineTypes
	{
		Unknown = 0,
		MSAccess = 1,
		Oracle = 2,
		SQLServer = 3, 
		DB2 = 4,
		Ingress = 5,
		FoxPro = 6,
		GARRETRA = 7,
		VSAM = 8,
		Sybase = 9,
		TKSAS = 10,
		MySQL = 11,
		Informix = 12,
		SybaseIQ = 13,
		Teradata = 14
	}
	
	public enum FieldDefStates 
	{
		ForCreate = 0,
		ForAdd = 1,
		ForDrop = 2
	}

	public enum CursorNextTypes
	{
		Success = 0,
		EOF = 1,
		Failure = 2
	}

	public enum DriverInfoTypes
	{
		DriverName = 0,
		CanCreateTable = 1,
		DBMSType = 2,
		NumConcurrentStmts = 3,
		MaxColumnNameLength = 4,
		MaxTableNameLength = 5,
		MaxVarCharLength = 6,
		QuoteCharacter = 7,
		CatalogsSupported = 8
	}
	//-----------------------------------------------------------------

	public enum AlterConnectStringActions
	{
		AddOrModify = 0,
		Delete = 1,
		StripCredentials = 2,
		Trim = 3
	}

	/// <summary>
	/// Summary description for DFConnectStringInfo.
	/// </summary>
	public class DFConnectStringInfo
	{
		/// <summary>
		/// Plain public fields with no logic; nothing here keeps hasCredentials in step with userID
		/// and password.
		/// </summary>
		public string userID;
		public string password;
		public bool hasCredentials;
		public string dsnName;
		public string driverName;
		public DataSourceTypes srcType;
		public int attributeCount;
		public string domain;
		public string origDSN;
		public string file;
	}
}
