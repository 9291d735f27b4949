// Stands in for the Xamvvm package, which no registry serves: written from its callers in this repository.
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Xamvvm
{
    /// <summary>
    /// Keeps property values by name and raises PropertyChanged when a setter stores a new value.
    /// </summary>
    public abstract class BaseNotifyPropertyChanged : INotifyPropertyChanged
    {
        readonly Dictionary<string, object> _fields = new Dictionary<string, object>();

        public event PropertyChangedEventHandler PropertyChanged;

        protected T GetField<T>([CallerMemberName] string propertyName = null)
        {
            lock (_fields)
            {
                return _fields.TryGetValue(propertyName, out var value) ? (T)value : default(T);
            }
        }

        /// <summary>
        /// Storing the value already held raises nothing.
        /// </summary>
        protected void SetField<T>(T value, [CallerMemberName] string propertyName = null)
        {
            lock (_fields)
            {
                if (_fields.TryGetValue(propertyName, out var old) && Equals(old, value))
                    return;
                _fields[propertyName] = value;
            }
            OnPropertyChanged(propertyName);
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
