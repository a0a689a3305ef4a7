using System.ComponentModel;
using System.Windows.Threading;

namespace SelleVan.Common
{
    /// <summary>
    /// Base of the editing and library models. PropertyChanged holds its listeners weakly, and
    /// ModelDispatcher is the dispatcher of the thread that created the model, where work that
    /// touches the model from other threads is sent.
    /// </summary>
    public class DataModel : INotifyPropertyChanged
    {
        private readonly Dispatcher _modelDispatcher = Dispatcher.CurrentDispatcher;

        private readonly WeakEvent<PropertyChangedEventHandler> _propertyChangedEvent = new WeakEvent<PropertyChangedEventHandler>();

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                this._propertyChangedEvent.Add(value);
            }
            remove
            {
                this._propertyChangedEvent.Remove(value);
            }
        }

        public Dispatcher ModelDispatcher
        {
            get { return _modelDispatcher; }
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            this._propertyChangedEvent.Raise(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
