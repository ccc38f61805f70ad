/*
 * Builds exception text from localized resource strings. IxroRelException looks up an entry
 * through CommonFuncs.GetResourceString and can insert a detail into it. It also tags the error as
 * Critical or NonCritical. Message and ErrorType only return the values fixed by the constructor.
 */
namespace FendeVel.Unity.DataAccess
{
    using System;
    using System.Resources;
    using System.Globalization;
    using System.Threading;
    using System.Reflection;

    /// <summary>
    ///		Summary description for IxroRelException.
    /// </summary>
    public class IxroRelException : Exception
    {
        string mMessage;
        DFErrorTypes mErrorType;

        public IxroRelException(string resourceID, string message )
        {
            // An empty detail is replaced by the EmptyErrorDesc resource and marks the error
            // NonCritical. For example, entry "Load failed: {0}" with detail "timeout" gives "Load
            // failed: timeout" and is Critical. The message must not be null, since Length is read
            // on it directly.
            if( message.Length == 0 )
            {
                mMessage = string.Format( CommonFuncs.GetResourceString( resourceID ), CommonFuncs.GetResourceString( "EmptyErrorDesc") );
                mErrorType = DFErrorTypes.NonCritical;
            }
            else
            {
                mMessage = string.Format( CommonFuncs.GetResourceString( resourceID ), message );
                mErrorType = DFErrorTypes.Critical;
            }
        }

        public IxroRelException(string resourceID )
        {
            mMessage = CommonFuncs.GetResourceString( resourceID );
            mErrorType = DFErrorTypes.Critical;
        }

        public override string Message
        {
            get
            {
                return mMessage;
            }
        }

        public DFErrorTypes ErrorType
        {
            get
            {
                return mErrorType;
            }
        }
    }

    internal class CommonFuncs
    {
        public static string GetResourceString(string name)
        {
            // A new ResourceManager is built on every call, and the lookup uses the calling
            // thread's current culture, so the same name can give different text on different
            // threads.
            ResourceManager rm = new ResourceManager("ixroRel.Resources", Assembly.GetExecutingAssembly());
            CultureInfo	ci = Thread.CurrentThread.CurrentCulture;
            return rm.GetString(name, ci);
        }
    }
}
