using System.ComponentModel;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Common
{
    /// <summary>
    /// Base of the read-only view models whose values are set once (init accessors): they
    /// implement INotifyPropertyChanged for the views' bindings but never raise it.
    /// </summary>
    public abstract class ImmutableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }
    }
}
