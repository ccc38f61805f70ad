/*
 * Receives informational text, optionally with an associated item.
 */
using System;
namespace FendeVel.Platform.General
{
  public interface IPresenter
  {
    void OnViewInfo(string info);
    void OnViewInfo(string info, Object item);
  }
}
