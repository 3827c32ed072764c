/*
 * Android custom renderers that adjust the native controls behind Xamarin.Forms TimePicker, Slider
 * and Entry. Each one lets the base renderer create the native Control in OnElementChanged and
 * then edits it. The slider also repositions its thumb and track on every layout pass. The entry
 * renderer chooses a numeric keyboard from CustomEntry properties and tints the underline and
 * cursor. When the cursor API call fails, it falls back to writing a TextView field through JNI
 * and reports failures to App Center Crashes.
 */
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Microsoft.AppCenter.Analytics;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using XF_BrileRix;
using XF_BrileRix.Droid;
using Application = Android.App.Application;

internal class CustomTimePickerRenderer : TimePickerRenderer
{
    public CustomTimePickerRenderer(Context context) : base(context)
    {
    }

    protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.TimePicker> e)
    {
        base.OnElementChanged(e);
        var nativeTimePicker = Control;

    }
}



internal class CustomSliderRenderer : SliderRenderer
{
    public CustomSliderRenderer(Context context) : base(context)
    {
    }
    protected override void OnElementChanged(ElementChangedEventArgs<Slider> e)
    {
        base.OnElementChanged(e);

        // Padding is removed only on first attachment, when there is no old element, and not when
        // one element replaces another.
        if (e.OldElement == null && e.NewElement != null)
        {
            this.Control.SetPadding(0, 0, 0, 0);

             var tt = this.Control;

        }
    }

    protected override void OnLayout(bool changed, int l, int t, int r, int b)
    {
        base.OnLayout(changed, l, t, r, b);

        // Runs after base.OnLayout on each layout pass, so these bounds replace whatever the base
        // layout set; Control can still be null before the native seek bar exists.
        if ((int)global::Android.OS.Build.VERSION.SdkInt >= 16)
        {
            if (this.Control != null)
            {
                var seekBar = this.Control;
                // The thumb gets bounds from (-1, 50) to (1, 60), a box 2 pixels wide and 10 high.
                var thumb = seekBar.Thumb;

               // change size of the slider
                thumb.SetBounds(-1, 50, 1, 60);

                   // Alpha ranges from 0 to 255, so 230 leaves the thumb slightly translucent.
                   thumb.Alpha = 230;

                // The track becomes a strip as wide as the seek bar, with top 58 - 5 = 53 and
                // bottom 53 + 4 = 57, so it is 4 pixels high.
                var progressd = seekBar.ProgressDrawable;

                // Change the track bounds              
                progressd.SetBounds(0, (58 - 5), seekBar.Width, 4 + (58 - 5));
                
            }
        }
    }



    /// <summary>
    /// Scales a dp value by the display density; for example, at density 2.0, 10 dp becomes 20 px.
    /// </summary>
    public static float ConvertDpToPixels(Android.Content.Context context, float dipValue)
    {
        var metrics = context.Resources.DisplayMetrics;
        return Android.Util.TypedValue.ApplyDimension(Android.Util.ComplexUnitType.Dip, dipValue, metrics);
    }



}



internal class CustomEntryRenderer : EntryRenderer
{
    public CustomEntryRenderer(Context context) : base(context)
    {
    }

    protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
    {
        base.OnElementChanged(e);

        if (base.Control != null)
        {
            // The element must be a CustomEntry, because this direct cast throws for any other
            // Entry type.
            var view = (CustomEntry)e.NewElement;


            if (view != null)
            {
                if (view.IsNumeric)
                {
                    this.Control.InputType = global::Android.Text.InputTypes.ClassNumber;
                }
            }

            // Checked after IsNumeric, so when both flags are set the signed-decimal input type
            // replaces the plain number type.
            if (view != null)
            {
                if (view.NegativeValuesNumeric)
                {
                    this.Control.InputType = global::Android.Text.InputTypes.ClassNumber | global::Android.Text.InputTypes.NumberFlagDecimal | global::Android.Text.InputTypes.NumberFlagSigned;
                }
            }

            // Looks up the drawable id by name at runtime and gets 0 if no such resource exists;
            // only the JNI fallback below uses this id.
            var cursorDrawable = Context.Resources.GetIdentifier(
                "cursor_drawable_red", "drawable", Context.PackageName);

            //Entry Line (Android: Background Color)
            int[][] states = new int[][] {
              new int[] { global::Android.Resource.Attribute.StateEnabled } // enabled
        };

            int[] colors = new int[] {
               Xamarin.Forms.Color.FromHex("#025cec").ToAndroid()
        };

            // Maps only the enabled state, to the color parsed from the hex string.
            var myList = new global::Android.Content.Res.ColorStateList(states, colors);

            try
            {
                this.Control.BackgroundTintList = myList;
            }
            catch (Exception ex)
            {
            }


            // If the direct API call throws, the catch writes the TextView's mCursorDrawableRes
            // field through JNI instead.
            try
            {
                //Cursor ( Android: Text Cursor Color)
                Control.SetTextCursorDrawable(Resource.Drawable.DrwbleEntryCursorRed);
            }
            catch (Exception ex)
            {
                try
                {
                    var fieldID = Android.Runtime.JNIEnv.GetFieldID(Android.Runtime.JNIEnv.FindClass(typeof(TextView)), "mCursorDrawableRes", "I");
                    Android.Runtime.JNIEnv.SetField(Control.Handle, fieldID, cursorDrawable);
                }
                catch (Exception exc)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(exc);
                }

                // The first error is reported even when the JNI fallback succeeds; a fallback
                // failure is reported as well, before it.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }


        }
    }
}
