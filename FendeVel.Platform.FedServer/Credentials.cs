/*
 * Holds a login identity (user ID, password and an SSPI flag) and compares credentials by user ID
 * alone. The password is kept in plain text in memory and is hidden from XML serialization. The
 * EncryptedPassword property carries it in and out, calling Encrypt on read and decrypt on write.
 * Equality, ordering and all six operators route through the static Compare, and the hash code
 * uses only UserID to match. So two credentials with the same UserID but different passwords are
 * equal. Empty hands out one shared default instance.
 */
using System;
using System.Xml.Serialization;
using FendeVel.Platform.General;

namespace FendeVel.Platform.FedServer
{
    public class Credentials : IComparable<Credentials>, IEquatable<Credentials>
    {
        #region Private Members

        private string mUserID;
        private string mPassword;
        private bool mSSPI;

        #endregion

        /// <summary>
        /// Resets to blank values. The two-argument constructor does not call it, so there SSPI
        /// stays at the bool default of false.
        /// </summary>
        public void Init()
        {
            this.mSSPI = false;
            this.mUserID = string.Empty;
            this.mPassword = string.Empty;
        }

        public Credentials()
        {
            this.Init();
        }

        /// <summary>
        /// Goes through the property setters, which trim both values. A null userId or password
        /// throws NullReferenceException from Trim.
        /// </summary>
        public Credentials(string userId, string password)
        {
            this.UserID = userId;
            this.Password = password;
        }

        public bool SSPI
        {
            get { return this.mSSPI; }
            set { this.mSSPI = value; }
        }

        public bool IsValid
        {
            // && binds tighter than ||, so this reads SSPI || (user && password). With SSPI set,
            // empty user and password still count as valid.
            get { return this.SSPI || !string.IsNullOrEmpty(this.mUserID) && !string.IsNullOrEmpty(this.mPassword); }
        }

        public string UserID
        {
            get
            {
                // Maps a null field to string.Empty, so Compare and GetHashCode can use the value
                // directly.
                if (!string.IsNullOrEmpty(this.mUserID))
                    return this.mUserID;

                return string.Empty;
            }
            // Input is trimmed, so " bob " is stored and compared as "bob".
            set { this.mUserID = value.Trim(); }
        }

        /// <summary>
        /// Excluded from XML serialization, so the password reaches serialized output only through
        /// EncryptedPassword.
        /// </summary>
        [XmlIgnore]
        public string Password
        {
            get
            {
                if (!string.IsNullOrEmpty(this.mPassword))
                    return this.mPassword;
                
                return string.Empty;
            }
            set { this.mPassword = value.Trim(); }
        }

        public string EncryptedPassword
        {
            // Encrypts the current password, possibly empty, on every read.
            get { return Encrypt.EncryptString(this.Password); }
            set
            {
                // A null or empty value leaves the existing password untouched instead of
                // decrypting.
                if (!string.IsNullOrEmpty(value))
                    this.Password = Encrypt.DecryptString(value);
            }
        }

        public override string ToString()
        {
            // The password is always printed as asterisks, whatever its value.
            return string.Format("UserID: {0} Password: {1}", this.UserID, "********");
        }

        #region Scan Methods

        /// <summary>
        /// User IDs match case-insensitively ("Bob" matches "BOB"), while MatchPassword below is
        /// case-sensitive.
        /// </summary>
        public bool MatchUser(string userID)
        {
            var ignoreCase = true;
            return string.Compare(userID, this.UserID, ignoreCase) == 0;
        }

        public bool MatchPassword(string password)
        {
            var ignoreCase = false;
            return string.Compare(password, this.Password, ignoreCase) == 0;
        }
        #endregion

        #region Static Comparison Functions

        public static bool operator ==(Credentials i1, Credentials i2)
        {
            return Compare(i1, i2) == 0;
        }

        public static bool operator !=(Credentials i1, Credentials i2)
        {
            return Compare(i1, i2) != 0;
        }

        public static bool operator <(Credentials i1, Credentials i2)
        {
            return Compare(i1, i2) < 0;
        }

        public static bool operator <=(Credentials i1, Credentials i2)
        {
            return Compare(i1, i2) <= 0;
        }


        public static bool operator >(Credentials i1, Credentials i2)
        {
            return Compare(i1, i2) > 0;
        }

        public static bool operator >=(Credentials i1, Credentials i2)
        {
            return Compare(i1, i2) >= 0;
        }

        #endregion

        #region Equals, CompareTo Methods

        public override bool Equals(object other)
        {
            // Any other type, or null, yields false before Compare runs.
            return (other != null && other is Credentials && Compare(this, (Credentials)other) == 0);
        }

        public bool Equals(Credentials other)
        {
            return Compare(this, other) == 0;
        }

        public int CompareTo(Credentials other)
        {
            return Compare(this, other);
        }

        public override int GetHashCode()
        {
            // Hashes only UserID, matching Compare, which ignores password and SSPI. So equal
            // credentials get equal hashes.
            var hash = 23;
            hash = (hash * 37) + this.UserID.GetHashCode();
            return hash;
        }

        public static int Compare(Credentials i1, Credentials i2)
        {
            int result;
            // When DataHelper.ReferenceCompare returns true, its result is final. Otherwise both
            // arguments go on to the UserID comparison.
            if (DataHelper.ReferenceCompare(i1, i2, out result))
                return result;

            // Case-sensitive, culture-aware comparison, unlike the case-insensitive MatchUser, so
            // "bob" and "Bob" are not equal here.
            result = string.Compare(i1.UserID, i2.UserID);
            return result;
        }
        #endregion

        private static readonly Credentials s_empty;
        public static Credentials Empty { get { return s_empty; } }

        static Credentials()
        {
            // Built once; every caller of Empty receives this same instance.
            s_empty = new Credentials();
        }

    }
}
