/*
 * Supplies a signer behind Lazy, so creating it waits until Value is first read.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Helpers;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Dependencies
{
    public interface IConfigExtensionsDependencies
    {
        Lazy<ISigner> Signer { get; }
    }
}
