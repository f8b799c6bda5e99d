/*
 * Edits a text value in a window and reports it through the close callback: saving passes the
 * current Input and closing passes null, so the caller can tell a cancel from an empty entry.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces;
using System;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels
{
  public sealed class KeyboardViewModel : WindowViewModelBase<IKeyboardViewModel>, IKeyboardViewModel
  {
    private string input;
    
    public KeyboardViewModel(Action<string> closeAction, string defaultValue = "", string title = null)
    {
      CloseAction = closeAction;
      Input = defaultValue;
      Title = title ?? UIResources.Input;
      
      SaveChangesCommand = new Command(SaveChanges);
      CloseCommand = new Command(() => closeAction(null));
    }
    
    public Action<string> CloseAction { get; set; }
    
    public sealed override string Title { get; set; }

    public string Result { get; set; }

    public string Input
    {
      get => input;
      set
      {
        // Equals compares the strings by value, so setting the same text again, or null over null,
        // raises no PropertyChanged.
        if (Equals(value, input))
        {
          return;
        }
        
        input = value;
        RaisePropertyChanged(nameof(Input));
      }
    }

    public ICommand SaveChangesCommand { get; }
    
    public ICommand CloseCommand { get; }
    
    private void SaveChanges()
    {
      // Result is stored before the callback runs, so it already holds the saved text if the
      // callback reads this view model back.
      Result = Input;
      CloseAction(Result);
    }
  }
}
