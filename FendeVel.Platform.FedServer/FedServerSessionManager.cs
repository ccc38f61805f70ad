using FendeVel.Platform.General;
using FendeVel.Unity.DataAccess;
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;

namespace FendeVel.Platform.FedServer
{ 
    /// <summary>
    /// Requests the session manager to retrieve particular items from the server.
    /// </summary>
    internal class RetrieveInfoView
    {
        /// <summary>
        /// Where and OrderBy start as empty strings, and Query adds a clause only when its string
        /// is non-empty.
        /// </summary>
        string m_where;
        string m_orderBy;
        InfoView m_infoView;

        private void _init()
        {
            m_where = String.Empty;
            m_orderBy = String.Empty;
            m_infoView = InfoView.None;
        }
        /// <summary>
        /// Default constructor
        /// </summary>
        public RetrieveInfoView()
        {
            _init();
        }
        /// <summary>
        /// Construets from a parameter of InfoView
        /// </summary>
        /// <param name="infoView"></param>
        public RetrieveInfoView(InfoView infoView)
        {
            _init();
            m_infoView = infoView;
        }
        /// <summary>
        /// Constructs from a parameter of InfoView
        /// </summary>
        /// <param name="infoView"></param>
        /// <param name="where"></param>
        public RetrieveInfoView(InfoView infoView, string where)
        {
            _init();
            m_infoView = infoView;
            m_where = where;
        }

        /// <summary>
        /// Identifies which view is being expected.
        /// </summary>
        public InfoView InfoView { get { return m_infoView; } set { m_infoView = value; } }
        /// <summary>
        /// When retrieving the INFORMATION VIEW implicit WHEREs need to added.
        /// I.e. to retrieve CONFIG_DATA_SERVICE vs DATA_SERVICES
        /// </summary>
        public string Where { get { return m_where; } set { m_where = value; } }
        /// <summary>
        /// When retrieving implicit order of the returned results may be required.
        /// </summary>
        public string OrderBy { get { return m_orderBy; } set { m_orderBy = value; } }

        /// <summary>
        /// Conmputes and returns the Query based on the passed information
        /// </summary>
        public string Query
        {
            // PrepareSelect runs first because it may overwrite OrderBy and Where; building the
            // clauses before it would miss them.
            get
            {
                StringBuilder query = new StringBuilder();
                query.Append(PrepareSelect());
                // Where and OrderBy are pasted in verbatim, so callers must supply valid server
                // syntax.
                if (!String.IsNullOrEmpty(Where)) query.Append(String.Format(" WHERE {0}", Where));
                if (!String.IsNullOrEmpty(OrderBy)) query.Append(String.Format(" ORDER BY {0}", OrderBy));
                return query.ToString();
            }
        }
        /// <summary>
        /// Prepares SELECT
        /// </summary>
        /// <returns></returns>
        string PrepareSelect()
        {
            string select = String.Empty;
            // Every known view overwrites any OrderBy the caller set, so a custom order survives
            // only for views that fall to the default branch.
            switch (InfoView)
            {
                case InfoView.Data_Services:
                    select = PrepareDefaultSelect();
                    OrderBy = "lower( DATA_SERVICE_NAME )"; // specified in DMDB
                    break;
                case InfoView.Data_Source_Names:
                    select = PrepareDefaultSelect();
                    OrderBy = "lower( DSN_NAME )"; // specified in DMDB
                    break;

                case InfoView.Config_Data_Services:
                    select = PrepareDefaultSelect();
                    OrderBy = "DATA_SERVICE_NAME, SEQUENCE"; 
                    break;
                case InfoView.User_Accounts:
                    select = PrepareDefaultSelect();
                    OrderBy = "USER_NAME"; 
                    break;
                case InfoView.DSN_Content:
                    select = PrepareDefaultSelect();
                    OrderBy = "DSN_NAME, SEQUENCE"; 
                    break;
                case InfoView.Config_Dsns:
                    select = PrepareDefaultSelect();
                    OrderBy = "DSN_NAME, SEQUENCE"; 
                    break;
                case InfoView.Users:
                    select = PrepareDefaultSelect();
                    OrderBy = "USER_NAME";
                    // Users replaces, rather than extends, any Where the caller gave; for example
                    // a caller filter "USER_NAME = 'A'" is lost and only "TYPE != 'R'" is sent.
                    Where = "TYPE != 'R'";
                    break;
                default:
                    select = PrepareDefaultSelect();
                    break;
            }
            return select;
        }
        string PrepareDefaultSelect()
        { 
           // The enum member name is used as the table name, so member names must match the
           // server's view names exactly, e.g. Users gives "SELECT * FROM Users".
           return String.Format("SELECT * FROM {0}", this.InfoView.ToString());
        }
    }

    /// <summary>
    /// Used to notify users of the following
    /// the operation starts -- default success == false 
    /// the operation completes
    /// </summary>
    public class FSNotifyChangeArgs : EventArgs
    {
        const string DefaultName = "DataHub";
        TimeSpan m_timeSpan;
        bool mSuccess;
        ItemType mItemType;
        bool _logged;

        void _init()
        {
            // StartTime is taken here, so timing counts from construction unless Start is called
            // again.
            PropertyName = DefaultName;
            // Setting Success through its property also calls Stop, fixing an initial time span of
            // almost zero.
            Success = false;
            Item = null;
            Action = DataHubAction.None;
            StartTime = DateTime.Now;
            // Resetting to zero after the Success setter makes the TimeSpan getter measure lazily
            // on first read.
            m_timeSpan = TimeSpan.Zero;
            Message = string.Empty;
            Content = string.Empty;
            Results = null;
            DDLType = DDLType.None;
            mItemType = ItemType.None;
        }

        /// <summary>
        /// Access to the underlying log
        /// </summary>
        public bool Logged { get { return _logged; } set { _logged = value; } }

        /// <summary>
        /// Default Constructor.
        /// </summary>
        public FSNotifyChangeArgs()
        {
            _init();
        }
        /// <summary>
        /// Constructs object with initial string.
        /// </summary>
        /// <param name="propertyName">The name of thing being changed. "DataHub", "DataService", "ProgramCrossRef", "UserMapping", "ADMIN", "this.....as don't know"</param>
        public FSNotifyChangeArgs(string propertyName)
        {
            _init();
            PropertyName = propertyName;
        }
        /// <summary>
        /// Constructs object with initial string.
        /// </summary>
        /// <param name="propertyName">The name of thing being changed. "DataHub", "DataService", "ProgramCrossRef", "UserMapping", "ADMIN", "this.....as don't know"</param>
        /// <param name="action">The type of change, Add, Drop, Update, Create, Delete, Login, None</param>
        public FSNotifyChangeArgs(string propertyName, DataHubAction action)
        {
            _init();
            PropertyName = propertyName;
            Action = action;
        }
        /// <summary>
        /// Constructs object with initial string.
        /// </summary>
        /// <param name="propertyName">The name of thing being changed. "DataHub", "DataService", "ProgramCrossRef", "UserMapping", "ADMIN", "this.....as don't know"</param>
        /// <param name="action">The type of change, Add, Drop, Update, Create, Delete, Login, None</param>
        /// <param name="item">The item being changed</param>
        public FSNotifyChangeArgs(string propertyName, DataHubAction action, DataHubItem item)
        {
            _init();
            PropertyName = propertyName;
            Action = action;
            Item = item;
        }
        /// <summary>
        /// Constructs object with initial string.
        /// </summary>
        /// <param name="item">The item being changed</param>
        /// <param name="action">The type of change, Add, Drop, Update, Create, Delete, Login, None</param>
        public FSNotifyChangeArgs(DataHubItem item, DataHubAction action)
        {
            _init();
            PropertyName = item.ItemType.ToString();
            Action = action;
            Item = item;
        }

        /// <summary>
        /// Identifies the object or property that was changed.
        /// </summary>
        public string PropertyName { get; set; }

        /// <summary>
        /// Identifies if the action was successful. Implicitly stops operation timing.
        /// </summary>
        public bool Success { get { return mSuccess; } set { mSuccess = value; Stop(); } }
        /// <summary>
        /// Specifies the action being performed. Add, Drop, Update, Create, Delete, Login, Info, Exec, Browse, Logoff, NONE
        /// </summary>
        public DataHubAction Action { get; set; }
        /// <summary>
        /// Provides the ability to record additional detail of this notification.
        /// </summary>
        public string Content { get; set; }
        /// <summary>
        /// Additional information that may be desired to log
        /// </summary>
        public string Context { get; set; }
        /// <summary>
        /// Additional information that may be desired to log
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Identifies the sub-command that in combination Action provides full context.
        /// </summary>
        public DDLType  DDLType {get; set;}
        /// <summary>
        /// Identifies the results of the operation that was performed.
        /// </summary>
        public DataTable Results { get; set; }
        /// <summary>
        /// Additional context for the change. [Not used internally. For API use.]
        /// </summary>
        public Object Tag { get; set; }
        /// <summary>
        /// Identifies when the operation started.
        /// </summary>
        public DateTime StartTime { get; set; }
        /// <summary>
        /// If timespan isn't specified and m_TimeSpan is 0, it will be computed when read.
        /// Specifies the how much time this operation took.
        /// </summary>
        public TimeSpan TimeSpan { 
            get 
            {
                // Zero means not yet stopped; the first read measures from StartTime to now and
                // later reads return the same value. An explicitly set zero is also remeasured.
                if (m_timeSpan == TimeSpan.Zero) Stop();
                return m_timeSpan;
            } 
            set { m_timeSpan = value; } 
        }
        /// <summary>
        /// The item to be changed. Contains all the context for the intended operation.
        /// </summary>
        public DataHubItem Item { get; set; }
        /// <summary>
        /// RowsReturned is set to the query, and access to the table will also yield an accurate number of results.
        /// </summary>
        public int RowsReturned { get; set; }

        /// <summary>
        /// Starts the timer.
        /// </summary>
        public void Start()
        {
            // Restarting does not clear an already measured span; Stop or a zero span is needed
            // for a new measurement.
            StartTime = DateTime.Now;
        }
        /// <summary>
        /// Stops the timer.
        /// </summary>
        public void Stop()
        {
            m_timeSpan = DateTime.Now - StartTime;
        }
        /// <summary>
        /// Identifies the type of the Item or the type set explicitly
        /// </summary>
        public ItemType ItemType
        {
            // An attached Item takes precedence; the set value only counts while Item is null.
            get { return Item != null ? Item.ItemType : mItemType; }
            set { mItemType = value; }
        }

        /// <summary>
        /// Pretty formatter.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Produces e.g. "!.UserMap\tAdd ctx\rmsg\tname"; "!" marks an unsuccessful operation,
            // and a missing Item prints "-".
            return String.Format("{0}.{1}\t" +
                "{2} {3}\r{4}\t" + // .. Context .. Message
                "{5}",             // .. Title
                Success ? " " : "!", PropertyName,
                Action.ToString(), Context,
                Message,
                Item != null ? Item.Name : "-");
        }
    }
}
