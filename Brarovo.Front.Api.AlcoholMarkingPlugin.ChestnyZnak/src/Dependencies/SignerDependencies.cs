/*
 * Default ISignerDependencies that Signer.Deps creates. It resolves the logger from the shared
 * container only when Value is first read.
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
            Log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
        }
        public Lazy<ILogAlcoholMarkingPlugin> Log { get; }
    }
}
