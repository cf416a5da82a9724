/*
 * Base for view models: raises INotifyPropertyChanged's PropertyChanged with the given property
 * name, and does nothing when no handler is attached.
 */
using System.ComponentModel;

namespace Braveren.NGStudio.DevTools
{
    public class BaseModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                var args = new PropertyChangedEventArgs(propertyName);

                PropertyChanged(this, args);
            }
        }
    }
}
