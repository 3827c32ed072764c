/*
 * "Slide to act": a track with a thumb the user drags to the far end; the fill follows the thumb. Letting go at the
 * end raises SlideCompleted, anywhere else the thumb springs back. SliderPopup gives the three parts in XAML.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace XF_BrileRix.Controls
{
    /// <summary>
    /// A drag is read by one pan gesture on the whole view. PlaceParts lays the three parts out
    /// again whenever one of them is set or the view's size changes, and it does nothing until all
    /// three are given.
    /// </summary>
    public class SlideToActView : AbsoluteLayout
    {
        public static readonly BindableProperty ThumbProperty =
            BindableProperty.Create(nameof(Thumb), typeof(View), typeof(SlideToActView), propertyChanged: OnPartChanged);

        public static readonly BindableProperty TrackBarProperty =
            BindableProperty.Create(nameof(TrackBar), typeof(View), typeof(SlideToActView), propertyChanged: OnPartChanged);

        public static readonly BindableProperty FillBarProperty =
            BindableProperty.Create(nameof(FillBar), typeof(View), typeof(SlideToActView), propertyChanged: OnPartChanged);

        public View Thumb
        {
            get => (View)GetValue(ThumbProperty);
            set => SetValue(ThumbProperty, value);
        }

        public View TrackBar
        {
            get => (View)GetValue(TrackBarProperty);
            set => SetValue(TrackBarProperty, value);
        }

        public View FillBar
        {
            get => (View)GetValue(FillBarProperty);
            set => SetValue(FillBarProperty, value);
        }

        public event EventHandler SlideCompleted;

        /// <summary>
        /// FadeEffect is the track's opacity while a drag is going on. AnimationLength is in
        /// milliseconds, and the thumb's return takes twice that long.
        /// </summary>
        private const double FadeEffect = 0.5;
        private const uint AnimationLength = 50;

        private readonly PanGestureRecognizer _panGesture = new PanGestureRecognizer();

        public SlideToActView()
        {
            _panGesture.PanUpdated += OnPanUpdated;
            GestureRecognizers.Add(_panGesture);
            // The fill bar's height comes from Height, which is known only after layout, so the
            // parts are placed again on each size change.
            SizeChanged += (sender, e) => PlaceParts();
        }

        private static void OnPartChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((SlideToActView)bindable).PlaceParts();
        }

        private void PlaceParts()
        {
            if (Thumb == null || TrackBar == null || FillBar == null)
                return;

            // Children is cleared first, so setting a part again does not add a second copy. The
            // order track, fill, thumb puts the thumb on top.
            Children.Clear();

            SetLayoutFlags(TrackBar, AbsoluteLayoutFlags.SizeProportional);
            SetLayoutBounds(TrackBar, new Rectangle(0, 0, 1, 1));
            Children.Add(TrackBar);

            SetLayoutFlags(FillBar, AbsoluteLayoutFlags.None);
            // The fill starts with width 0 in absolute units and the full height; a drag then
            // widens it.
            SetLayoutBounds(FillBar, new Rectangle(0, 0, 0, Math.Max(Height, 0)));
            Children.Add(FillBar);

            SetLayoutFlags(Thumb, AbsoluteLayoutFlags.HeightProportional);
            // The thumb spans the full height. Its width is its WidthRequest, or fits its content
            // when none is set.
            SetLayoutBounds(Thumb, new Rectangle(0, 0, Thumb.WidthRequest > 0 ? Thumb.WidthRequest : AutoSize, 1));
            Children.Add(Thumb);
        }

        /// <summary>How far the thumb can travel: the track's width less the thumb's.</summary>
        private double Travel => Math.Max(0, Width - Math.Max(Thumb.Width, 0));

        private async void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            if (Thumb == null || TrackBar == null || FillBar == null)
                return;

            switch (e.StatusType)
            {
                case GestureStatus.Started:
                    // The fade is not awaited, so the first Running updates are not held up by it.
                    _ = TrackBar.FadeTo(FadeEffect, AnimationLength);
                    break;

                case GestureStatus.Running:
                    // The drag is clamped to 0..Travel. With a 300-wide view and a 60-wide thumb,
                    // Travel is 240: a drag of 500 stops at 240, and the fill reaches 240 + 30 =
                    // 270, the thumb's middle.
                    double x = Math.Min(Math.Max(0, e.TotalX), Travel);
                    Thumb.TranslationX = x;
                    SetLayoutBounds(FillBar, new Rectangle(0, 0, x + Math.Max(Thumb.Width, 0) / 2, Math.Max(Height, 0)));
                    break;

                case GestureStatus.Completed:
                    // Ending within 10 units of the far end counts as reaching it. The fill is
                    // emptied before SlideCompleted is raised, and the thumb slides back in either
                    // case.
                    bool atEnd = Thumb.TranslationX >= Travel - 10;
                    SetLayoutBounds(FillBar, new Rectangle(0, 0, 0, Math.Max(Height, 0)));
                    if (atEnd)
                        SlideCompleted?.Invoke(this, EventArgs.Empty);
                    await Task.WhenAll(TrackBar.FadeTo(1, AnimationLength), Thumb.TranslateTo(0, 0, AnimationLength * 2, Easing.CubicIn));
                    break;
            }
        }
    }
}
