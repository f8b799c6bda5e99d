/*
 * Runs the injected document-creation action once when the window loads, and again each time
 * SendDocumentCommand fires, reporting progress and outcome through Message. Both paths go through
 * StartTaskForSendDocument. It shows the wait text and sets CanSendDocument false before calling
 * the action. On success the window closes. On failure the message depends on the exception type,
 * and CanSendDocument becomes true again so the user can retry.
 */
using System;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.CommonMark;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.CommonMark
{
    /// <summary>
    /// Вьюмодель для окна с формированием документов на вывод из оборота
    /// </summary>
    public sealed class CreateOsuDocumentsViewModel : WindowViewModelBase<ICreateOsuDocumentsViewModel>, ICreateOsuDocumentsViewModel
    {
        /// <inheritdoc/>
        public override string Title { get; set; } = UIResources.DirectOsuDocumentSubmission;
        
        /// <summary>
        /// Each attempt runs this action, and the type of any exception it throws picks the message
        /// shown.
        /// </summary>
        private readonly Action createOsuDocument;

        private string message;

        private readonly string waitMassage;
        /// <inheritdoc/>
        public string Message
        {
            get => message;
            set
            {
                // The equality guard raises PropertyChanged only when the text actually changes.
                if (Equals(value, message)) return;
                message = value;
                RaisePropertyChanged(nameof(Message));
            }
        }
        private bool canSendDocument;

        /// <inheritdoc/>
        public bool CanSendDocument
        {
            get => canSendDocument;
            set
            {
                if (Equals(value, canSendDocument)) return;
                canSendDocument = value;
                RaisePropertyChanged(nameof(CanSendDocument));
            }
        }

        /// <summary>
        /// Resolved from the container on first access, and only the general catch block accesses
        /// it.
        /// </summary>
        private readonly Lazy<ILogAlcoholMarkingPlugin> log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());

        /// <summary>
        /// Конструктор
        /// </summary>
        public CreateOsuDocumentsViewModel(Action createOsuDocument, string waitMassage)
        {
            this.waitMassage = waitMassage;
            this.createOsuDocument = createOsuDocument;
            // The command and OnWindowLoaded share one path, so a manual retry behaves exactly
            // like the first automatic attempt.
            SendDocumentCommand = new Command(SendDocument);
        }

        /// <inheritdoc/>
        public override void OnWindowLoaded() => StartTaskForSendDocument();

        private void SendDocument() => StartTaskForSendDocument();
        private void StartTaskForSendDocument()
        {
            Message = waitMassage;
            // CanSendDocument stays false while the action runs and after a success; only the
            // catch blocks set it back to true.
            CanSendDocument = false;
            
            try
            {
                // Called synchronously on the caller's thread; this method does not move it
                // elsewhere.
                createOsuDocument();
                Message = UIResources.CreateOsuDocumentFinished;

                CloseBaseWindowAction();
            }
            catch (SignerException)
            {
                Message = UIResources.SignerError;
                // Each known failure type gets its own message and re-enables sending for a retry.
                CanSendDocument = true;
            }
            catch (ConfigException)
            {
                Message = UIResources.ConfigError;
                CanSendDocument = true;
            }
            catch (CallerException)
            {
                Message = UIResources.CallerError;
                CanSendDocument = true;
            }
            catch (UnauthorizedException)
            {
                Message = UIResources.UnauthorizedAccess;
                CanSendDocument = true;
            }
            catch (Exception e)
            {
                // Only this general case appends the exception text and writes to the log.
                Message = $"{UIResources.ErrorWhileOsuDocumentSending}{Environment.NewLine}{e.Message}";
                log.Value.Error("Error while OnCafeSessionClosing: " + e.ExceptionMessages());
                CanSendDocument = true;
            }
        }
        
        /// <inheritdoc/>
        public ICommand SendDocumentCommand { get; }
    }
}
