/*
 * Extension methods that make a Label, Image or any View respond to taps. Each attaches a
 * TapGestureRecognizer, either wrapping an Action in a Command or using a given Command and
 * parameter.
 */
using System;
using Xamarin.Forms;

namespace XF_BrileRix
{
    public static class ControlExtensions
    {
        /// <summary>
        /// Each call adds one more recognizer, so calling this twice on one control runs the action
        /// twice per tap.
        /// </summary>
        static internal void AddTap(this Label label, Action action)
        {
            label.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(action),
            });
        }

        static internal void AddTap(this Image image, Action action)
        {
            image.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(action),
            });
        }

        static internal void AddTap(this View view, Action action)
        {
            view.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(action),
            });
        }


        /// <summary>
        /// commandParameter is handed to the command on every tap and is null when left out.
        /// </summary>
        static internal void AddTap(this View view, Command command, object commandParameter = null)
        {
            view.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = command,
                CommandParameter = commandParameter,
            });
        }

    }

    /// <summary>
    /// Carries a Cancel flag that an event handler can set.
    /// </summary>
    public class CustomToolbarEventArgs: EventArgs
    {
        public bool Cancel { get; set; }
    }
}
