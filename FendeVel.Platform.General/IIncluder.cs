/*
 * Predicate contract: Include decides whether an object qualifies.
 */
namespace FendeVel.Platform.General
{
  public interface IIncluder<T>
  {
    bool Include(T obj);
  }	
}
