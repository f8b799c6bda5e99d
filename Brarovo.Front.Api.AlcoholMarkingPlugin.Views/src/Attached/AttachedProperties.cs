/*
 * Defines WPF attached properties on one static class. The five view-model properties are
 * registered with Inherits, so a value set on a container is read by the elements below it.
 * IsFocused keeps a TextBox holding keyboard focus: it hooks Loaded, LostFocus and TextChanged and
 * refocuses through the dispatcher at Background priority. UnderlineIfTrimmed and AutoTooltip
 * share OnChanged, so either one gives a TextBlock both behaviours. The TextBlock is underlined
 * when its unwrapped text is wider than its actual width, and a click shows the full text in a
 * popup that closes after three seconds. Open popups are tracked in a static dictionary keyed by
 * TextBlock, so a second click closes the popup instead of opening another.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Chooser;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.CommonMark;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Documents;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PackedBeer;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Taps;
using ITapsInfoViewModel = Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Taps.ITapsInfoViewModel;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Attached
{
    public static class AttachedProperties
    {
        // Documents info
        public static readonly DependencyProperty DocumentsInfoViewModelProperty =
            DependencyProperty.RegisterAttached
            (
                "DocumentsInfoViewModel",
                typeof(IDocumentsInfoViewModel),
                typeof(AttachedProperties),
                new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.Inherits)
            );

        /// <summary>
        /// Setting this on a container is enough; because of Inherits, descendants without a local
        /// value read the same view model through GetDocumentsInfoViewModel.
        /// </summary>
        public static void SetDocumentsInfoViewModel(DependencyObject element, IDocumentsInfoViewModel value)
        {
            element.SetValue(DocumentsInfoViewModelProperty, value);
        }

        public static IDocumentsInfoViewModel GetDocumentsInfoViewModel(DependencyObject element)
        {
            // Returns null when no ancestor has set a value, since the registered default is null.
            return (IDocumentsInfoViewModel) element.GetValue(DocumentsInfoViewModelProperty);
        }

        // Taps info
        public static readonly DependencyProperty TapsInfoViewModelProperty =
            DependencyProperty.RegisterAttached
            (
                "TapsInfoViewModel",
                typeof(ITapsInfoViewModel),
                typeof(AttachedProperties),
                new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.Inherits)
            );

        public static void SetTapsInfoViewModel(DependencyObject element, ITapsInfoViewModel value)
        {
            element.SetValue(TapsInfoViewModelProperty, value);
        }

        public static ITapsInfoViewModel GetTapsInfoViewModel(DependencyObject element)
        {
            return (ITapsInfoViewModel) element.GetValue(TapsInfoViewModelProperty);
        }

        // Chooser info
        public static readonly DependencyProperty ChooserViewModelProperty =
            DependencyProperty.RegisterAttached
            (
                "ChooserViewModel",
                typeof(IChooserViewModel),
                typeof(AttachedProperties),
                new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.Inherits)
            );

        public static void SetChooserViewModel(DependencyObject element, IChooserViewModel value)
        {
            element.SetValue(ChooserViewModelProperty, value);
        }

        public static IChooserViewModel GetChooserViewModel(DependencyObject element)
        {
            return (IChooserViewModel) element.GetValue(ChooserViewModelProperty);
        }

        // CommonMarkSalesInfo
        public static readonly DependencyProperty CommonMarkSalesInfoViewModelProperty =
            DependencyProperty.RegisterAttached
            (
                "CommonMarkSaleInfoViewModel",
                typeof(ICommonMarkSalesInfoViewModel),
                typeof(AttachedProperties),
                new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.Inherits)
            );

        /// <summary>
        /// The registered name is "CommonMarkSaleInfoViewModel", which matches these accessor names
        /// and not the field name; XAML finds the attached property through the Get/Set method
        /// names.
        /// </summary>
        public static void SetCommonMarkSaleInfoViewModel(DependencyObject element, ICommonMarkSalesInfoViewModel value)
        {
            element.SetValue(CommonMarkSalesInfoViewModelProperty, value);
        }

        public static ICommonMarkSalesInfoViewModel GetCommonMarkSaleInfoViewModel(DependencyObject element)
        {
            return (ICommonMarkSalesInfoViewModel) element.GetValue(CommonMarkSalesInfoViewModelProperty);
        }

        // PackedBeerMarkSalesInfo
        public static readonly DependencyProperty PackedBeerMarkSalesInfoViewModelProperty =
            DependencyProperty.RegisterAttached
            (
                "PackedBeerMarkSaleInfoViewModel",
                typeof(IPackedBeerMarkSalesInfoViewModel),
                typeof(AttachedProperties),
                new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.Inherits)
            );

        /// <summary>
        /// Registered as "PackedBeerMarkSaleInfoViewModel", matching these accessors; with Inherits
        /// the value flows to child elements like the others above.
        /// </summary>
        public static void SetPackedBeerMarkSaleInfoViewModel(DependencyObject element,
            IPackedBeerMarkSalesInfoViewModel value)
        {
            element.SetValue(PackedBeerMarkSalesInfoViewModelProperty, value);
        }

        public static IPackedBeerMarkSalesInfoViewModel GetPackedBeerMarkSaleInfoViewModel(DependencyObject element)
        {
            return (IPackedBeerMarkSalesInfoViewModel) element.GetValue(PackedBeerMarkSalesInfoViewModelProperty);
        }

        /// <summary>
        /// Preview handler for a TextBox losing keyboard focus. When focus moves to another element
        /// in the same window, it cancels the move so the TextBox keeps focus. If the target was a
        /// Button, it still raises that button's click.
        /// </summary>
        private static void OnPreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var textBox = (TextBox) sender;
            if (e.NewFocus == null)
            {
                return; // Window is just losing focus. Ignore.
            }

            // Shift focus away from TextBox -- BUT IGNORE IF IT'S GOING TO A DIFFERENT WINDOW!
            var oldWindow = Window.GetWindow(textBox);
            // When NewFocus is not a DependencyObject the cast gives null, and the window
            // comparison decides whether the move is cancelled.
            var newWindow = Window.GetWindow(e.NewFocus as DependencyObject);
            if (oldWindow != newWindow)
            {
                return; // Focus was lost to Popup, Tooltip, or some such thing. Ignore.
            }

            // Focus was lost to another element in this window - prevent it and put the focus back.
            e.Handled = true;

            // Fire Click event for buttons
            var button = e.NewFocus as Button;
            if (button == null)
            {
                return;
            }

            // The cancelled focus change means the button's click would be lost. The automation
            // peer's Invoke pattern raises Click programmatically instead; the null-conditional
            // call does nothing when no Invoke provider is returned.
            var bap = new ButtonAutomationPeer(button);
            var invokeProv = bap.GetPattern(PatternInterface.Invoke) as IInvokeProvider;
            invokeProv?.Invoke();
        }

        /// <summary>
        /// Only changes of the value reach OnIsFocusedChanged; the default is false, so setting
        /// true attaches the handlers and setting false detaches them.
        /// </summary>
        public static readonly DependencyProperty IsFocusedProperty =
            DependencyProperty.RegisterAttached
            (
                "IsFocused",
                typeof(bool),
                typeof(AttachedProperties),
                new PropertyMetadata(false, OnIsFocusedChanged));

        public static void SetIsFocused(DependencyObject obj, bool value)
        {
            obj.SetValue(IsFocusedProperty, value);
        }

        private static void OnIsFocusedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Non-TextBox targets accept the value but get no behaviour.
            if (!(d is TextBox tb))
            {
                return;
            }

            if ((bool) e.NewValue)
            {
                tb.Loaded += FocusTextBox;
                // LostFocus reuses FocusTextBox, so any loss of focus inside an active window is
                // followed by a deferred refocus.
                tb.LostFocus += FocusTextBox;
                tb.TextChanged += TextChanged;
            }
            else
            {
                tb.Loaded -= FocusTextBox;
                tb.LostFocus -= FocusTextBox;
                tb.TextChanged -= TextChanged;
                return;
            }

            // Focuses at once as well, because Loaded has already fired when the property is set
            // on a TextBox that is already loaded.
            tb.Focus();
            Keyboard.Focus(tb);

            return;

            // After text changes while the box lacks focus, focus is restored after pending work
            // at Background priority. If the box already has both logical and keyboard focus,
            // nothing is queued.
            void TextChanged(object _, TextChangedEventArgs __)
            {
                if (_ is not TextBox textBox)
                {
                    return;
                }

                if (textBox.IsFocused && textBox.IsKeyboardFocused)
                {
                    return;
                }

                textBox.Dispatcher.BeginInvoke(new Action(() =>
                {
                    textBox.Focus();
                    Keyboard.Focus(textBox);
                }), DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Shared handler for Loaded and LostFocus. It is skipped before the box is loaded or while
        /// its window is inactive, so it does not pull focus back while another window is active.
        /// </summary>
        internal static void FocusTextBox(object sender, RoutedEventArgs e)
        {
            var textBox = (TextBox) sender;

            if (!textBox.IsLoaded)
            {
                return;
            }

            // Comparing with false lets a null window pass: `null == false` is false, so a TextBox
            // with no Window still gets focused.
            if (Window.GetWindow(textBox)?.IsActive == false)
            {
                return;
            }

            // Deferring to Background priority lets the current focus change finish first; an
            // immediate Focus call inside LostFocus could be overridden by it.
            textBox.Dispatcher.BeginInvoke(new Action(() =>
            {
                textBox.Focus();
                Keyboard.Focus(textBox);
            }), DispatcherPriority.Background);
        }

        public static readonly DependencyProperty UnderlineIfTrimmedProperty =
            DependencyProperty.RegisterAttached(
                "UnderlineIfTrimmed",
                typeof(bool),
                typeof(AttachedProperties),
                new PropertyMetadata(false, OnChanged));

        public static void SetUnderlineIfTrimmed(DependencyObject obj, bool value)
        {
            obj.SetValue(UnderlineIfTrimmedProperty, value);
        }

        /// <summary>
        /// Registered with the same OnChanged callback as UnderlineIfTrimmed, so the click-to-popup
        /// and underline handlers are attached by whichever of the two is set first.
        /// </summary>
        public static readonly DependencyProperty AutoTooltipProperty =
            DependencyProperty.RegisterAttached(
                "AutoTooltip",
                typeof(bool),
                typeof(AttachedProperties),
                new PropertyMetadata(false, OnChanged));

        public static void SetAutoTooltip(DependencyObject element, bool value)
        {
            element.SetValue(AutoTooltipProperty, value);
        }

        public static bool GetAutoTooltip(DependencyObject element)
        {
            return (bool) element.GetValue(AutoTooltipProperty);
        }

        /// <summary>
        /// At most one entry per TextBlock: ShowTimedPopup overwrites by key, and the popup's
        /// Closed handler removes the entry.
        /// </summary>
        private static readonly Dictionary<TextBlock, (Popup, DispatcherTimer)> ActivePopups = [];

        private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not TextBlock tb)
            {
                return;
            }

            // Handlers are hooked once per label, even when both properties are set.
            var other = e.Property == AutoTooltipProperty ? UnderlineIfTrimmedProperty : AutoTooltipProperty;
            // If the other property is already true, its callback has already attached the
            // handlers, so returning here avoids a second set.
            if ((bool) tb.GetValue(other))
            {
                return;
            }

            // The first click on a trimmed label opens the popup. A click while it is tracked
            // closes it and marks the event handled, so it goes no further.
            tb.PreviewMouseLeftButtonUp += (_, args) =>
            {
                // Check if a popup already exists and close it if it's open
                if (ActivePopups.TryGetValue(tb, out var popupInfo))
                {
                    ClosePopup(tb);
                    args.Handled = true;
                    return;
                }

                // Measuring with infinite space makes DesiredSize the full unwrapped width plus
                // margins. For example, DesiredSize 220 with margins 10 and 10 gives 200; with
                // ActualWidth 150 the text is trimmed and the popup opens.
                tb.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                if (tb.ActualWidth < tb.DesiredSize.Width - tb.Margin.Left - tb.Margin.Right)
                {
                    ShowTimedPopup(tb);
                }
            };

            // Resizing can trim or untrim the text, so the underline is recomputed on every size
            // change.
            tb.SizeChanged += (_, _) => { UpdateUnderline(tb); };

            // TextBlock has no TextChanged event, so text changes are observed through the
            // property descriptor.
            EventHandler textChanged = (_, _) => { UpdateUnderline(tb); };
            var descriptor = DependencyPropertyDescriptor.FromProperty(TextBlock.TextProperty, typeof(TextBlock));
            descriptor.AddValueChanged(tb, textChanged);
            // The value-changed registration is detached on Unloaded and attached again on Loaded.
            // Removing before adding keeps the first Loaded, which follows the initial add, from
            // registering the handler twice.
            tb.Unloaded += (_, _) => { descriptor.RemoveValueChanged(tb, textChanged); };
            tb.Loaded += (_, _) =>
            {
                descriptor.RemoveValueChanged(tb, textChanged);
                descriptor.AddValueChanged(tb, textChanged);
                UpdateUnderline(tb);
            };
        }

        /// <summary>
        /// Uses the same measure-and-compare rule as the click handler: underline when the
        /// unwrapped content width, minus margins, exceeds ActualWidth, otherwise clear the
        /// decoration.
        /// </summary>
        private static void UpdateUnderline(TextBlock tb)
        {
            tb.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            tb.TextDecorations = tb.DesiredSize.Width - tb.Margin.Left - tb.Margin.Right > tb.ActualWidth
                ? TextDecorations.Underline
                : null;
        }

        private static void ShowTimedPopup(TextBlock target)
        {
            // Centred on the label and shifted 50 units up. StaysOpen false closes it on clicks
            // outside. FindResource throws when the key is missing, so the 18 fallback applies
            // only when "FontSize.Normal" exists but is not a double.
            var popup = new Popup
            {
                PlacementTarget = target,
                Placement = PlacementMode.Center,
                VerticalOffset = -50,
                AllowsTransparency = true,
                StaysOpen = false,
                PopupAnimation = PopupAnimation.Fade,
                Child = new Border
                {
                    Background = new SolidColorBrush(Color.FromRgb(45, 45, 45)),
                    Padding = new Thickness(10),
                    CornerRadius = new CornerRadius(4),
                    BorderBrush = new SolidColorBrush(Color.FromRgb(220, 227, 126)),
                    BorderThickness = new Thickness(1),
                    Child = new TextBlock
                    {
                        Text = target.Text,
                        Foreground = Brushes.White,
                        FontSize = target.FindResource("FontSize.Normal") is double fontSize
                            ? fontSize
                            : 18,
                        MaxWidth = 600,
                        TextWrapping = TextWrapping.Wrap
                    }
                }
            };

            // Close popup on click
            var border = (Border) popup.Child;
            // A click inside the popup closes it; cleanup happens in the Closed handler below.
            border.PreviewMouseDown += (s, e) => popup.IsOpen = false;

            // Create and start the timer to close the popup after 3 seconds
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
            // The tick closes through ClosePopup; the timer is stopped in Closed, so it fires at
            // most once per popup.
            timer.Tick += (s, e) => ClosePopup(target);

            // Close handler to remove reference
            popup.Closed += (s, e) =>
            {
                // Closing by outside click, inner click or timer all pass through here, so the
                // dictionary entry is dropped whichever way the popup closes.
                if (ActivePopups.ContainsKey(target))
                {
                    ActivePopups.Remove(target);
                }

                timer.Stop();
            };

            // Track the popup
            ActivePopups[target] = (popup, timer);

            popup.IsOpen = true;
            // The timer starts only after the popup is tracked and open, so its first tick always
            // finds the entry.
            timer.Start();
        }

        /// <summary>
        /// Only sets IsOpen to false; removing the entry and stopping the timer are left to the
        /// popup's Closed handler. Does nothing for a label with no tracked popup.
        /// </summary>
        private static void ClosePopup(TextBlock target)
        {
            if (ActivePopups.TryGetValue(target, out var popupInfo))
            {
                popupInfo.Item1.IsOpen = false;
            }
        }
    }
}
