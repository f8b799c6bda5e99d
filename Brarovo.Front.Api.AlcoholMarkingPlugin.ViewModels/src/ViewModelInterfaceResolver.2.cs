/*
 * Maps concrete view model types to their interfaces. Register keeps the first mapping for a type
 * and ignores later ones, and GetInterface throws KeyNotFoundException for a type that was never
 * registered.
 */
using System;
using System.Collections.Generic;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels
{
   public class ViewModelInterfaceResolver : Core.IViewModelInterfaceResolver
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
