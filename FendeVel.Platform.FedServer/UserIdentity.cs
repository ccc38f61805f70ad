using System;
using System.ComponentModel;


namespace FendeVel.Platform.FedServer
{
	/// <summary>
	/// Contains identity and credentials information
	/// used to log a user into a DataHub.
	/// </summary>
	public class UserIdentity
	{
		#region Attributes

		private string mUserName;
		/// <summary>
		/// Empty, or FedServer identity of the user to log in as.
		/// </summary>
		public string UserName
		{
			get { return mUserName; }
			set { mUserName = value; Notify(Attr.UserName); }
		}

		private string mDomain;
		/// <summary>
		/// Empty, or user's domain.
		/// This is used as the AuthDomain attribute for the IIL Account.
		/// </summary>
		public string Domain
		{
			get { return mDomain; }
			set { mDomain = value; Notify(Attr.Domain); }
		}

		private string mUserID;
		/// <summary>
		/// Empty, or SSPI login or account login.
		/// </summary>
		public string UserID
		{
			get { return mUserID; }
			set { mUserID = value; Notify(Attr.UserID); }
		}

		private string mPassword;
		/// <summary>
		/// Empty, or password to match account userid.
		/// </summary>
		public string Password
		{
			get { return mPassword; }
			set { mPassword = value; Notify(Attr.Password); }
		}

		private bool mIsAdministrator;
		/// <summary>
		/// True if the user would like administrative rights; otherwise
		/// False for an ordinary user.
		/// This is not part of permissions, merely whether
		/// the login should attempt to set the FedSvrLogonOptions
		/// property.
		/// </summary>
		public bool IsAdministrator
		{
			get { return mIsAdministrator; }
			set { mIsAdministrator = value; Notify(Attr.IsAdministrator); }
		}

		/// <summary>
		/// The user identity may wish to provide post-connection credentials
		/// e.g. for the IomBridge.
		/// </summary>
		public Credentials Credentials
		{
			get { return mCredentials; }
			set { mCredentials = value; Notify(Attr.Credentials); }
		}
		private Credentials mCredentials;
		#endregion

		#region Main Accessors

		/// <summary>
		/// Indicator that user name is not set.
		/// </summary>
		public bool IsEmpty
		{
			get { return string.IsNullOrEmpty(this.UserName); }
		}

		/// <summary>
		/// Whether the user name is the SYSTEM user.
		/// </summary>
		public bool IsSystem
		{
			// This comparison is ordinal and case-sensitive, so only the exact name "SYSTEM"
			// matches.
			get { return string.Compare(UserName, KeyWords.AttrSystem) == 0; }
		}

		/// <summary>
		/// Convenience.
		/// </summary>
		public bool IsAdministratorOrSystemUser
		{
			get	{ return IsAdministrator || IsSystem;}
		}

		/// <summary>
		/// Concatenate Domain and UserID.
		/// </summary>
		public string DomainUser
		{
			get
			{
				if (!string.IsNullOrEmpty(Domain))
				{
					return $"{Domain}\\{UserID}";
				}

				return UserID;
			}
		}
		#endregion


		#region Basic Support
		/// <summary>
		/// Default constructor.
		/// </summary>
		public UserIdentity()
		{
			// Password is not assigned here and stays null.
			UserName	= string.Empty;
			Domain		= string.Empty;
			UserID		= string.Empty;

			IsAdministrator = false;
			this.Credentials = Credentials.Empty;
		}

		private static readonly UserIdentity s_empty;
		/// <summary>
		/// Blank identity.
		/// </summary>
		public static UserIdentity Empty
		{
			get	{ return s_empty; }
		}

		/// <summary>
		/// Static constructor.
		/// </summary>
		static UserIdentity()
		{
			// Empty is one shared instance, so any change made to it is seen by every caller that
			// uses it.
			s_empty = new UserIdentity();
		}

		[NonSerialized()]
		private PropertyChangedEventHandler mPropertyChanged;

		/// <summary>
		/// Raised when a property changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				// Handlers are added and removed under a lock. Notify copies the delegate first,
				// so a handler removed during a raise cannot make it null.
				lock (this)
				{
					mPropertyChanged += value;
				}
			}

			remove
			{
				lock (this)
				{
					mPropertyChanged -= value;
				}
			}
		}

		/// <summary>
		/// Events
		/// </summary>
		protected void Notify(string property)
		{
			var handler = mPropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(property));
			}
		}
		#endregion
	}
}
