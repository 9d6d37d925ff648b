using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DorriFen.Driver.Models
{
    /// <summary>
    /// Base of the bindable JSON models: setters call OnPropertyChanged with their own name.
    /// </summary>
    public abstract class NotifyBaseModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
