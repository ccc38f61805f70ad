namespace FendeVel.Unity.DataAccess
{
    using System;

    /// <summary>
    /// Summary description for IDFDacFieldDef.
    /// </summary>
    public interface IDFDacFieldDef /* Common */
    {
        /// <summary>
        /// Callers own any field definition they get back and must dispose it.
        /// </summary>
        void Dispose();

        FieldDefStates State
        {
            get;
            set;
        }
        bool Indexed
        {
            get;
            set;
        }

        DFDataTypes Type
        {
            get;
            set;
        }
        int Length
        {
            get;
            set;
        }
        int Decimals
        {
            get;
            set;
        }
        /// <summary>
        /// Override and ODBCDef can only be read.
        /// </summary>
        string Override
        {
            get;
        }
        bool UseODBCDef
        {
            get;
            set;
        }
        string ODBCDef
        {
            get;
        }
        int ODBCTypeId
        {
            get;
            set;
        }
        DatabaseEngineTypes SourceDBType
        {
            get;
            set;
        }
    }
}
