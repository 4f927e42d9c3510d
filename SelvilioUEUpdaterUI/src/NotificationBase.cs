/*
 * Abstract base for INotifyPropertyChanged. OnPropertyChanged defaults to the calling member's
 * name, so a property setter can call it with no argument.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Selvilio.UEUpdaterUI
{
    public abstract class NotificationBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
