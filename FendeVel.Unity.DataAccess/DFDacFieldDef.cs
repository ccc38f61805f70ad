/*
 * Exposes a native field definition through managed properties, either borrowing a pointer from
 * the caller or allocating and initializing its own. The mDeleteFieldDef flag records which case
 * applies, and only an owned definition gets native cleanup on disposal. Every accessor first
 * checks the pointer and throws an IxroRelException from the NoDacFieldDef resource when it is
 * null, so access after Dispose fails the same way. String properties convert native text on each
 * read; the other properties read and write native fields directly.
 */
namespace FendeVel.Unity.DataAccess
{
    using System;
    using static DACAPI;

    /// <summary>
    /// Summary description for DFDacFieldDef.
    /// </summary>
    public class DFDacFieldDef : IDFDacFieldDef, IDisposable
    {
        /// <summary>
        /// True only when this object allocated the definition itself; it decides whether
        /// cleanup(1) runs during disposal.
        /// </summary>
        bool mDeleteFieldDef;
        /// <summary>
        /// Null before a definition exists and again after disposal; every accessor tests it before
        /// touching native memory.
        /// </summary>
        unsafe DacFieldDef* mFieldDef;

        // Constructors
        public DFDacFieldDef(IntPtr fieldDef)
        {
            unsafe
            {
                // The given pointer is borrowed, so the flag is false and disposal only clears the
                // reference. IntPtr.Zero leaves the pointer null, and every later accessor throws.
                mFieldDef = (DacFieldDef*)fieldDef.ToPointer();
                mDeleteFieldDef = false;
            }
        }

        public DFDacFieldDef()
        {
            unsafe
            {
                // If nativeNew returns null, mFieldDef stays null while the flag is still set to
                // true, so each accessor throws NoDacFieldDef.
                DacFieldDef* newFieldDef = (DacFieldDef*)nativeNew(96);
                try
                {
                    mFieldDef = (newFieldDef != null) ? newFieldDef->initialize() : null;
                    mDeleteFieldDef = true;
                }
                catch
                {
                    // initialize threw before mFieldDef was assigned, so the raw allocation is
                    // released here and the exception is rethrown to the caller.
                    nativeDelete(newFieldDef);
                    throw;
                }
            }
        }

        private unsafe void DestroyFieldDef()
        {
            // Cleanup runs only for an owned definition, and the pointer is then cleared, so a
            // second call finds null and does nothing.
            if (mFieldDef != null)
            {
                if (mDeleteFieldDef)
                    mFieldDef->cleanup(1);

                mFieldDef = null;
            }
        }

        private unsafe void FinalizeFieldDef()
        {
            // Same steps as DestroyFieldDef; this is the path Dispose(false) takes.
            if (mFieldDef != null)
            {
                if (mDeleteFieldDef)
                    mFieldDef->cleanup(1);

                mFieldDef = null;
            }
        }

        /// <summary>
        /// Both branches end the same way: cleanup for an owned definition, then a null pointer. A
        /// repeated call therefore has nothing left to release.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // If you need thread safety, use a lock around these  
            // operations, as well as in your methods that use the resource. 
            if (disposing)
            {
                unsafe
                {
                    if (mFieldDef != null)
                    {
                        if (mDeleteFieldDef)
                            mFieldDef->cleanup(1);

                        mFieldDef = null;
                    }
                }
                // Free your own state (unmanaged objects). 
                // Set large fields to null. 
            }
            else
            {
                // No finalization for this object.  Likely too much overhead...
                //	This is weird since we the finalizer function Finalize() is generic
                //	to the DFDacFieldDef class, but we're going to release members of a
                //	sub class, namely mFieldDef.  We shouldn't add a finalizer function
                //	for the subclass because this just adds to the overhead of garbage collection
                FinalizeFieldDef();
                // Release the memory for mFieldDef
            }
        }

        public void Dispose()
        {
            // Pass true to get deterministic cleanup.
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        // IDFDacFieldDef interface methods
        public virtual FieldDefStates State
        {
            get
            {
                unsafe
                {
                    if (mFieldDef == null)
                        throw new IxroRelException("NoDacFieldDef");

                    // The stored int is cast without a range check, so a native value outside 0 to
                    // 2 comes back as an unnamed FieldDefStates value.
                    return (FieldDefStates)mFieldDef->state;
                }
            }
            set
            {
                unsafe
                {
                    if (mFieldDef == null)
                        throw new IxroRelException("NoDacFieldDef");

                    // The enum's underlying int is written as is.
                    mFieldDef->state = (int)value;
                }
            }
        }

        public virtual bool Indexed
        {
            get
            {
                unsafe
                {
                    if (mFieldDef == null)
                        throw new IxroRelException("NoDacFieldDef");

                    return mFieldDef->indexed;
                }
            }
            set
            {
                unsafe
                {
                    if (mFieldDef == null)
                        throw new IxroRelException("NoDacFieldDef");

                    mFieldDef->indexed = value;
                }
            }
        }

        public virtual string Name
        {
            get
            {
                unsafe
                {
                    if (mFieldDef == null)
                        throw new IxroRelException("NoDacFieldDef");

                    // get receives the address of the name field embedded in the definition
                    // itself.
                    DfbString* str = &(mFieldDef->name);
                    DfUtf8ToUC* retVal = get(str);
                    // new string(char*) copies characters up to the first null, so the managed
                    // string owns its text before reset is called on the converter; every read
                    // performs a fresh conversion.
                    string retStr = new string((char*)getUC(retVal));
                    reset(retVal);

                    return retStr;
                }
            }
            set
            {
                unsafe
                {
                    if (mFieldDef == null)
                        throw new IxroRelException("NoDacFieldDef");

                    // Writes go straight to the embedded native string through its set method.
                    mFieldDef->name.set(value);
                }
            }
        }

        public virtual DFDataTypes Type
        {
            get
            {
                unsafe
                {
                    if (mFieldDef == null)
                        throw new IxroRelException("NoDacFieldDef");

                    // Cast without validation; DFDataTypes names only 0 (Unknown) through 5
                    // (Date).
                    return (DFDataTypes)mFieldDef->type;
                }
            }
            set
            {
                unsafe
                {
                    if (mFieldDef == null)
                        throw new IxroRelException("NoDacFieldDef");

                    mFieldDef->type = (int)value;
                }
            }
        }

        public virtual int Length
        {
            get
            {
                unsafe
                {
                    if (mFieldDef == null)
                        throw new IxroRelException("NoDacFieldDef");

                    return mFieldDef->length;
                }
            }
            set
            {
                unsafe
                {
                    if (mFieldDef == null)
                        throw new IxroRelException("NoDacFieldDef");

                    // No range check is made on Length or Decimals, so any int, including a
                    // negative one, is stored.
                    mFieldDef->length = value;
                }
            }
        }

        public virtual int Decimals
        {
            get
            {
                unsafe
                {
                    if (mFieldDef == null)
                        throw new IxroRelException("NoDacFieldDef");

                    return mFieldDef->decimals;
                }
            }
            set
            {
                unsafe
                {
                    if (mFieldDef == null)
                        throw new IxroRelException("NoDacFieldDef");

                    mFieldDef->decimals = value;
                }
            }
        }

        public virtual string Override
        {
            get
            {
                unsafe
                {
                    if (mFieldDef == null)
                        throw new IxroRelException("NoDacFieldDef");

                    // Same conversion steps as Name, applied to the override_def field.
                    DfbString* str = &(mFieldDef->override_def);
                    DfUtf8ToUC* retVal = get(str);
                    string retStr = new string((char*)getUC(retVal));
                    reset(retVal);

                    return retStr;
                }
            }
            set
            {
                unsafe
                {
                    if (mFieldDef == null)
                        throw new IxroRelException("NoDacFieldDef");

                    mFieldDef->override_def.set(value);
                }
            }
        }

        public virtual bool UseODBCDef
        {
            get
            {
                unsafe
                {
                    if (mFieldDef == null)
                        throw new IxroRelException("NoDacFieldDef");

                    return mFieldDef->useODBCDef;
                }
            }
            set
            {
                unsafe
                {
                    if (mFieldDef == null)
                        throw new IxroRelException("NoDacFieldDef");

                    mFieldDef->useODBCDef = value;
                }
            }
        }

        public virtual string ODBCDef
        {
            get
            {
                unsafe
                {
                    if (mFieldDef == null)
                        throw new IxroRelException("NoDacFieldDef");

                    // Same conversion steps as Name, applied to the ODBCDef field.
                    DfbString* str = &(mFieldDef->ODBCDef);
                    DfUtf8ToUC* retVal = get(str);
                    string retStr = new string((char*)getUC(retVal));
                    reset(retVal);

                    return retStr;
                }
            }
            set
            {
                unsafe
                {
                    if (mFieldDef == null)
                        throw new IxroRelException("NoDacFieldDef");

                    mFieldDef->ODBCDef.set(value);
                }
            }
        }

        public virtual int ODBCTypeId
        {
            get
            {
                unsafe
                {
                    if (mFieldDef == null)
                        throw new IxroRelException("NoDacFieldDef");

                    return mFieldDef->ODBCTypeId;
                }
            }
            set
            {
                unsafe
                {
                    if (mFieldDef == null)
                        throw new IxroRelException("NoDacFieldDef");

                    mFieldDef->ODBCTypeId = value;
                }
            }
        }

        public virtual DatabaseEngineTypes SourceDBType
        {
            get
            {
                unsafe
                {
                    if (mFieldDef == null)
                        throw new IxroRelException("NoDacFieldDef");

                    // Cast without a range check; DatabaseEngineTypes names 0 through 14.
                    return (DatabaseEngineTypes)mFieldDef->sourceDBType;
                }
            }
            set
            {
                unsafe
                {
                    if (mFieldDef == null)
                        throw new IxroRelException("NoDacFieldDef");

                    mFieldDef->sourceDBType = (int)value;
                }
            }
        }
    }
}
