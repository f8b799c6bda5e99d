/*
 * Starts nomenclature loading as an external operation of another plugin and returns the integer
 * that operation reports.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalOperationsCallers
{
    public sealed class NomenclatureSynchronizationOperationsCaller : INomenclatureSynchronizationManager
    {
        private readonly INomenclatureSynchronizationOperationsCallerDependencies deps;

        public NomenclatureSynchronizationOperationsCaller(INomenclatureSynchronizationOperationsCallerDependencies deps)
        {
            this.deps = deps ?? throw new ArgumentNullException(nameof(deps));
        }

        public int LoadNomenclature()
        {
            // The inner CallOk sends an empty byte array and unwraps the result. The outer Execute
            // logs the call and turns call failures into user notifications and exceptions. The
            // method name serves both as the external operation name and as the log label.
            return ExternalOperationsCallerHelper.Execute(() =>
            {
                return ExternalOperationsCallerHelper.CallOk<byte[], int>(nameof(LoadNomenclature), Array.Empty<byte>());
            },
            deps.Log.Value,
            nameof(LoadNomenclature));
        }
    }
}
