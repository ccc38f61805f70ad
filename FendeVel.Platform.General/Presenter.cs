/*
 * Base presenter that raises PropertyChanged through Notify and forwards view messages to
 * OnViewInfo, which does nothing unless a subclass overrides it.
 */
namespace FendeVel.Platform.General
{
    using System.ComponentModel;

    public class Presenter : IPresenter, INotifyPropertyChanged
    {
        public virtual void OnViewInfo(string info, object item)
        {
        }

        public void OnViewInfo(string info)
        {
            OnViewInfo(info, null);
        }

        #region INotifyPropertyChanged implementation
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string propertyName)
        {
            // With no subscribers, nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion INotifyPropertyChanged implementation
    }
}
