/*
 * Contract through which Signer obtains its lazily resolved logger.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Dependencies
{
    public interface ISignerDependencies
    {
        Lazy<ILogAlcoholMarkingPlugin> Log { get; }
    }
}
