using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BrileRo.ViewModels
{
    /// <summary>
    /// Raises PropertyChanged for view models whose properties are bound in XAML.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called with the property's name, or from inside its setter without one.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
