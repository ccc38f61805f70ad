namespace FendeVel.Unity.DataAccess
{
    using System;

    /// <summary>
    /// Summary description for IDFDacCursor.
    /// </summary>
    public interface IDFDacCursor /* Common */
    {
        void SetCursorObject(IntPtr cursor);

        /// <summary>
        /// Call Next before reading any column, and check the result for EOF and Failure.
        /// </summary>
        CursorNextTypes Next();
        string GetErrorMessage();  /* Common */

        /// <summary>
        /// Get number of cursor columns specific to results. Not same as FieldDefs
        /// for a given table or source.
        /// </summary>
        int GetColumnCount();

        /// <summary>
        /// Get the results name at column
        /// </summary>
        string GetName(int column);

        /// <summary>
        /// Get the results type at column
        /// </summary>
        Type GetType(int column);

        /// <summary>
        /// Return the native data type
        /// </summary>
        DFDataTypes GetDFDataType(int column);

        /// <summary>
        /// Check IsNull before calling the typed getters.
        /// </summary>
        bool IsNull(int column);
        object GetValue(int column);
        string GetStringValue(int column);
        int GetIntegerValue(int column);
        double GetDoubleValue(int column);
        Int64 GetInt64Value(int column);
        bool GetBooleanValue(int column);
        DateTime GetDateTimeValue(int column);
        DFRealNum GetRealNumValue(int column);
    }
}
