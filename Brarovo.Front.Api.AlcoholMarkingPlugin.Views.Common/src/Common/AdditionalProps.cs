/*
 * Attached properties that XAML styles and templates can hang on framework elements, buttons, rich
 * text boxes, web browsers and one behavior type. Most are plain value slots with no change
 * callback, so they only have an effect through whatever reads them. The paging properties use
 * change callbacks to subscribe a shared static Click handler when a scroll target is set and to
 * remove it when the target is cleared; at click time the handler reads the target back from the
 * clicked button. RtfText loads RTF into a RichTextBox document and logs parse failures through a
 * lazily resolved logger, BindableSource pushes a Uri into a WebBrowser, and FixScrollBarBug hands
 * its changes to a behavior's callback. Boolean setters store shared boxed values through
 * ToBoxedBool.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Behaviors;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Common
{
    /// <summary>
    /// Every getter and setter throws ArgumentNullException on a null element. The parameter type
    /// of each Get/Set pair limits which element types XAML accepts the property on, for example
    /// ButtonBase for the paging properties.
    /// </summary>
    public static class AdditionalProps
    {
        /// <summary>
        /// Typed as object with a null default, so it can hold any content, whether a string, an
        /// element or a data object. It has no callback, so setting it changes nothing unless a
        /// template binds to it.
        /// </summary>
        public static readonly DependencyProperty AdditionalContentProperty =
            DependencyProperty.RegisterAttached(
                "AdditionalContent",
                typeof(object),
                typeof(AdditionalProps),
                new PropertyMetadata(null));

        public static object GetAdditionalContent(FrameworkElement element)
        {
            if (element == null) { throw new ArgumentNullException("element"); }

            return element.GetValue(AdditionalContentProperty);
        }

        public static void SetAdditionalContent(FrameworkElement element, object value)
        {
            if (element == null) { throw new ArgumentNullException("element"); }

            element.SetValue(AdditionalContentProperty, value);
        }

        /// <summary>
        /// String slot with a null default and no callback.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.RegisterAttached(
                "Title",
                typeof(string),
                typeof(AdditionalProps),
                new PropertyMetadata(null));

        public static string GetTitle(FrameworkElement element)
        {
            if (element == null) { throw new ArgumentNullException("element"); }

            return (string) element.GetValue(TitleProperty);
        }

        public static void SetTitle(FrameworkElement element, string value)
        {
            if (element == null) { throw new ArgumentNullException("element"); }

            element.SetValue(TitleProperty, value);
        }

        /// <summary>
        /// Object slot like AdditionalContent, null by default.
        /// </summary>
        public static readonly DependencyProperty SymbolProperty =
            DependencyProperty.RegisterAttached(
                "Symbol",
                typeof(object),
                typeof(AdditionalProps),
                new PropertyMetadata(null));

        public static object GetSymbol(FrameworkElement element)
        {
            if (element == null) { throw new ArgumentNullException("element"); }

            return element.GetValue(SymbolProperty);
        }

        public static void SetSymbol(FrameworkElement element, object value)
        {
            if (element == null) { throw new ArgumentNullException("element"); }

            element.SetValue(SymbolProperty, value);
        }

        /// <summary>
        /// The default is written as 0d because WPF requires the metadata default to match the
        /// registered type exactly. An int literal 0 here would make registration throw when the
        /// class initializes.
        /// </summary>
        public static readonly DependencyProperty SymbolFontSizeProperty =
            DependencyProperty.RegisterAttached(
                "SymbolFontSize",
                typeof(double),
                typeof(AdditionalProps),
                new PropertyMetadata(0d));

        public static double GetSymbolFontSize(FrameworkElement element)
        {
            if (element == null) { throw new ArgumentNullException("element"); }

            return (double)element.GetValue(SymbolFontSizeProperty);
        }

        public static void SetSymbolFontSize(FrameworkElement element, double value)
        {
            if (element == null) { throw new ArgumentNullException("element"); }

            element.SetValue(SymbolFontSizeProperty, value);
        }
        /// <summary>
        /// Defaults to Visible, so additional content shows unless a style sets it otherwise.
        /// </summary>
        public static readonly DependencyProperty AdditionalContentVisibilityProperty =
            DependencyProperty.RegisterAttached(
                "AdditionalContentVisibility",
                typeof(Visibility),
                typeof(AdditionalProps),
                new PropertyMetadata(Visibility.Visible));

        public static Visibility GetAdditionalContentVisibility(FrameworkElement element)
        {
            if (element == null) { throw new ArgumentNullException("element"); }

            return (Visibility)element.GetValue(AdditionalContentVisibilityProperty);
        }

        public static void SetAdditionalContentVisibility(FrameworkElement element, Visibility value)
        {
            if (element == null) { throw new ArgumentNullException("element"); }

            element.SetValue(AdditionalContentVisibilityProperty, value);
        }

        /// <summary>
        /// Defaults to Center rather than the framework's usual Left alignment.
        /// </summary>
        public static readonly DependencyProperty TextAlignmentProperty =
            DependencyProperty.RegisterAttached(
                "TextAlignment",
                typeof(TextAlignment),
                typeof(AdditionalProps),
                new PropertyMetadata(TextAlignment.Center));

        public static TextAlignment GetTextAlignment(FrameworkElement element)
        {
            if (element == null) { throw new ArgumentNullException("element"); }

            return (TextAlignment)element.GetValue(TextAlignmentProperty);
        }

        public static void SetTextAlignment(FrameworkElement element, TextAlignment value)
        {
            if (element == null) { throw new ArgumentNullException("element"); }

            element.SetValue(TextAlignmentProperty, value);
        }

        /// <summary>
        /// Holds the IScrollInfo that a button pages left. The change callback adds or removes the
        /// button's Click handler, so setting this property is all the wiring a button needs.
        /// </summary>
        public static readonly DependencyProperty PageLeftForProperty =
            DependencyProperty.RegisterAttached(
                "PageLeftFor",
                typeof(IScrollInfo),
                typeof(AdditionalProps),
                new PropertyMetadata(null, OnPageLeftForChanged));

        public static IScrollInfo GetPageLeftFor(ButtonBase element)
        {
            if (element == null) throw new ArgumentNullException("element");
            return (IScrollInfo)element.GetValue(PageLeftForProperty);
        }

        public static void SetPageLeftFor(ButtonBase element, IScrollInfo value)
        {
            if (element == null) throw new ArgumentNullException("element");
            element.SetValue(PageLeftForProperty, value);
        }

        /// <summary>
        /// WPF runs this only when the value really changes. Null to A subscribes once; A to B
        /// removes and then re-adds the same static handler, so there is still exactly one
        /// subscription; A to null only removes it. Because the handler is a static method group,
        /// -= matches the delegate that += added earlier.
        /// </summary>
        private static void OnPageLeftForChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ButtonBase element = (ButtonBase)d;
            IScrollInfo oldValue = e.OldValue as IScrollInfo;
            IScrollInfo newValue = e.NewValue as IScrollInfo;

            // Removing before adding keeps the handler from being attached twice when one non-null
            // target replaces another.
            if (oldValue != null)
            {
                element.Click -= PageLeft;
            }
            if (newValue != null)
            {
                element.Click += PageLeft;
            }
        }

        /// <summary>
        /// The target is read from the sender at click time instead of being captured, which is why
        /// a single static handler can serve every button.
        /// </summary>
        private static void PageLeft(object sender, RoutedEventArgs routedEventArgs)
        {
            GetPageLeftFor((ButtonBase)sender).PageLeft();
        }

        /// <summary>
        /// Same wiring as PageLeftFor, but a click calls IScrollInfo.PageRight on the target.
        /// </summary>
        public static readonly DependencyProperty PageRightForProperty =
            DependencyProperty.RegisterAttached(
                "PageRightFor",
                typeof(IScrollInfo),
                typeof(AdditionalProps),
                new PropertyMetadata(null, OnPageRightForChanged));

        public static IScrollInfo GetPageRightFor(ButtonBase element)
        {
            if (element == null) throw new ArgumentNullException("element");
            return (IScrollInfo)element.GetValue(PageRightForProperty);
        }

        public static void SetPageRightFor(ButtonBase element, IScrollInfo value)
        {
            if (element == null) throw new ArgumentNullException("element");
            element.SetValue(PageRightForProperty, value);
        }

        /// <summary>
        /// Same subscribe and unsubscribe steps as OnPageLeftForChanged, using the PageRight
        /// handler.
        /// </summary>
        private static void OnPageRightForChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ButtonBase element = (ButtonBase)d;
            IScrollInfo oldValue = e.OldValue as IScrollInfo;
            IScrollInfo newValue = e.NewValue as IScrollInfo;

            if (oldValue != null)
            {
                element.Click -= PageRight;
            }
            if (newValue != null)
            {
                element.Click += PageRight;
            }
        }

        private static void PageRight(object sender, RoutedEventArgs routedEventArgs)
        {
            GetPageRightFor((ButtonBase)sender).PageRight();
        }

        /// <summary>
        /// Same wiring as PageLeftFor, but a click calls IScrollInfo.PageUp.
        /// </summary>
        public static readonly DependencyProperty PageUpForProperty =
            DependencyProperty.RegisterAttached(
                "PageUpFor",
                typeof(IScrollInfo),
                typeof(AdditionalProps),
                new PropertyMetadata(null, OnPageUpForChanged));

        public static IScrollInfo GetPageUpFor(ButtonBase element)
        {
            if (element == null) throw new ArgumentNullException("element");
            return (IScrollInfo)element.GetValue(PageUpForProperty);
        }

        public static void SetPageUpFor(ButtonBase element, IScrollInfo value)
        {
            if (element == null) throw new ArgumentNullException("element");
            element.SetValue(PageUpForProperty, value);
        }

        /// <summary>
        /// Same steps as OnPageLeftForChanged, using the PageUp handler.
        /// </summary>
        private static void OnPageUpForChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ButtonBase element = (ButtonBase)d;
            IScrollInfo oldValue = e.OldValue as IScrollInfo;
            IScrollInfo newValue = e.NewValue as IScrollInfo;

            if (oldValue != null)
            {
                element.Click -= PageUp;
            }
            if (newValue != null)
            {
                element.Click += PageUp;
            }
        }

        private static void PageUp(object sender, RoutedEventArgs routedEventArgs)
        {
            GetPageUpFor((ButtonBase)sender).PageUp();
        }

        /// <summary>
        /// Same wiring as PageLeftFor, but a click calls IScrollInfo.PageDown.
        /// </summary>
        public static readonly DependencyProperty PageDownForProperty =
            DependencyProperty.RegisterAttached(
                "PageDownFor",
                typeof(IScrollInfo),
                typeof(AdditionalProps),
                new PropertyMetadata(null, OnPageDownForChanged));

        public static IScrollInfo GetPageDownFor(ButtonBase element)
        {
            if (element == null) throw new ArgumentNullException("element");
            return (IScrollInfo)element.GetValue(PageDownForProperty);
        }

        public static void SetPageDownFor(ButtonBase element, IScrollInfo value)
        {
            if (element == null) throw new ArgumentNullException("element");
            element.SetValue(PageDownForProperty, value);
        }

        /// <summary>
        /// Same steps as OnPageLeftForChanged, using the PageDown handler.
        /// </summary>
        private static void OnPageDownForChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ButtonBase element = (ButtonBase)d;
            IScrollInfo oldValue = e.OldValue as IScrollInfo;
            IScrollInfo newValue = e.NewValue as IScrollInfo;

            if (oldValue != null)
            {
                element.Click -= PageDown;
            }
            if (newValue != null)
            {
                element.Click += PageDown;
            }
        }

        private static void PageDown(object sender, RoutedEventArgs routedEventArgs)
        {
            GetPageDownFor((ButtonBase)sender).PageDown();
        }

        /// <summary>
        /// Typed as ScrollViewer instead of IScrollInfo, so a click calls ScrollViewer.PageUp on
        /// the viewer itself rather than on its scroll info.
        /// </summary>
        public static readonly DependencyProperty SurfacePageUpForProperty =
            DependencyProperty.RegisterAttached(
                "SurfacePageUpFor",
                typeof(ScrollViewer),
                typeof(AdditionalProps),
                new PropertyMetadata(null, OnSurfacePageUpForChanged));

        public static ScrollViewer GetSurfacePageUpFor(ButtonBase element)
        {
            if (element == null) throw new ArgumentNullException("element");
            return (ScrollViewer)element.GetValue(SurfacePageUpForProperty);
        }

        public static void SetSurfacePageUpFor(ButtonBase element, ScrollViewer value)
        {
            if (element == null) throw new ArgumentNullException("element");
            element.SetValue(SurfacePageUpForProperty, value);
        }

        /// <summary>
        /// Follows the same remove-then-add steps as the IScrollInfo paging callbacks, keyed on a
        /// ScrollViewer value.
        /// </summary>
        private static void OnSurfacePageUpForChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ButtonBase element = (ButtonBase)d;
            ScrollViewer oldValue = e.OldValue as ScrollViewer;
            ScrollViewer newValue = e.NewValue as ScrollViewer;

            if (oldValue != null)
            {
                element.Click -= SurfacePageUp;
            }
            if (newValue != null)
            {
                element.Click += SurfacePageUp;
            }
        }

        /// <summary>
        /// Reads the viewer from the sender at click time, just as PageLeft does.
        /// </summary>
        private static void SurfacePageUp(object sender, RoutedEventArgs routedEventArgs)
        {
            GetSurfacePageUpFor((ButtonBase)sender).PageUp();
        }

        /// <summary>
        /// ScrollViewer version of the page-down button, wired like SurfacePageUpFor.
        /// </summary>
        public static readonly DependencyProperty SurfacePageDownForProperty =
            DependencyProperty.RegisterAttached(
                "SurfacePageDownFor",
                typeof(ScrollViewer),
                typeof(AdditionalProps),
                new PropertyMetadata(null, OnSurfacePageDownForChanged));

        public static ScrollViewer GetSurfacePageDownFor(ButtonBase element)
        {
            if (element == null) throw new ArgumentNullException("element");
            return (ScrollViewer)element.GetValue(SurfacePageDownForProperty);
        }

        public static void SetSurfacePageDownFor(ButtonBase element, ScrollViewer value)
        {
            if (element == null) throw new ArgumentNullException("element");
            element.SetValue(SurfacePageDownForProperty, value);
        }

        /// <summary>
        /// Same remove-then-add steps as OnSurfacePageUpForChanged.
        /// </summary>
        private static void OnSurfacePageDownForChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ButtonBase element = (ButtonBase)d;
            ScrollViewer oldValue = e.OldValue as ScrollViewer;
            ScrollViewer newValue = e.NewValue as ScrollViewer;

            if (oldValue != null)
            {
                element.Click -= SurfacePageDown;
            }
            if (newValue != null)
            {
                element.Click += SurfacePageDown;
            }
        }

        private static void SurfacePageDown(object sender, RoutedEventArgs routedEventArgs)
        {
            GetSurfacePageDownFor((ButtonBase)sender).PageDown();
        }

        /// <summary>
        /// FlowDirection slot for buttons, LeftToRight by default, with no callback.
        /// </summary>
        public static readonly DependencyProperty ArrowDirectionProperty =
            DependencyProperty.RegisterAttached(
                "ArrowDirection",
                typeof(FlowDirection),
                typeof(AdditionalProps),
                new PropertyMetadata(FlowDirection.LeftToRight));

        public static FlowDirection GetArrowDirection(ButtonBase element)
        {
            if (element == null) throw new ArgumentNullException("element");
            return (FlowDirection)element.GetValue(ArrowDirectionProperty);
        }

        public static void SetArrowDirection(ButtonBase element, FlowDirection value)
        {
            if (element == null) throw new ArgumentNullException("element");
            element.SetValue(ArrowDirectionProperty, value);
        }

        /// <summary>
        /// Bool slot for buttons, false by default, with no callback in this class.
        /// </summary>
        public static readonly DependencyProperty IgnoreLayoutTransformProperty =
            DependencyProperty.RegisterAttached(
                "IgnoreLayoutTransform",
                typeof(bool),
                typeof(AdditionalProps),
                new PropertyMetadata(false));

        public static bool GetIgnoreLayoutTransform(ButtonBase element)
        {
            if (element == null) throw new ArgumentNullException("element");
            return (bool)element.GetValue(IgnoreLayoutTransformProperty);
        }

        public static void SetIgnoreLayoutTransform(ButtonBase element, bool value)
        {
            if (element == null) throw new ArgumentNullException("element");
            // Passes a shared boxed bool instead of boxing the value again on every set.
            element.SetValue(IgnoreLayoutTransformProperty, value.ToBoxedBool());
        }

        /// <summary>
        /// Bool slot for any FrameworkElement, false by default.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.RegisterAttached(
                "IsSelected",
                typeof(bool),
                typeof(AdditionalProps),
                new PropertyMetadata(false));

        public static bool GetIsSelected(FrameworkElement element)
        {
            if (element == null) throw new ArgumentNullException("element");
            return (bool)element.GetValue(IsSelectedProperty);
        }

        public static void SetIsSelected(FrameworkElement element, bool value)
        {
            if (element == null) throw new ArgumentNullException("element");
            element.SetValue(IsSelectedProperty, value.ToBoxedBool());
        }

        /// <summary>
        /// Bool slot for buttons, false by default. It is separate from IsEnabled and has no
        /// callback here.
        /// </summary>
        public static readonly DependencyProperty IsDisabledOnUiProperty =
            DependencyProperty.RegisterAttached(
                "IsDisabledOnUi",
                typeof(bool),
                typeof(AdditionalProps),
                new PropertyMetadata(false));

        public static bool GetIsDisabledOnUi(ButtonBase element)
        {
            if (element == null) throw new ArgumentNullException("element");
            return (bool)element.GetValue(IsDisabledOnUiProperty);
        }

        public static void SetIsDisabledOnUi(ButtonBase element, bool value)
        {
            if (element == null) throw new ArgumentNullException("element");
            element.SetValue(IsDisabledOnUiProperty, value.ToBoxedBool());
        }

        /// <summary>
        /// Makes RTF content settable from a binding. The callback reloads the whole document each
        /// time the string changes.
        /// </summary>
        public static readonly DependencyProperty RtfTextProperty =
            DependencyProperty.RegisterAttached(
                "RtfText",
                typeof(string),
                typeof(AdditionalProps),
                new PropertyMetadata(null, RtfTextChanged));

        public static string GetRtfText(RichTextBox element)
        {
            if (element == null) throw new ArgumentNullException("element");
            return (string)element.GetValue(RtfTextProperty);
        }

        public static void SetRtfText(RichTextBox element, string value)
        {
            if (element == null) throw new ArgumentNullException("element");
            element.SetValue(RtfTextProperty, value);
        }

        /// <summary>
        /// Lazy defers container resolution until the first failed RTF load, so the logger service
        /// does not have to be registered when this static class initializes.
        /// </summary>
        private static readonly Lazy<ILogAlcoholMarkingPlugin> Log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());

        /// <summary>
        /// The new string is encoded as UTF-8 bytes and streamed into TextRange.Load as RTF. A null
        /// value is not skipped: it becomes an empty stream, which is loaded the same way.
        /// </summary>
        private static void RtfTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RichTextBox richTextBox = (RichTextBox)d;
            string result = e.NewValue as string;
            using (var ms = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(result ?? string.Empty)))
            {
                // The range spans the document from ContentStart to ContentEnd, so a successful
                // load replaces all existing content instead of inserting into it.
                TextRange txt = new TextRange(richTextBox.Document.ContentStart, richTextBox.Document.ContentEnd);
                try
                {
                    txt.Load(ms, DataFormats.Rtf);
                }
                catch (ArgumentException ae)
                {
                    // Only ArgumentException is caught and logged together with the raw text; any
                    // other exception from Load reaches the caller of SetValue.
                    Log.Value.Error($"Could not load data '{result}'.", ae);
                }
            }
        }

        /// <summary>
        /// Bool slot for any FrameworkElement, false by default, with no callback in this class.
        /// </summary>
        public static readonly DependencyProperty HandleOnClickProperty =
            DependencyProperty.RegisterAttached(
                "HandleOnClick",
                typeof(bool),
                typeof(AdditionalProps),
                new PropertyMetadata(false));

        public static bool GetHandleOnClick(FrameworkElement element)
        {
            if (element == null) throw new ArgumentNullException("element");
            return (bool)element.GetValue(HandleOnClickProperty);
        }

        public static void SetHandleOnClick(FrameworkElement element, bool value)
        {
            if (element == null) throw new ArgumentNullException("element");
            element.SetValue(HandleOnClickProperty, value.ToBoxedBool());
        }

        /// <summary>
        /// Holds a Transform for any FrameworkElement; null by default and not applied anywhere in
        /// this class.
        /// </summary>
        public static readonly DependencyProperty ContentTransformProperty =
            DependencyProperty.RegisterAttached(
                "ContentTransform",
                typeof(Transform),
                typeof(AdditionalProps),
                new PropertyMetadata(null));

        public static Transform GetContentTransform(FrameworkElement element)
        {
            if (element == null) throw new ArgumentNullException("element");
            return (Transform)element.GetValue(ContentTransformProperty);
        }

        public static void SetContentTransform(FrameworkElement element, Transform value)
        {
            if (element == null) throw new ArgumentNullException("element");
            element.SetValue(ContentTransformProperty, value);
        }

        /// <summary>
        /// WebBrowser.Source is a plain CLR property that cannot be a binding target, so this
        /// attached Uri property carries the binding and copies each change into it.
        /// </summary>
        public static readonly DependencyProperty BindableSourceProperty =
            DependencyProperty.RegisterAttached(
                "BindableSource",
                typeof(Uri),
                typeof(AdditionalProps),
                new PropertyMetadata(null, OnBindableSourceChanged));

        public static Uri GetBindableSource(System.Windows.Controls.WebBrowser element)
        {
            if (element == null) throw new ArgumentNullException("element");
            return (Uri)element.GetValue(BindableSourceProperty);
        }

        public static void SetBindableSource(System.Windows.Controls.WebBrowser element, Uri value)
        {
            if (element == null) throw new ArgumentNullException("element");
            element.SetValue(BindableSourceProperty, value);
        }

        private static void OnBindableSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var browser = (System.Windows.Controls.WebBrowser)d;
            // A null or cleared value sets Source to null.
            browser.Source = e.NewValue as Uri;
        }

        /// <summary>
        /// The change callback belongs to SurfaceScrollViewerFixBehavior. Its accessors take that
        /// behavior type, so the property is set on a behavior instance rather than on a control.
        /// </summary>
        public static readonly DependencyProperty FixScrollBarBugProperty =
            DependencyProperty.RegisterAttached(
                "FixScrollBarBug",
                typeof(bool),
                typeof(AdditionalProps),
                new PropertyMetadata(false, SurfaceScrollViewerFixBehavior.OnFixScrollBarBugChanged));

        public static bool GetFixScrollBarBug(SurfaceScrollViewerFixBehavior element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            return (bool)element.GetValue(FixScrollBarBugProperty);
        }

        public static void SetFixScrollBarBug(SurfaceScrollViewerFixBehavior element, bool value)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            element.SetValue(FixScrollBarBugProperty, value.ToBoxedBool());
        }

        /// <summary>
        /// Bool slot for any FrameworkElement, false by default, with no callback here.
        /// </summary>
        public static readonly DependencyProperty WrapTitleProperty =
            DependencyProperty.RegisterAttached(
                "WrapTitle",
                typeof(bool),
                typeof(AdditionalProps),
                new PropertyMetadata(false));

        public static bool GetWrapTitle(FrameworkElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            return (bool) element.GetValue(WrapTitleProperty);
        }

        public static void SetWrapTitle(FrameworkElement element, bool value)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            element.SetValue(WrapTitleProperty, value.ToBoxedBool());
        }
    }
}
