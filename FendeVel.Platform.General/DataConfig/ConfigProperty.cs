/*
 * Option enumerations for database and driver settings; most begin with a Default member at value
 * zero, so an unset field of those types reads as Default.
 */
namespace DataConfig
{
  #region enums
  public enum BaseAccess
  {
    Default,
    READONLY,
    TEMP
  }

  /// <summary>
  /// YES is value zero here, so an unset BaseCompress field holds YES, not NO.
  /// </summary>
  public enum BaseCompress
  {
    YES,
    NO,
    BINARY
  }

  /// <summary>
  /// No Default member, so an unset value is SHARE.
  /// </summary>
  public enum BaseLockTable
  {
    SHARE,
    EXCLUSIVE
  }

  public enum Db2IndexingMode
  {
    Default,
    AUTOSELECT,
    REBUILD,
    INCREMENTAL,
    DEFERRED
  }

  public enum Db2IsolationLevel
  {
    Default,
    RR,
    RS,
    CS,
    UR
  }

  public enum Db2LockType
  {
    Default,
    ROW,
    TABLE
  }

  public enum DriverTrace
  {
    Default,
    API,
    SQL,
    DRIVER,
    ALL
  }

  public enum DriverTraceOptions
  {
    Default,
    APPEND,
    THREADSTAMP,
    TIMESTAMP
  }
  public enum IsolationLevel
  {
    Default,
    ACCESS,
    READ,
    WRITE
  }
  public enum LockType
  {
    Default,
    TABLE,
    VIEW
  }

  /// <summary>
  /// No Default member: value zero, and so an unset field, is REPEATABLE_READ.
  /// </summary>
  public enum MySqlDefaultTxnIsolation
  {
    REPEATABLE_READ,
    READ_UNCOMMITTED,
    READ_COMMITTED,
    SERIALIZABLE
  }

  /// <summary>
  /// An unset value of this type is CHAR.
  /// </summary>
  public enum MySqlDescribeUTF8
  {
    CHAR,
    CHARUTF8,
    WCHAR
  }

  public enum OdbcCursorTypes
  {
    Default,
    DYNAMIC,
    KEYSET_DRIVEN,
    FORWARD_ONLY,
    STATIC
  }

  public enum OdbcLockType
  {
    Default,
    ROW,
    PAGE,
    TABLE,
    NOLOCK,
    VIEW
  }

  public enum OracleEncoding
  {
    Default,
    UNICODE
  }

  public enum OracleIsolationLevel
  {
    Default,
    READCOMMITTED,
    SERIALIZABLE
  }

  public enum OracleLoadMethod
  {
    Default,
    INSERT,
    DBMS,
    APPEND,
    REPLACE,
    TRUNCATE
  }

  public enum OracleLockType
  {
    Default,
    NOLOCK,
    ROW,
    TABLE
  }

  /// <summary>
  /// NO and YES are values 2 and 3 here, unlike YesNo, so numbers do not carry over between the two
  /// types.
  /// </summary>
  public enum GarretraNullChar
  {
    Default,
    GARRETRA,
    NO,
    YES
  }

  public enum GarretraRename
  {
    Default,
    DBMS,
    GARRETRA
  }

  public enum GarretraReturnLabel
  {
    Default,
    NONE,
    COMPAT
  }

  public enum SliceParam
  {
    Default,
    NONE,
    DBMS,
    THREADED_APPS,
    ALL
  }

  public enum TeraDataIsolationLevel
  {
    Default,
    ACCESS,
    READ,
    WRITE
  }

  public enum TeraDataLockType
  {
    Default,
    TABLE,
    VIEW
  }

  /// <summary>
  /// YES is zero, so default(YesNo) is YES; reordering changes what an unset field holds.
  /// </summary>
  public enum YesNo
  {
    YES,
    NO
  }
  #endregion
}
