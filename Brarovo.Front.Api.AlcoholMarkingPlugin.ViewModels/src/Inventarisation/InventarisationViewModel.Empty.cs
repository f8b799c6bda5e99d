#nullable disable

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Inventarisation
{
    public sealed partial class InventarisationViewModel
    {
    }
}
