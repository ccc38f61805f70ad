namespace FendeVel.Unity.DataAccess
{
    using System;

    /// <summary>
    /// Summary description for IDFDacBulkLoad.
    /// </summary>
    public interface IDFDacBulkLoad /* Common */
    {
        void SetBulkLoadObject(IntPtr bulkLoad);

        int GetColumnCount();

        /// <summary>
        /// Bind objects to columns in a bulk load object.
        /// </summary>
        /// <returns>Boolean flag indicating success or failure</returns>
        bool SetValue(int column, object val);

        /// <summary>
        /// numWritten receives the number of rows written to the target by this call.
        /// </summary>
        bool AddRow(out int numWritten);
        bool AddRow();

        /// <summary>
        /// Sends any rows still held in the buffer.
        /// </summary>
        bool Flush(out int numWritten);
        bool Flush();

        string GetErrorMessage();
    }
}
