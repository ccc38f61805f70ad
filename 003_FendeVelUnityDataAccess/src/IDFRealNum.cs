namespace FendeVel.Unity.DataAccess
{
    using System;

    /// <summary>
    ///		Summary description for IDFRealNum.
    /// </summary>
    public interface IDFRealNum
    {
        /// <summary>
        /// Both views read and write the same native value.
        /// </summary>
        Int64 Int64Value
        {
            get;
            set;
        }
        double DoubleValue
        {
            get;
            set;
        }
    }
}
