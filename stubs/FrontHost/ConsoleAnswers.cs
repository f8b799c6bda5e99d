// The host program stand-in (FrontHost): the cashier's answers to the plug-in's popups, typed on the console.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Brarovo.Front.Api.Data.View;
using Brarovo.Front.Api.Host;
using Brarovo.Front.Api.UI;

namespace FrontHost
{
    /// <summary>
    /// Prints each popup and answers it with the next queued answer (command "answer"); with none
    /// queued, a popup shown while a command runs reads its answer from the next input line, and
    /// one shown from the plug-in's own threads is dismissed. Answers: chooser: index or item text;
    /// ok/cancel and yes/no: y|yes|ok|true, anything else is no; keyboard: the text;
    /// extended keyboard: the text, or barcode:CODE for a scanned code; number input: an integer;
    /// an empty answer or "-" dismisses the popup.
    /// </summary>
    internal sealed class ConsoleAnswers : IPopupAnswers
    {
        private readonly Queue<string> queued = new Queue<string>();
        private readonly int commandThread = Thread.CurrentThread.ManagedThreadId;
        private readonly Func<string> readLine;

        public ConsoleAnswers(Func<string> readLine) => this.readLine = readLine;

        public void Add(string answer)
        {
            lock (queued) queued.Enqueue(answer);
        }

        public object Answer(HostRecord popup)
        {
            var items = popup.Data as IReadOnlyList<string>;
            Console.WriteLine($"[popup {popup.Kind}] {popup.Title}: {popup.Text}" + (items == null ? "" : " | " + string.Join(" | ", items.Select((t, i) => $"{i}) {t}"))));
            if (popup.Kind == nameof(IViewManager.ShowErrorPopup) || popup.Kind == nameof(IViewManager.ShowOkPopup))
                return null;
            string answer;
            lock (queued) answer = queued.Count > 0 ? queued.Dequeue() : null;
            if (answer == null && Thread.CurrentThread.ManagedThreadId == commandThread)
            {
                if (!Console.IsInputRedirected)
                    Console.Write("answer> ");
                answer = readLine();
            }

            Console.WriteLine("  answered: " + (string.IsNullOrEmpty(answer) || answer == "-" ? "(dismissed)" : answer));
            return string.IsNullOrEmpty(answer) || answer == "-" ? null : Parse(popup.Kind, answer);
        }

        private static object Parse(string kind, string answer)
        {
            switch (kind)
            {
                case nameof(IViewManager.ShowOkCancelPopup):
                case nameof(IViewManager.ShowYesNoPopup):
                    return new[] { "y", "yes", "ok", "true" }.Contains(answer.ToLowerInvariant());
                case nameof(IViewManager.ShowChooserPopup):
                    return int.TryParse(answer, out var index) ? index : (object)answer;
                case nameof(IViewManager.ShowInputDialog):
                    return int.TryParse(answer, out var number) ? number : (object)null;
                case nameof(IViewManager.ShowExtendedKeyboardDialog):
                    return answer.StartsWith("barcode:") ? new BarcodeInputDialogResult(answer.Substring(8)) : (object)answer;
                default:
                    return answer;
            }
        }
    }
}
