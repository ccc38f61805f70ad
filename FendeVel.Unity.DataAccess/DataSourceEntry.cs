namespace FendeVel.Unity.DataAccess
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The kind of a registered data source, kept with it. A federation server is written as
    /// DataHub and read as FederationServer.
    /// </summary>
    public enum SourceTypes
    {
        None = 0,
        FederationServer = 1,
        DataHub = FederationServer
    }

    /// <summary>
    /// A registered data source: name, description, connect string and kind.
    /// </summary>
    public class DataSourceEntry
    {
        public DataSourceEntry()
        {
            Name = string.Empty;
            UserDescription = string.Empty;
            ConnectString = string.Empty;
        }

        public string Name { get; set; }

        public string UserDescription { get; set; }

        public string ConnectString { get; set; }

        public DataSourceTypes DataSourceType { get; set; }

        public SourceTypes SourceType { get; set; }

        /// <summary>
        /// The connect string with its DSN and saved parts filled in, or as it is when it does not
        /// resolve.
        /// </summary>
        public string ResolveConnectString()
        {
            string resolved;
            bool haveCredentials;
            IDFDataSource dataSource = IxroRel.GetDataSource(DataSourceType);
            return dataSource.ResolveConnection(ConnectString, out resolved, out haveCredentials) ? resolved : ConnectString;
        }

        public bool CreateRegisteredDSN()
        {
            return IxroRel.GetDataSource(DataSourceType).CreateRegisteredDSN(DataSourceType, Name, UserDescription, ConnectString,
                string.Empty, SourceType.ToString(), null);
        }

        public bool DeleteRegisteredDSN()
        {
            return IxroRel.GetDataSource(DataSourceType).DeleteRegisteredDSN(Name);
        }
    }

    public static class DataSourceInfo
    {
        /// <summary>
        /// The registered federation server (DFTK) data sources.
        /// </summary>
        public static List<DataSourceEntry> GetDftkDataSources()
        {
            List<DataSourceEntry> entries = new List<DataSourceEntry>();
            IDFDataSource dataSource = IxroRel.GetDataSource(DataSourceTypes.DFTK);
            IDFDacCursor list = dataSource.GetDataSourceList(DataSourceTypes.DFTK, 0);
            while (list.Next() == CursorNextTypes.Success)
            {
                DataSourceTypes type;
                string name = list.GetStringValue(DFDacConstants.SourceColName), description, connStr, domain, custom;
                if (dataSource.GetRegisteredDSNInfo(name, out type, out description, out connStr, out domain, out custom, null))
                {
                    SourceTypes sourceType;
                    entries.Add(new DataSourceEntry
                    {
                        Name = name,
                        UserDescription = description,
                        ConnectString = connStr,
                        DataSourceType = type,
                        SourceType = Enum.TryParse(custom, out sourceType) ? sourceType : SourceTypes.None
                    });
                }
            }
            ((IDisposable)list).Dispose();
            return entries;
        }
    }
}
