using System;

namespace FendeVel.Unity.DataAccess
{
    /// <summary>
    /// Defines functionality for field (column) definition management.
    /// </summary>
    public interface IDFDacFieldDef
    {
        /// <summary>
        /// Callers own any field definition they get back and must dispose it.
        /// </summary>
        void Dispose();

        /// <summary>
        /// Gets and sets the state of the field. 
        /// State is changed based on API function calls.
        /// </summary>
        FieldDefStates State { get; set; }

        /// <summary>
        /// Gets or sets the indexed flag for use by the <i>GenerateXXXIndex()</i> functions.
        /// </summary>
        bool Indexed { get; set; }

        /// <summary>
        /// Gets and sets the field name.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets and sets the DF_DAC_XXX constant type for the field.
        /// </summary>
        DFDataTypes Type { get; set; }

        /// <summary>
        /// Gets and sets the length of the field.
        /// </summary>
        int Length { get; set; }

        /// <summary>
        /// Gets and sets the number of decimal places the field contains.
        /// </summary>
        int Decimals {get;set;}

        /// <summary>
        /// Gets and sets the text override for code generation functions.
        /// </summary>
        string Override { get; set; }

        /// <summary>
        /// Gets and sets a flag specifying whether to use ODBC for internal definition if present.
        /// </summary>
        bool UseODBCDef { get; set; }

        /// <summary>
        /// Gets and sets the string to return when performing a lookup on the ODBC string for this
        /// field's type and length.
        /// </summary>
        string ODBCDef { get; set; }

        /// <summary>
        /// Gets and sets the ODBC ID for this field.
        /// </summary>
        int ODBCTypeId { get; set; }

        /// <summary>
        /// Gets and sets the source database identifier for this field.
        /// </summary>
        DatabaseEngineTypes SourceDBType { get; set; }
    }
}
