using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Chooser;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Chooser
{
    /// <summary>
    /// One row of a chooser: the item, the text shown for it and whether it is the selected one.
    /// </summary>
    internal sealed class ChooserItemViewModel : BindableBase, IChooserItemViewModel
    {
        private bool isSelected;

        public ChooserItemViewModel(object entity, string name)
        {
            Entity = entity;
            Name = name;
        }

        public object Entity { get; }

        public string Name { get; }

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected == value)
                {
                    return;
                }

                isSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }
    }
}
