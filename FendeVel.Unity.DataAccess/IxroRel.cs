/*
 * Static entry point for creating data sources and mapping SQL type codes to DFDataTypes; the
 * instance constructor does nothing.
 */
namespace FendeVel.Unity.DataAccess
{
    using static DACAPI;

    /// <summary>
    /// Summary description for IxroRel.
    /// </summary>
    public class IxroRel
    {
        public IxroRel()
        {
        }

        public static IDFDataSource GetDataSource(DataSourceTypes srcType)
        {
            DFDataSource ds = new DFDataSource();
            // Initialize reports failure only as false, which becomes an IxroRelException from the
            // DataSourceCreationError resource; its one-argument constructor marks it Critical.
            if (ds.Initialize(srcType))
                return ds;
            else
                throw new IxroRelException("DataSourceCreationError");
        }

        // Convenience function for those who want a generic data source all of the time
        public static IDFDataSource GetDataSource()
        {
            DFDataSource ds = new DFDataSource();
            // Same as the typed overload, using DataSourceTypes.Null (0).
            if (ds.Initialize(DataSourceTypes.Null))
                return ds;
            else
                throw new IxroRelException("DataSourceCreationError");
        }

        public static void ClearCredentials()
        {
            clearCredentials();
        }

        public static DFDataTypes GetTypeFromSQLType(int sqlType)
        {
            // The native int is cast without a range check, so codes outside 0 to 5 give unnamed
            // DFDataTypes values. The 2 and 3 variants add decimal-digit and length inputs.
            return (DFDataTypes)dacGetTypeFromSQLType(sqlType);
        }

        public static DFDataTypes GetTypeFromSQLType2(int sqlType, int decDigits)
        {
            return (DFDataTypes)dacGetTypeFromSQLType2(sqlType, decDigits);
        }

        public static DFDataTypes GetTypeFromSQLType3(int sqlType, int length, int decDigits)
        {
            return (DFDataTypes)dacGetTypeFromSQLType3(sqlType, length, decDigits);
        }
    }
}
