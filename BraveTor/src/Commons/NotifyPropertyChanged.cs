using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BraveTor.Commons
{
    /// <summary>
    /// Base of the view models and data objects bound in the views. A call without a name raises
    /// the change for the calling property.
    /// </summary>
    public class NotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
