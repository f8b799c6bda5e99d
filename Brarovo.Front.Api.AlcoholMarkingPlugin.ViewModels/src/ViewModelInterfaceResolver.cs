/*
 * Maps view model types to their interface types; Register keeps the first mapping for a type and
 * silently ignores later ones, and GetInterface throws KeyNotFoundException for a type never
 * registered.
 */
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels
{
  public class ViewModelInterfaceResolver : IViewModelInterfaceResolver
  {
    private readonly IDictionary<Type, Type> viewModelToViewModelInterfaceDict =
      new Dictionary<Type, Type>();

    public void Register(Type viewModelType, Type viewModelInterfaceType)
    {
      if (!viewModelToViewModelInterfaceDict.ContainsKey(viewModelType))
      {
        viewModelToViewModelInterfaceDict[viewModelType] = viewModelInterfaceType;
      }
    }

    public Type GetInterface(Type viewModelType)
    {
      return viewModelToViewModelInterfaceDict[viewModelType];
    }
  }
}
