/*
 * Contract for acting on one element per Process call.
 */
namespace FendeVel.Platform.General
{
  public interface IProcesser<T>
  {
    void Process(T Element);
  }	
}
