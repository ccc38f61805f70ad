namespace FendeVel.Unity.DataAccess
{
    using static DACAPI;

    /// <summary>
    /// Summary description for DFConnCacheSingleton.
    /// </summary>
    public class DFConnCacheSingleton
    {
        public static bool Shutdown()
        {
            // Create a temporary ConnCacheSingleton and shut it down.  This will clean up
            // the connection cache singleton.
            unsafe
            {
                // Allocates a 12-byte native object and initializes it. If initialization throws,
                // the raw block is freed before rethrowing.
                ConnCacheSingleton* cacheSingletonPtr = (ConnCacheSingleton*)nativeNew(12);
                ConnCacheSingleton* cleanupSingleton;
                try
                {
                    cleanupSingleton = (cacheSingletonPtr != null) ? cacheSingletonPtr->initialize() : null;
                }
                catch
                {
                    nativeDelete(cacheSingletonPtr);
                    throw;
                }
                // There is no null check here, so a failed allocation ends in a null dereference.
                bool retVal = ((DfbAutoSingleton*)cleanupSingleton)->shutdown();
                // The temporary object is freed only after shutdown has returned its result.
                nativeDelete(cleanupSingleton);

                return retVal;
            }
        }
    }
}
