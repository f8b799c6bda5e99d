/*
 * Starts nomenclature loading through the external LoadNomenclature operation and returns the int
 * it reports.
 */
#region Imports

using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;

#endregion

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalOperationsCallers
{
    public sealed class NomenclatureSynchronizationOperationsCaller : INomenclatureSynchronizationManager
    {
        #region Implementation of INomenclatureSynchronizationManager

        public int LoadNomenclature()
        {
            return ExternalOperationsCallerHelper.Execute(() =>
            {
                // The operation takes no input, so an empty byte array is sent as the request.
                // CallOk checks for success, and Execute maps call failures to
                // ExternalCallException.
                return ExternalOperationsCallerHelper.CallOk<byte[], int>("LoadNomenclature", System.Array.Empty<byte>());
            });
        }

        #endregion
    }
}
