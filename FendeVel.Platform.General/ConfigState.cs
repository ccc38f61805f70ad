/*
 * States in which Modify and Update equal Read, and Remove and Removed equal Drop.
 */
namespace FendeVel.Platform.General
{
  public enum ConfigState
  {
    None,
    New,
    Read,
    Drop,
    Modify = Read,
    Update = Read,
    Remove = Drop,
    Removed = Drop
  }
}
