using System.Collections.Generic;
using Brarovo.Front.Api.Data.DataTransferObjects;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core
{
    /// <summary>
    /// The host's nomenclature of products that take part in alcohol marking.
    /// </summary>
    public interface INomenclatureService
    {
        IReadOnlyCollection<AlcoholMarkingProduct> GetAlcoholMarkingPluginNomenclature();
    }
}
