using System;
namespace FendeVel.Platform.General
{
  /// <summary>
  /// TextFormat Enumeration
  /// -? Indicates the final case and spaces allowed.
  /// .- Keep as flags! -.
  /// </summary>
  /// 
  [Flags()]
  public enum TextFormat
  {
    /// <summary>
    /// UpperCase and LowerCase take 1 and 2 implicitly; every member stays a distinct bit so
    /// formats combine, as UpperCase | RemoveWhiteSpace = 9.
    /// </summary>
    None = 0,
    UpperCase,
    LowerCase,
    ProperCase = 4,
    RemoveWhiteSpace = 8,
    RemoveUnderScore = 16,  // Remove underscores completely
    AddWhiteSpace = 32,     // Add space between case changes: "whiteSpace" changes to "white Space"
    NameCase = 64,          // First letter upper, the rest lower: "GRANT" changes to "Grant"
    DelimitedLowerTitle = LowerCase | AddWhiteSpace  // "DataService" changes to "data service"
  }
}
