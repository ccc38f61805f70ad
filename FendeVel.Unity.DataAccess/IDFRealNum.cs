namespace FendeVel.Unity.DataAccess
{
    /// <summary>
    /// Provides functionality for handling REAL numbers (number types with a decimal point).
    /// </summary>
    public interface IDFRealNum
    {
        /// <summary>
        /// Get and sets the underlying value as a STRING data type.
        /// </summary>
        string StringValue { get; set; }

        /// <summary>
        /// Gets and sets the underlying value as an Int64 data type.
        /// </summary>
        long Int64Value { get; set; }

        /// <summary>
        /// Gets and sets the underlying value as a DOUBLE data type.
        /// </summary>
        double DoubleValue { get; set; }
    }
}
