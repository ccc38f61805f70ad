/*
 * Defines zero-based column positions for metadata result rows, grouped by name prefix, and each
 * group restarts at 0. Because these are const, their values are copied into every assembly that
 * uses them at compile time. Changing one therefore means rebuilding those callers too.
 */
namespace FendeVel.Unity.DataAccess
{
    /// <summary>
    /// Summary description for DFDacConstants.
    /// </summary>
    public class DFDacConstants
    {
        /// <summary>
        /// FieldCol positions run 0 through 18, nineteen columns in all, with no gaps.
        /// </summary>
        public const int FieldColTypeName = 0;
        public const int FieldColDataType = 1;
        public const int FieldColColumnSize = 2;
        public const int FieldColLiteralPrefix = 3;
        public const int FieldColLiteralSuffix = 4;
        public const int FieldColCreateParams = 5;
        public const int FieldColNullable = 6;
        public const int FieldColCaseSensitive = 7;
        public const int FieldColSearchable = 8;
        public const int FieldColUnsignedAttribute = 9;
        public const int FieldColFixedPrecisionScale = 10;
        public const int FieldColAutoUniqueValue = 11;
        public const int FieldColLocalTypeName = 12;
        public const int FieldColMinimumScale = 13;
        public const int FieldColMaximumScale = 14;
        public const int FieldColSQLDataType = 15;
        public const int FieldColSQLDateTimeSub = 16;
        public const int FieldColNumberPrecisionRadix = 17;
        public const int FieldColIntervalPrecision = 18;
        /// <summary>
        /// SourceCol runs 0 through 4.
        /// </summary>
        public const int SourceColName = 0;
        public const int SourceColDescription = 1;
        public const int SourceColType = 2;
        public const int SourceColCredentialsFlag = 3;
        public const int SourceColUserDescription = 4;
        /// <summary>
        /// ListCol runs 0 through 3.
        /// </summary>
        public const int ListColCatalog = 0;
        public const int ListColSchema = 1;
        public const int ListColName = 2;
        public const int ListColType = 3;
        /// <summary>
        /// TableCol positions run 0 through 17 without gaps; TableColODBC2NumCols below is not one
        /// of those positions.
        /// </summary>
        public const int TableColCatalog = 0;
        public const int TableColSchema = 1;
        public const int TableColName = 2;
        public const int TableColColumnName = 3;
        public const int TableColDataType = 4;
        public const int TableColTypeName = 5;
        public const int TableColColumnSize = 6;
        public const int TableColBufferLength = 7;
        public const int TableColDecimalDigits = 8;
        public const int TableColNumberPrecisionRadix = 9;
        public const int TableColNullable = 10;
        public const int TableColRemarks = 11;
        public const int TableColColumnDefault = 12;
        public const int TableColSQLDataType = 13;
        public const int TableColSQLDateTimeSub = 14;
        public const int TableColCharOctetLength = 15;
        public const int TableColOrdinalPosition = 16;
        public const int TableColIsNullable = 17;
        /// <summary>
        /// This is a count, not a position: 12 covers positions 0 (TableColCatalog) through 11
        /// (TableColRemarks), so TableColColumnDefault at 12 and every later TableCol position lie
        /// past it.
        /// </summary>
        public const int TableColODBC2NumCols = 12;
        /// <summary>
        /// ProcCol has a gap: positions 3 to 5 have no constant, while Remarks and Type sit at 6
        /// and 7.
        /// </summary>
        public const int ProcColCatalog = 0;
        public const int ProcColSchema = 1;
        public const int ProcColName = 2;
        public const int ProcColRemarks = 6;
        public const int ProcColType = 7;
        /// <summary>
        /// ProcInfoCol runs 0 through 7.
        /// </summary>
        public const int ProcInfoColCatalog = 0;
        public const int ProcInfoColSchema = 1;
        public const int ProcInfoColName = 2;
        public const int ProcInfoColColumnName = 3;
        public const int ProcInfoColColumnType = 4;
        public const int ProcInfoColDataType = 5;
        public const int ProcInfoColTypeName = 6;
        public const int ProcInfoColColumnSize = 7;
        /// <summary>
        /// PrimKeyCol runs 0 through 5.
        /// </summary>
        public const int PrimKeyColTableCategory = 0;
        public const int PrimKeyColTableSchema = 1;
        public const int PrimKeyColTableName = 2;
        public const int PrimKeyColColumnName = 3;
        public const int PrimKeyColKeySequence = 4;
        public const int PrimKeyColKeyName = 5;
        /// <summary>
        /// ForKeyCol runs 0 through 13. Positions 0 to 3 hold the PK-named columns and 4 to 7 the
        /// matching FK-named ones, followed by sequence, update and delete rules, the two key names
        /// and deferability.
        /// </summary>
        public const int ForKeyColPKTableCategory = 0;
        public const int ForKeyColPKTableSchema = 1;
        public const int ForKeyColPKTableName = 2;
        public const int ForKeyColPKColumnName = 3;
        public const int ForKeyColFKTableCategory = 4;
        public const int ForKeyColFKTableSchema = 5;
        public const int ForKeyColFKTableName = 6;
        public const int ForKeyColFKColumnName = 7;
        public const int ForKeyColKeySequence = 8;
        public const int ForKeyColUpdateRule = 9;
        public const int ForKeyColDeleteRule = 10;
        public const int ForKeyColFKName = 11;
        public const int ForKeyColPKName = 12;
        public const int ForKeyColDeferability = 13;
        /// <summary>
        /// SpecColCol runs 0 through 5; the prefix itself ends in Col, which is why names such as
        /// SpecColColColumnName repeat it.
        /// </summary>
        public const int SpecColColScope = 0;
        public const int SpecColColColumnName = 1;
        public const int SpecColColDataType = 2;
        public const int SpecColColTypeName = 3;
        public const int SpecColColColumnSize = 4;
        public const int SpecColColBufferLength = 5;
        /// <summary>
        /// StatsCol runs 0 through 12 without gaps.
        /// </summary>
        public const int StatsColTableCategory = 0;
        public const int StatsColTableSchema = 1;
        public const int StatsColTableName = 2;
        public const int StatsColNonUnique = 3;
        public const int StatsColIndexQualifier = 4;
        public const int StatsColIndexName = 5;
        public const int StatsColType = 6;
        public const int StatsColOrdinalPosition = 7;
        public const int StatsColColumnName = 8;
        public const int StatsColAscendingOrDescending = 9;
        public const int StatsColCardinality = 10;
        public const int StatsColPages = 11;
        public const int StatsColCondition = 12;
    }
}
