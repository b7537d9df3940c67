/*
 * A base for view models where each instance creates its own error log, and derived classes raise
 * change notifications through OnPropertyChanged.
 */
using System.ComponentModel;
using Lansano.Library.Component.ErrorLog;

namespace LogViewer.Models
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {        
        protected IErrorLog ErrorLog { get; private set; }

        public ViewModelBase()
        {
            this.ErrorLog = new ErrorLog();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // Copies the handler first, so an unsubscribe between the null check and the call
            // cannot cause a null call.
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
