namespace FendeVel.Platform.General
{
  /// <summary>
  /// IView Interface
  /// . [Theory] MVC ModerView Control
  /// . [Pattern] MVC Model View Controller
  /// </summary>
  /// 
  public interface IView<TPresenter>
  {
    // properties
    TPresenter Model { get; set; }
  }
}
