using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Common
{
    /// <summary>
    /// Base of the view models the views bind to: raises PropertyChanged for a property name.
    /// </summary>
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
