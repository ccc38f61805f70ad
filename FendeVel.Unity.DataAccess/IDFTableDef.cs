using System;

namespace FendeVel.Unity.DataAccess
{
    /// <summary>
    /// Defines functionality to create, modify, and generate table definitions (DDL).
    /// </summary>
    public interface IDFTableDef
    {
        /// <summary>
        /// Sets the pointer to a generic native object for bridged .NET classes.
        /// </summary>
        /// <param name="tableDef">The native table definition handle</param>
        void SetTableDefObject(IntPtr tableDef);

        /// <summary>
        /// Sets the table name for use by statement creation. If passed a qualified name, the schema name override
        /// will be ignored, otherwise it will be used.
        /// </summary>
        /// <param name="name">The table name</param>
        void SetTableName(string name);

        /// <summary>
        /// Gets the table name specified.
        /// </summary>
        /// <returns>The table name</returns>
        string GetTableName();

        /// <summary>
        /// Sets the default schema name to use when generating DDL. Pass an empty string for no schema override.
        /// </summary>
        /// <param name="name">The schema name</param>
        void SetSchemaName(string name);

        /// <summary>
        /// Gets the default schema name for use when generating DDL statements.
        /// </summary>
        /// <returns>The schema name</returns>
        string GetSchemaName();

        /// <summary>
        /// Gets the number of columns currently defined.
        /// </summary>
        /// <returns>The number of columns</returns>
        int GetFieldCount();

        /// <summary>
        /// Gets a field definition by colum reference.
        /// </summary>
        /// <param name="column">The column number, where zero points to the first column</param>
        /// <returns>An initialized IDFDacFieldDef class containing the desired field, otherwise null</returns>
        IDFDacFieldDef GetFieldDef(int column);

        /// <summary>
        /// Removes a column definition.
        /// </summary>
        /// <param name="column">The column number to remove, where zero points to the first column</param>
        void RemoveFieldDef(int column);

        /// <summary>
        /// Generates the DDL for a specific column based on a user's override or, if requested, ODBC data types info.
        /// </summary>
        /// <param name="column">The column number, where zero points to the first column</param>
        /// <returns>A string containing the DDL for the specified column</returns>
        string GenerateFieldDefText(int column);

        /// <summary>
        /// Adds a new column definition.
        /// </summary>
        /// <param name="name">The column name</param>
        /// <param name="type">The column data type (DFDataTypes constant), with bit flags for fixed and var-length</param>
        /// <param name="length">The column length, without regard for terminator fiels</param>
        /// <returns>A pointer to the IDFDacFieldDef for this column or NULL on failure</returns>
        IDFDacFieldDef AddFieldDef(string name, string specOverride);
        /// <summary>
        /// Overload that takes an explicit type and length instead of a text override for the
        /// column definition.
        /// </summary>
        IDFDacFieldDef AddFieldDef(string name, DFDataTypes type, int length);
        /// <summary>
        /// Overload that takes a type with no length, for types that need none.
        /// </summary>
        IDFDacFieldDef AddFieldDef(string name, DFDataTypes type);

        /// <summary>
        /// Copies a DFDacFieldDef class to the end of the field list, including state, name, type, and override columns.
        /// </summary>
        /// <param name="source">The column source</param>
        /// <returns>The IDFDacFieldDef for the new column or NULL on failure</returns>
        IDFDacFieldDef AddFieldDef(IDFDacFieldDef source);

        /// <summary>
        /// Adds a new blank column definition.
        /// </summary>
        /// <returns>A pointer to the IDFDacFieldDef for this column or NULL on failure</returns>
        IDFDacFieldDef AddFieldDef();

        /// <summary>
        /// Gets the DDL for a table creation command.
        /// </summary>
        /// <returns>The DDL text</returns>
        string GenerateCreateTable();

        /// <summary>
        /// Gets the DDL for a table drop command.
        /// </summary>
        /// <returns>The DDL text</returns>
        string GenerateDropTable();

        /// <summary>
        /// Gets the DDL for a statement that adds all columns currently defined. Callers should review
        /// the local column state info in DF_DAC_FIELD_DEF to pick out the columns that have not
        /// yet been created via this method.
        /// </summary>
        /// <returns>The DDL text</returns>
        string GenerateAddColumns();

        /// <summary>
        /// Gets the DDL for a statement that drops all columns currently defined. Callers should review
        /// the local column state info in DF_DAC_FIELD_DEF to pick out the columns that have not
        /// yet been removed.
        /// </summary>
        /// <returns>The DDL text</returns>
        string GenerateDropColumns();

        /// <summary>
        /// Gets the number of indices the table has that can be created via the <i>GenerateCreateIndex()</i> function.
        /// </summary>
        /// <returns>The number of indices</returns>
        int GetNumIndicesToGenerate();

        /// <summary>
        /// Gets the DDL for a statement to create the specified index.
        /// </summary>
        /// <param name="idx">The index number</param>
        /// <param name="nameOverride">The name of the index</param>
        /// <returns>The DDL text</returns>
        string GenerateCreateIndex(int idx, string nameOverride);
        /// <summary>
        /// Overload without a name override.
        /// </summary>
        string GenerateCreateIndex(int idx);

        /// <summary>
        /// Gets the DDL for a statement to drop the specified index.
        /// </summary>
        /// <param name="idx">The index number</param>
        /// <param name="nameOverride">The name of the index</param>
        /// <returns>The DDL text</returns>
        string GenerateDropIndex(int idx, string nameOverride);
        /// <summary>
        /// Overload without a name override.
        /// </summary>
        string GenerateDropIndex(int idx);

        /// <summary>
        /// Gets the number of columns that have yet to be created based on their <i>state</i> field.
        /// </summary>
        /// <returns>The number of columns</returns>
        int GetNumColumnsToAdd();

        /// <summary>
        /// Gets the number of columns that have yet to be dropped based on their <i>state</i> field.
        /// </summary>
        /// <returns>The number of columns</returns>
        int GetNumColumnsToDrop();

        /// <summary>
        /// Gets  the DDL for an ALTER TABLE statement to add the specified column.
        /// </summary>
        /// <param name="idx">The column number, where zero points to the first column</param>
        /// <returns>The DDL text</returns>
        string GenerateAddColumn(int idx);

        /// <summary>
        /// Gets  the DDL for an ALTER TABLE statement to drop the specified column.
        /// </summary>
        /// <param name="idx">The column number, where zero points to the first column</param>
        /// <returns>The DDL text</returns>
        string GenerateDropColumn(int idx);

        /// <summary>
        /// Retrieves the last error message, which is useful after a failure to gather messaging details.
        /// </summary>
        /// <returns>A string containing an error message</returns>
        string GetErrorMessage();
    }
}
