/*
 * Draws a spinner of nine dots on a circle and animates it with a timer that shifts a fading alpha
 * gradient by one dot each 150 ms while the control is visible. Until nine frames are cached, each
 * tick recolours the live dot panel and renders it into a bitmap keyed by the current step. Once
 * all nine frames exist, the panel is collapsed and later ticks only swap the image source. A size
 * change clears the cache and shows the live panel again, so the frames are rebuilt at the new
 * size.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Common
{
    [TemplatePart(Name = "ItemsPanel", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "CachedImage", Type = typeof(Image))]
    public sealed class ProgressRing : Control
    {
        private readonly ObservableCollection<ProgressRingItem> items = new ObservableCollection<ProgressRingItem>();
        private readonly DispatcherTimer timer;
        private int currentStep;

        private readonly Dictionary<int, ImageSource> cachedImages = new Dictionary<int, ImageSource>();
        private FrameworkElement itemsPanel;
        private Image cachedBitmap;
        /// <summary>
        /// Computed once and shared by every instance, so the first control to render fixes the
        /// scale for all of them.
        /// </summary>
        private static DpiScale? dpi;

        static ProgressRing()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ProgressRing), new FrameworkPropertyMetadata(typeof(ProgressRing)));
        }

        public ProgressRing()
        {
            timer = new DispatcherTimer(TimeSpan.FromMilliseconds(150), DispatcherPriority.Render, (o, args) => Rotate(), Dispatcher.CurrentDispatcher);
            // The timer runs only while the control is visible, so a hidden spinner does no
            // recolouring or rendering.
            IsVisibleChanged += (o, args) => timer.IsEnabled = IsVisible;

            UpdateItems();
        }

        public ObservableCollection<ProgressRingItem> Items => items;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // A missing or wrongly typed part leaves the field null; caching and image swapping
            // are then skipped.
            itemsPanel = GetTemplateChild("ItemsPanel") as FrameworkElement;
            cachedBitmap = GetTemplateChild("CachedImage") as Image;
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // Cleared first so that later ticks render new frames at the new size instead of
            // showing bitmaps of the old size.
            ResetCache();
            UpdateColors();
        }

        private void UpdateItems()
        {
            items.Clear();

            var radius = 40d;
            var offset = 45;

            for (var i = 0; i < 9; i++)
            {
                // The nine angles are 40 degrees apart; with radius 40 around offset 45, item 0
                // sits at (85, 45) and item 2, at 80 degrees, at about (51.9, 84.4).
                var angle = i * Math.PI * 2 / 9;
                items.Add(new ProgressRingItem
                {
                    X = offset + radius * Math.Cos(angle),
                    Y = offset + radius * Math.Sin(angle)
                });
            }
        }

        private void UpdateColors()
        {
            var foreground = Foreground as SolidColorBrush;
            var color = foreground != null ? foreground.Color : Colors.DeepSkyBlue;
            var step = 255.0 / 9;

            for (var i = 0; i < 9; i++)
            {
                // The gradient turns with currentStep: at step 2, item 2 gets alpha 0 and item 1
                // (i = 8) gets the strongest alpha, (byte)(8 × 28.33) = 226.
                var position = (i + currentStep) % 9;
                items[position].Color = Color.FromArgb((byte)(i * step), color.R, color.G, color.B);
            }

            RenderToCache();
        }

        private void RenderToCache()
        {
            if (itemsPanel == null || cachedBitmap == null || itemsPanel.ActualWidth <= 0)
            {
                return;
            }

            var dpi = ProgressRing.dpi ?? (ProgressRing.dpi = VisualTreeHelper.GetDpi(this)).Value;
            // Pixel size is layout size times DPI scale, for example 90 units at scale 1.5 gives
            // 135 pixels.
            int width = (int)(itemsPanel.ActualWidth * dpi.DpiScaleX), height = (int)(itemsPanel.ActualHeight * dpi.DpiScaleY);
            if (width <= 0 || height <= 0)
            {
                return;
            }

            var bitmap = new RenderTargetBitmap(width, height, dpi.PixelsPerInchX, dpi.PixelsPerInchY, PixelFormats.Pbgra32);
            bitmap.Render(itemsPanel);

            // Keys run from 0 to 8, so rendering the same step again replaces its earlier frame.
            cachedImages[currentStep] = bitmap;

            if (cachedImages.Count == 9)
            {
                cachedBitmap.Source = bitmap;
                cachedBitmap.Visibility = Visibility.Visible;
                itemsPanel.Visibility = Visibility.Collapsed;
            }
        }

        private void ResetCache()
        {
            cachedImages.Clear();
            if (itemsPanel != null)
                itemsPanel.Visibility = Visibility.Visible;
            if (cachedBitmap != null)
                cachedBitmap.Visibility = Visibility.Collapsed;
        }

        private void Rotate()
        {
            // Until the cache is full, frames come from recolouring and rendering; after that only
            // the stored bitmap for this step is shown.
            if (cachedImages.Count < 9)
            {
                UpdateColors();
            }
            else if (cachedBitmap != null)
            {
                cachedBitmap.Source = cachedImages[currentStep];
            }

            // The step advances after the frame is chosen, so the frame drawn by UpdateColors is
            // stored under the step it was drawn for.
            currentStep = (currentStep + 1) % 9;
        }
    }

    /// <summary>
    /// Bindable state of one dot; every setter raises PropertyChanged, even when the value does not
    /// change.
    /// </summary>
    public sealed class ProgressRingItem : INotifyPropertyChanged
    {
        private Color color;
        private double x;
        private double y;

        public Color Color
        {
            get => color;
            set
            {
                color = value;
                OnPropertyChanged();
            }
        }

        public double X
        {
            get => x;
            set
            {
                x = value;
                OnPropertyChanged();
            }
        }

        public double Y
        {
            get => y;
            set
            {
                y = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
