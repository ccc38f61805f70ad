using System;
using System.Collections.Generic;

using FendeVel.Iom;
using FendeVel.Iom.AuthServer;
using FendeVel.Platform.General;

namespace FendeVel.Platform.FedServer
{
	/// <summary>
	/// User or group managed in a FedServer repository.
	/// </summary>
	public class User : DataHubItem
		, IComparable<User>
		, IEquatable <User>
	{
		#region Attributes

		/// <summary>
		/// Default expiration date, a set number of days from now.
		/// </summary>
		internal static DateTime CurrentExpireDate
		{
			// The default expiry is a full year from the current local time.
			get { return DateTime.Now + new TimeSpan(UserDaysToExpire, 0, 0, 0); }
		}

		private static DateTime MinExpireDate = new DateTime(1960, 1, 1);

		private static DateTime MaxExpireDate = new DateTime(2199, 12, 31);

		private static int UserDaysToExpire = 365;

		internal static bool IsValidExpireDate(DateTime date)
		{
			// The lower bound is exclusive and the upper bound is inclusive.
			return date > MinExpireDate
				  && date <= MaxExpireDate;
		}

		private const bool DefaultNeverExpires = true;
		#endregion

		#region Member Lists

		private List<UserAccount> m_userAccounts;
		/// <summary>
		/// List of external accounts.
		/// </summary>
		public List<UserAccount> UserAccounts
		{
			get	{ return m_userAccounts; }
			set { m_userAccounts = value; }
		}
		#endregion

		#region String Type Indicators

		private DateTime mExpireDate;
		/// <summary>
		/// Date on which the user account expires.
		/// </summary>
		public DateTime ExpireDate
		{
			get { return mExpireDate; }
			set
			{
				// Setting an out-of-range date is silently ignored. Setting an unchanged date
				// raises no notification.
				if (IsValidExpireDate(value)
				    && value != mExpireDate)
				{
					mExpireDate = value;
					Notify(Attr.ExpireDate);
				}
			}
		}

		public bool NeverExpires { get; set; }
		#endregion

		#region Local Booleans

		private UserType mUserType;
		/// <summary>
		/// Grants types for user.
		/// </summary>
		public UserType UserType
		{
			get { return mUserType; }
			set
			{
				mUserType = value;
				Notify(Attr.UserType);
			}
		}

		/// <summary>
		/// Convenience method to determine whether the user type is group.
		/// </summary>
		public bool IsGroup
		{
			get	{ return this.UserType == UserType.Group; }

			set
			{
				// RSystem is special, even for high level - it cannot be changed to anything
				if (this.IsSystem)
				{
					this.UserType = UserType.RSystem;
				}
				    else if (IsPublicGroup || IsUsersGroup)
				    {
				        this.UserType = UserType.Group;
				    }
				else
				{
					this.UserType = (value ? UserType.Group : UserType.User);
				}
			}
		}

		private bool _isPublic;
		/// <summary>
		/// Whether this is PUBLIC group
		/// </summary>
		public bool IsPublicGroup
		{
			get { return _isPublic; }
		}


		private bool _isUsers;
		/// <summary>
		/// Whether this is USERS group
		/// </summary>
		public bool IsUsersGroup
		{
			get { return _isUsers; }
		}

		private bool _isSystemUser;
		/// <summary>
		/// Whether this is SYSTEM system user
		/// </summary>
		public bool IsSystem
		{
			get { return _isSystemUser; }
		}
		#endregion

		#region Remote Booleans

		/// <summary>
		/// Whether any user account is new or changed.
		/// </summary>
		public bool MustAdd
		{
			get
			{
				if (this.UserAccounts != null)
				{
					foreach (var userAccount in this.UserAccounts)
					{
						if (userAccount.IsNew || userAccount.IsChanged)
						{
							return true;
						}
					}
				}

				return false;
			}
		}

		/// <summary>
		/// Whether any user account is marked for deletion.
		/// </summary>
		public bool MustDelete
		{
			get
			{
				if (this.UserAccounts != null)
				{
					foreach (var userAccount in this.UserAccounts)
					{
						if (userAccount.Delete)
						{
							return true;
						}
					}
				}

				return false;
			}
		}
		#endregion

		#region String Type Accessors

		/// <summary>
		/// Convenience method to set the original account list (store all).
		/// </summary>
		public void SetOriginal()
		{
			if (this.UserAccounts != null)
			{
				foreach (var userAccount in this.UserAccounts)
				{
					userAccount.StoreOriginal();
				}
			}
		}

		/// <summary>
		/// Return the UserAccounts that matches the given UserAccount data,
		/// or null if none matched.
		/// </summary>
		public UserAccount Find(UserAccount userAccount)
		{
			if (this.UserAccounts != null)
			{
				foreach (var otherUserAccount in this.UserAccounts)
				{
					if (otherUserAccount.Matches(userAccount))
					{
						return otherUserAccount;
					}
				}
			}

			return null;
		}

		public bool MatchUser(string userName)
		{
			var ignoreCase = true;

			return (string.Compare(userName, Name, ignoreCase) == 0);
		}
		#endregion

		#region Type Support

		/// <summary>
		/// Convert user type to its single character equivalent.
		/// </summary>
		private static string Convert(UserType userType)
		{
			// Only the first letter of the type name is used, for example Group gives "G".
			// ParseType reads that letter back.
			return userType.ToString().Substring(0,1);
		}

		private static UserType ParseType(string str)
		{
			UserType value = UserType.None;

			char uCh = '.';
			// An empty string has no first letter and parses to UserType.None, as does any unknown
			// letter.
			if (str.Length > 0) uCh = str[0];

			switch (uCh)
			{
				case 'G':
					value = UserType.Group;
					break;

				case 'U':
					value = UserType.User;
					break;

				case 'R':
					value = UserType.RSystem;
					break;
			}

			return value;
		}
		#endregion

		#region Main Accessors

		protected override void SetName(string value)
		{
			base.SetName(value);
			// The built-in flags are derived from the name by exact, case-sensitive matching each
			// time the name is set.
			this._isPublic    = IsGroupPublic(this.Name);
			this._isUsers     = IsGroupUsers(this.Name);
			this._isSystemUser = IsSystemUser(this.Name);
			if (this._isPublic || this._isUsers)
			{
				this.UserType = UserType.Group;
			}
				else if (this._isSystemUser)
				{
					this.UserType = UserType.RSystem;
				}
		}

		public static bool IsSystemUser(string name)
		{
			return string.Compare(KeyWords.AttrSystem, name) == 0;
		}

		public static bool IsGroupPublic(string name)
		{
			return string.Compare(KeyWords.AttrPublic, name) == 0;
		}

		public static bool IsGroupUsers(string name)
		{
			return string.Compare(KeyWords.AttrUsers, name) == 0;
		}

		/// <summary>
		/// Convenience method to return a User's ItemType.
		/// </summary>
		public override ItemType ItemType
		{
			get	{ return ItemType.User; }
		}

		public string Type
		{
			get
			{
				return this.UserType.ToString();
			}
			set
			{
				this.UserType = User.ParseType(value);
			}
		}
		#endregion

		#region Initialization

		/// <summary>
		/// Deep initialization.
		/// </summary>
		private void _init()
		{
			this.UserType = UserType.User;
			m_userAccounts = new List<UserAccount>();

			ExpireDate = CurrentExpireDate;
			NeverExpires = DefaultNeverExpires;
		}

		/// <summary>
		/// Coefficient deep initialization.
		/// </summary>
		/// <param name="userOrGroup">An IOM Group or User (subclasses of AuthIdentity).</param>
		private void _assign(IomItem userOrGroup)
		{
			if (userOrGroup is AuthSubject)
			{
				this.UserType = UserType.User;
			}
			else if (userOrGroup is AuthGroup)
			{
				this.UserType = UserType.Group;
			}
			else
			{
				this.UserType = UserType.None;
			}
		}

		/// <summary>
		/// Coefficient deep initialization.
		/// </summary>
		private void _assign(User user)
		{
			this.UserType = user.UserType;
			ExpireDate = user.ExpireDate;
			NeverExpires = user.NeverExpires;

			this.m_userAccounts = new List<UserAccount>();
			// Accounts are copied one by one, so the copy and the source do not share account
			// objects.
			foreach (var userAccount in user.m_userAccounts)
			{
				this.m_userAccounts.Add(new UserAccount(userAccount));
			}
		}

		/// <summary>
		/// Default constructor.
		/// </summary>
		public User()
		{
			this._init();
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		public User(User user) : base(user)
		{
			this._assign(user);
		}

		/// <summary>
		/// Initialization constructor.
		/// </summary>
		public User(IomItem userOrGroup) : base(userOrGroup)
		{
			this._assign(userOrGroup);
		}

		/// <summary>
		/// Initialization constructor.
		/// </summary>
		public User(string name) : this()
		{
			Name = name;
		}

		public override void Assign(DataHubItem item)
		{
			if (item is User)
			{
				base.Assign(item);
				this._assign((User)item);
			}
		}

		public override void Assign(IomItem userOrGroup)
		{
			base.Assign(userOrGroup);
			this._assign(userOrGroup);
		}
		#endregion

		public override void Init()
		{
			// The user defaults are set before the base reset runs.
			this._init();
			base.Init();
		}

		public override bool Can(CanDo canDo)
		{
			bool result = false;
		
			switch (canDo)
			{
				case CanDo.Edit:
				case CanDo.Delete:
				case CanDo.Rename:
					// SYSTEM and every group cannot be edited, deleted or renamed. All other
					// actions are refused for every user.
					result = (! (this.IsSystem || this.IsGroup));
					break;
			}

			return result;
		}

		#region Operators

		public static bool operator ==(User i1, User i2)
		{
			return Compare(i1, i2) == 0;
		}

		public static bool operator !=(User i1, User i2)
		{
			return Compare(i1, i2) != 0;
		}

		public static bool operator <(User i1, User i2)
		{
			return Compare(i1, i2) < 0;
		}

		public static bool operator <=(User i1, User i2)
		{
			return Compare(i1, i2) <= 0;
		}

		public static bool operator >(User i1, User i2)
		{
			return Compare(i1, i2) > 0;
		}

		public static bool operator >=(User i1, User i2)
		{
			return Compare(i1, i2) >= 0;
		}
		#endregion

		#region Object Support

		public override bool Equals(object other)
		{
			return (other != null
					&& other is User
					&& Compare(this, (User)other) == 0);
		}

		public bool Equals(User other)
		{
			return Compare(this, other) == 0;
		}

		public int CompareTo(User other)
		{
			return Compare(this, other);
		}

		public override int GetHashCode()
		{
			int value = base.GetHashCode();

			// UserType is part of the hash, so changing the type changes the hash while the object
			// sits in a hashed collection.
			value = (value * 37) + (int)this.UserType;
			return value;
		}

		public static int Compare(User i1, User i2)
		{
			int value;
			// The reference check settles the comparison when both arguments are the same object
			// or one is null, so the field access below is reached only with two objects.
			if (DataHelper.ReferenceCompare(i1, i2, out value))
			{
				return value;
			}

			if (i1.FedServerID < i2.FedServerID)
			{
				value = -1;
			}
				else if (i1.FedServerID > i2.FedServerID)
				{
					value = 1;
				}
				else
				{
					// Within one server, groups sort before users, whichever comes first, and PUBLIC
					// sorts first among groups. The remaining cases fall back to the base comparison.
					if (i1.IsGroup)
					{
						if (i2.IsGroup)
						{
							if (i1.IsPublicGroup)
							{
								value = -1;
							}
								else if (i2.IsUsersGroup
								         || i2.IsPublicGroup)
								{
									value = 1;
								}
								else
								{
									value = string.Compare(i1.Name, i2.Name);
								}
						}
						else
						{
							value = -1;
						}
					}
					else if (i2.IsGroup)
					{
						value = 1;
					}

					if (value == 0)
					{
						value = DataHubItem.Compare(i1, i2);
					}
				}

			return value;
		}
		#endregion
	}
}
