// Part of the host stand-in (Brarovo.Front.Api): the terminal's popups, answered by the host program.
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.Data.View;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.Host
{
    /// <summary>
    /// The answer to each popup, given by the host program (console input, a test's script).
    /// Answers: ShowOkCancelPopup, ShowYesNoPopup: bool; ShowChooserPopup: the chosen item's index
    /// (int) or text (string); ShowKeyboard: string; ShowExtendedKeyboardDialog: string (typed) or
    /// an IInputDialogResult (e.g. BarcodeInputDialogResult); ShowInputDialog: int. Null dismisses
    /// the popup. ShowErrorPopup and ShowOkPopup are asked too; their answer is not used.
    /// </summary>
    public interface IPopupAnswers
    {
        object Answer(HostRecord popup);
    }

    /// <summary>
    /// Answers popups from a queue, in order; a popup that needs an answer when the queue is
    /// empty is dismissed. Error and ok popups take nothing from the queue.
    /// </summary>
    public sealed class ScriptedAnswers : IPopupAnswers
    {
        private readonly Queue<object> answers = new Queue<object>();

        public ScriptedAnswers(params object[] answers) => Add(answers);

        public void Add(params object[] more)
        {
            lock (answers)
                foreach (var answer in more)
                    answers.Enqueue(answer);
        }

        public object Answer(HostRecord popup)
        {
            if (popup.Kind == nameof(IViewManager.ShowErrorPopup) || popup.Kind == nameof(IViewManager.ShowOkPopup))
                return null;
            lock (answers)
                return answers.Count > 0 ? answers.Dequeue() : null;
        }
    }

    /// <summary>
    /// Records every popup shown (Popups) and asks Answers for the user's answer.
    /// </summary>
    public sealed class HostViewManager : IViewManager
    {
        private readonly List<HostRecord> popups = new List<HostRecord>();

        public IPopupAnswers Answers { get; set; } = new ScriptedAnswers();

        public IReadOnlyList<HostRecord> Popups
        {
            get { lock (popups) return popups.ToList(); }
        }

        public void ShowErrorPopup(string message, string title = null) => Ask(nameof(ShowErrorPopup), title, message);

        public void ShowOkPopup(string title, string message, string okButtonText = null) => Ask(nameof(ShowOkPopup), title, message);

        public bool ShowOkCancelPopup(string title, string message) => Ask(nameof(ShowOkCancelPopup), title, message) as bool? ?? false;

        public bool ShowYesNoPopup(string title, string message, string yesButtonText = null, string noButtonText = null) =>
            Ask(nameof(ShowYesNoPopup), title, message) as bool? ?? false;

        public T ShowChooserPopup<T>(string title, IEnumerable<T> items, Func<T, string> textGetter, T selectedItem, ButtonWidth buttonWidth = ButtonWidth.Single)
        {
            var list = items.ToList();
            var index = ShowChooserPopup(title, list.Select(textGetter), list.IndexOf(selectedItem), buttonWidth);
            return index < 0 ? default : list[index];
        }

        public int ShowChooserPopup(string title, IEnumerable<string> items, int selectedIndex, ButtonWidth buttonWidth = ButtonWidth.Single)
        {
            var texts = items.ToList();
            var answer = Ask(nameof(ShowChooserPopup), title, selectedIndex < 0 ? null : texts[selectedIndex], texts);
            var index = answer is string text ? texts.IndexOf(text) : answer as int? ?? -1;
            return index < texts.Count ? index : -1;
        }

        public string ShowKeyboard(string title, string initialText = null, bool isMultiline = false, int maxLength = int.MaxValue,
            bool isPassword = false, bool capitalize = false, string okButtonText = null, string cancelButtonText = null) =>
            Ask(nameof(ShowKeyboard), title, initialText) as string;

        public IInputDialogResult ShowExtendedKeyboardDialog(string title, string initialText = "", bool capitalize = true, int maxLength = int.MaxValue,
            bool isMultiline = false, bool isPassword = false, bool onlyDigits = false, bool enableBarcode = false,
            string okButtonText = null, string cancelButtonText = null)
        {
            var answer = Ask(nameof(ShowExtendedKeyboardDialog), title, initialText);
            return answer is string text ? new StringInputDialogResult(text) : answer as IInputDialogResult;
        }

        public IInputDialogResult ShowInputDialog(string title, InputDialogTypes textInputType, int? value) =>
            Ask(nameof(ShowInputDialog), title, value?.ToString()) is int number ? new NumberInputDialogResult(number) : null;

        private object Ask(string kind, string title, string message, IReadOnlyList<string> items = null)
        {
            var popup = new HostRecord(kind, title, message, items);
            lock (popups) popups.Add(popup);
            return Answers.Answer(popup);
        }
    }
}
