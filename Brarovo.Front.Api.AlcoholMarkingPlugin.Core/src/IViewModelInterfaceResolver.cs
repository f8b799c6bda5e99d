/*
 * Maps view-model types to their interface types: Register records a pair and GetInterface looks
 * one up.
 */
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core
{
    public interface IViewModelInterfaceResolver
    {
        Type GetInterface(Type viewModelType);

        void Register(Type viewModelType, Type viewModelInterfaceType);
    }
}
