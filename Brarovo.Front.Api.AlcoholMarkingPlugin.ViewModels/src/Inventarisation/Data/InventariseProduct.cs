/*
 * Bindable inventory row holding a product id, a name and its bottle volumes, raising change
 * notifications for the UI. TotalVolume is computed from the bottle list on each read, so the list
 * setter announces it too.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Inventarisation.Data
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Interfaces.Inventarisation.Data;
    using Common;

    public class InventariseProduct : BindableBase, IInventariseProduct
    {
        private Guid id;
        
        private string name;
        
        private List<IInventariseBottleVolume> bottleVolumes;

        /// <summary>
        /// Guid
        /// </summary>
        public Guid Id
        {
            get { return id; }
            set
            {
                // Equal values return early, so bindings are not notified when nothing changed.
                if (id == value)
                    return;

                id = value;
                RaisePropertyChanged(nameof(Id));
            }
        }

        /// <summary>
        /// Наименования
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                if(name == value)
                    return;

                name = value;
                RaisePropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// Общий объем продукта
        /// </summary>
        public int TotalVolume => BottleVolumes?.Sum(x => x.Volume ?? 0) ?? 0;

        /// <summary>
        /// Объемы
        /// </summary>
        public List<IInventariseBottleVolume> BottleVolumes
        {
            get { return bottleVolumes; }
            set
            {
                // Lists are compared by reference, so reassigning the same instance raises
                // nothing, and edits inside the list bypass this setter.
                if(bottleVolumes == value)
                    return;

                bottleVolumes = value;
                RaisePropertyChanged(nameof(BottleVolumes));
                // TotalVolume has no setter, so it is announced here. For example, bottles of 500,
                // null and 250 give 750, because a null volume counts as zero; a null list gives
                // 0.
                RaisePropertyChanged(nameof(TotalVolume));
            }
        }
    }
}
