/*
 * Forwards calls to a native table definition that holds field definitions and generates DDL text
 * from them. Field definitions come back wrapped as DFDacFieldDef through WrapField. Every
 * AddFieldDef overload adds a blank field natively and then sets its properties through the
 * wrapper. The Generate methods return SQL text, and the count methods tell how many index,
 * add-column and drop-column statements can be generated by index. Native throws once Dispose has
 * cleaned up the definition.
 */
namespace FendeVel.Unity.DataAccess
{
    using System;
    using static DACAPI;

    /// <summary>
    /// The calls of DFTableDef that go through the native table definition. Field definitions it
    /// hands out stay owned by the table definition.
    /// </summary>
    public partial class DFTableDef
    {
        internal static unsafe IDFTableDef Wrap(DacTableDef* tableDef)
        {
            if (tableDef == null)
                return null;

            DFTableDef retVal = new DFTableDef();
            retVal.SetTableDefObject((IntPtr)tableDef);
            return retVal;
        }

        unsafe DacTableDef* Native
        {
            get
            {
                if (mTableDef == null)
                    throw new IxroRelException("NoDacTableDef");

                return mTableDef;
            }
        }

        /// <summary>
        /// A null pointer gives null. A new wrapper is made on each call, so two calls for the same
        /// column give different objects over one native field.
        /// </summary>
        static unsafe IDFDacFieldDef WrapField(DacFieldDef* fieldDef)
        {
            return (fieldDef == null) ? null : new DFDacFieldDef((IntPtr)fieldDef);
        }

        public virtual void SetTableName(string name)
        {
            unsafe { Native->setTableName(name); }
        }

        public virtual string GetTableName()
        {
            unsafe { return Native->getTableName(); }
        }

        public virtual void SetSchemaName(string name)
        {
            unsafe { Native->setSchemaName(name); }
        }

        public virtual string GetSchemaName()
        {
            unsafe { return Native->getSchemaName(); }
        }

        public virtual int GetFieldCount()
        {
            unsafe { return Native->getFieldCount(); }
        }

        public virtual IDFDacFieldDef GetFieldDef(int column)
        {
            unsafe { return WrapField(Native->getFieldDef(column)); }
        }

        public virtual void RemoveFieldDef(int column)
        {
            unsafe { Native->removeFieldDef(column); }
        }

        public virtual string GenerateFieldDefText(int column)
        {
            unsafe { return Native->generateFieldDefText(column); }
        }

        public virtual IDFDacFieldDef AddFieldDef(string name, string specOverride)
        {
            // If the native add returns no field, retVal is null and the first assignment throws
            // NullReferenceException.
            IDFDacFieldDef retVal = this.AddFieldDef();
            retVal.Name = name;
            retVal.Override = specOverride;
            return retVal;
        }

        public virtual IDFDacFieldDef AddFieldDef(string name, DFDataTypes type, int length)
        {
            IDFDacFieldDef retVal = this.AddFieldDef();
            // Properties not set here keep whatever values the new native field starts with.
            retVal.Name = name;
            retVal.Type = type;
            retVal.Length = length;
            return retVal;
        }

        public virtual IDFDacFieldDef AddFieldDef(IDFDacFieldDef source)
        {
            // The listed properties are copied one by one into a new field, so later changes to
            // source do not reach it.
            IDFDacFieldDef retVal = this.AddFieldDef();
            retVal.Name = source.Name;
            retVal.State = source.State;
            retVal.Indexed = source.Indexed;
            retVal.Type = source.Type;
            retVal.Length = source.Length;
            retVal.Decimals = source.Decimals;
            retVal.Override = source.Override;
            retVal.UseODBCDef = source.UseODBCDef;
            retVal.ODBCDef = source.ODBCDef;
            retVal.ODBCTypeId = source.ODBCTypeId;
            retVal.SourceDBType = source.SourceDBType;
            return retVal;
        }

        public virtual IDFDacFieldDef AddFieldDef()
        {
            unsafe { return WrapField(Native->addFieldDef()); }
        }

        /// <summary>
        /// The Generate methods only return text. Running it on a connection, for example with
        /// DFConnection.Execute, is left to the caller.
        /// </summary>
        public virtual string GenerateCreateTable()
        {
            unsafe { return Native->generateCreateTable(); }
        }

        public virtual string GenerateDropTable()
        {
            unsafe { return Native->generateDropTable(); }
        }

        public virtual string GenerateAddColumns()
        {
            unsafe { return Native->generateAddColumns(); }
        }

        public virtual string GenerateDropColumns()
        {
            unsafe { return Native->generateDropColumns(); }
        }

        public virtual int GetNumIndicesToGenerate()
        {
            unsafe { return Native->getNumIndicesToGenerate(); }
        }

        public virtual string GenerateCreateIndex(int idx, string nameOverride)
        {
            unsafe { return Native->generateCreateIndex(idx, nameOverride); }
        }

        public virtual string GenerateDropIndex(int idx, string nameOverride)
        {
            unsafe { return Native->generateDropIndex(idx, nameOverride); }
        }

        /// <summary>
        /// These counts pair with GenerateAddColumn and GenerateDropColumn, whose idx picks one of
        /// the counted columns.
        /// </summary>
        public virtual int GetNumColumnsToAdd()
        {
            unsafe { return Native->getNumColumnsToAdd(); }
        }

        public virtual int GetNumColumnsToDrop()
        {
            unsafe { return Native->getNumColumnsToDrop(); }
        }

        public virtual string GenerateAddColumn(int idx)
        {
            unsafe { return Native->generateAddColumn(idx); }
        }

        public virtual string GenerateDropColumn(int idx)
        {
            unsafe { return Native->generateDropColumn(idx); }
        }

        public virtual string GetErrorMessage()
        {
            unsafe { return Native->getErrorMessage(); }
        }

        protected virtual void Dispose(bool disposing)
        {
            unsafe
            {
                if (mTableDef != null)
                {
                    // Only the first Dispose reaches cleanup; afterwards Native throws for every
                    // call.
                    mTableDef->cleanup();
                    mTableDef = null;
                }
            }
        }
    }
}
