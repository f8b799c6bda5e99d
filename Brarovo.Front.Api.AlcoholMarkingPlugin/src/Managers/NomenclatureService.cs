/*
 * Returns the alcohol marking plugin nomenclature by delegating to the internal operation service.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Managers
{
    using System.Collections.Generic;

    using Core;

    using Brarovo.Front.Api.Data.DataTransferObjects;
    using Brarovo.Front.Api.Extensions;

    /// <inheritdoc />
    public class NomenclatureService : INomenclatureService
    {
        /// <inheritdoc />
        public IReadOnlyCollection<AlcoholMarkingProduct> GetAlcoholMarkingPluginNomenclature()
        {
            // Resolved from the plugin context on each call; the class keeps no state of its own.
            var operationService = PluginContext.Services.GetService<IOperationServiceInternal>();

            return operationService.GetAlcoholMarkingPluginNomenclature();
        }
    }
}
