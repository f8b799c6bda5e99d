/*
 * Gives the signer a logger that is resolved from the shared container the first time Log.Value is
 * read.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Dependencies
{
    public class SignerDependencies : ISignerDependencies
    {
        public SignerDependencies()
        {
            // If the container lookup throws, the Lazy keeps that exception and throws it again on
            // each later read.
            Log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
        }

        public Lazy<ILogAlcoholMarkingPlugin> Log { get; }
    }
}
