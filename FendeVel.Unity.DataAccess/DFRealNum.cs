/*
 * Wraps a native real number that it does not own: the constructor stores the given pointer, and
 * Dispose only forgets it. Values are read or written as Int64, double or string, each call going
 * directly to the native object. ToString, CompareTo and Equals route through those same calls.
 * Once the pointer is null, from IntPtr.Zero or after Dispose, every accessor throws an
 * IxroRelException from the NoRealNum resource.
 */
namespace FendeVel.Unity.DataAccess
{
    using System;

    /// <summary>
    ///		Summary description for DFRealNum.
    /// </summary>
    public partial class DFRealNum : IDFRealNum, IComparable, IDisposable
    {
        unsafe DfbReal			*mRealNum;

        public DFRealNum(IntPtr realNum)
        {
            unsafe
            {
                mRealNum = (DfbReal*)realNum.ToPointer();
            }
        }

        // -------------------------------------
        // IDFRealNum interface implementation
        // -------------------------------------
        public virtual Int64 Int64Value
        {
            get
            {
                unsafe
                {
                    if( mRealNum == null )
                        throw new IxroRelException("NoRealNum");

                    return mRealNum->getInt64Value();
                }
            }
            set
            {
                unsafe
                {
                    if( mRealNum == null )
                        throw new IxroRelException("NoRealNum");

                    mRealNum->setValue(value);
                }
            }
        }

        public virtual double DoubleValue
        {
            get
            {
                unsafe
                {
                    if( mRealNum == null )
                        throw new IxroRelException("NoRealNum");

                    return mRealNum->getDoubleValue();
                }
            }
            set
            {
                unsafe
                {
                    if( mRealNum == null )
                        throw new IxroRelException("NoRealNum");

                    mRealNum->setValue(value);
                }
            }
        }

        public virtual string StringValue
        {
            get
            {
                unsafe
                {
                    if( mRealNum == null )
                        throw new IxroRelException("NoRealNum");

                    return mRealNum->getStringValue();
                }
            }
            set
            {
                unsafe
                {
                    if( mRealNum == null )
                        throw new IxroRelException("NoRealNum");

                    mRealNum->setValue(value);
                }
            }
        }

        // IComparable methods
        public virtual int CompareTo(Object obj)
        {
            unsafe
            {
                if( mRealNum == null )
                    throw new IxroRelException("NoRealNum");

                // Types must match exactly, so an instance of a subclass is rejected. obj must not
                // be null, because GetType is called on it directly.
                if( obj.GetType() != this.GetType() )
                {
                    throw new System.ArgumentException( CommonFuncs.GetResourceString("ObjectTypeMismatch") );
                }

                // The other instance's private pointer is readable because it is the same class. A
                // disposed other instance has a null pointer and gets the same mismatch error.
                DfbReal *nrp = ((DFRealNum)obj).mRealNum;
                if( nrp == null )
                    throw new System.ArgumentException( CommonFuncs.GetResourceString("ObjectTypeMismatch") );

                // The sign of the result comes from DfbReal.compare on the two native values.
                return DfbReal.compare( mRealNum, nrp );
            }
        }

        /// <summary>
        /// Equality goes through CompareTo; a null or an object of another type is not equal.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if( obj == null || obj.GetType() != this.GetType() )
                return false;

            // Two wrappers around distinct native values are equal whenever compare returns 0. If
            // this instance has been disposed, CompareTo throws here instead of returning false.
            return( CompareTo( obj ) == 0 );
        }

        public override string ToString()
        {
            // After Dispose this throws rather than returning text.
            return this.StringValue;
        }

        public void Dispose()
        {
            // Pass true to get deterministic cleanup
            Dispose( true );
            GC.SuppressFinalize( this );
        }

        /// <summary>
        /// The native value belongs to its cursor, so it is only let go here.
        /// </summary>
        protected virtual void Dispose( bool disposing )
        {
            unsafe
            {
                // The disposing argument is ignored: both paths just clear the reference, so
                // repeated calls do no harm.
                mRealNum = null;
            }
        }
    }
}
