/*
 * Keeps a window's popup content, plus one remembered previous content and a marked main content,
 * and raises a change notification only when the shown content really changes. Construction
 * registers the concrete view model type against T with a resolver, either passed in or taken from
 * the shared container. GoToPreviousContent and GotoMainPopupContent both go through the
 * PopupContent setter. So each one also moves the current content into the previous slot, and each
 * does nothing when the target equals what is shown.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels
{
  public abstract class WindowViewModelBase<T> : BaseWindowViewModelBase, IWindowViewModelBase<T>
    where T : IWindowViewModelBase<T>
  {
    private object popupContent;
    private object previousPopupContent;
    private object mainPopupContent;
    
    protected WindowViewModelBase(IViewModelInterfaceResolver resolver)
    {
      resolver.Register(GetType(), typeof(T));
    }
    
    protected WindowViewModelBase() : this(ContainerService.Instance.Resolve<IViewModelInterfaceResolver>())
    {
    }

    public abstract string Title { get; set; }

    public object PopupContent
    {
      get => popupContent;
      protected set
      {
        // Content equal to the current content is ignored.
        if (AreObjectsEqual(value, popupContent))
        {
          return;
        }

        // Only one step of history is kept: calling GoToPreviousContent twice toggles between two
        // contents.
        previousPopupContent = popupContent;
        popupContent = value;

        RaisePropertyChanged(nameof(PopupContent));
      }
    }

    public void GoToPreviousContent()
    {
      PopupContent = previousPopupContent;
    }

    public bool IsPreviousMainContent()
    {
      // No previous content is taken to mean the main content.
      return previousPopupContent == null;
    }

    public void SetMainPopupContent(object content = null)
    {
      // Without an argument, snapshots the current PopupContent.
      mainPopupContent = content ?? PopupContent;
    }

    public void GotoMainPopupContent()
    {
      PopupContent = mainPopupContent;
    }
    
    /// <summary>
    /// Two references to the same object count as equal, and so do two nulls. Otherwise both must
    /// be non-null and of the same runtime type before Equals is called, so an instance of a
    /// derived type never matches an instance of its base.
    /// </summary>
    private bool AreObjectsEqual(object obj1, object obj2)
    {
      if (obj1 == obj2)
      {
        return true;
      }

      if (obj1 == null || obj2 == null)
      {
        return false;
      }

      if (obj1.GetType() != obj2.GetType())
      {
        return false;
      }

      return obj1.Equals(obj2);
    }
  }
}
