using System;
using System.Linq;


namespace FendeVel.Platform.FedServer
{
	/// <summary>
	/// Descriptors and constants for administrative FedServer objects.
	/// </summary>
	public static class Attr
	{
		#region General

		public const string TraceFilePath       = "TRACEFILEPATH";
		public const string SharedLoginKey      = "SHAREDLOGINKEY";
		public const string SharedLoginManager  = "SHAREDLOGINMANAGER";
		public const string SharedLoginPassword = "SHAREDLOGINPASSWORD";

		public const string FedServerID	= "fedServerID";

		public const string Name	    = "name";

		public const string ParentName	= "parentName";

		public const string Description	= "description";

		public const string ExternalName	= "externalName";

		public const string UserName	= "userName";

		public const string UserID	    = "userID";

		public const string Password	= "password";

		public const string MappedTo	= "mappedTo";

		public const string Owner	    = "owner";

		public const string SSPI	    = "SSPI";

		public const string Format	    = "format";

		public const string Domain	    = "domain";

		public const string Catalog	    = "catalog";

		public const string ServiceType = "serviceType";

		public const string Version     = "version";

		public const string DataServiceName	= "dataServiceName";

		/// <summary>
		/// User or group
		/// </summary>
		public const string UserType	= "userType";

		public const string ExpireDate	= "expireDate";

		public const string EntityType	= "entityType";

		public const string Grantee		= "grantee";

		public const string IsAdministrator		= "isAdministrator";

		public const string Credentials	= "credentials";

		public const string User		= "user";
		#endregion

		#region Methods

		/// <summary>
		/// Substitute every single and double tic with itself twice.
		/// </summary>
		public static string DoubleUp(string name)
		{
			return DoubleUp(name, "'\"");
		}

		/// <summary>
		/// Substitute every double tic with a double double tic.
		/// </summary>
		public static string DoubleUpDouble(string name)
		{
			return DoubleUp(name, "\"");
		}

		/// <summary>
		/// Substitute every single tic with a double single tic.
		/// </summary>
		public static string DoubleUpSingle(string name)
		{
			return DoubleUp(name, "'");
		}

		/// <summary>
		/// Substitute the characters in charactersToDoubleUp with itself twice.
		/// </summary>
		public static string DoubleUp(string name, string charactersToDoubleUp)
		{
			var sb = new System.Text.StringBuilder();

			foreach (var c in name)
			{
				// Each listed character is written twice; for example, with the double quote
				// selected, a"b becomes a""b. The name must not be null.
				if (charactersToDoubleUp.Contains(c))
				{
					sb.Append(c);
				}

				sb.Append(c);
			}

			return sb.ToString();
		}
		#endregion
	}
}
