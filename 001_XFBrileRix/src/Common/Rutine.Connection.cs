/*
 * The Rutine member that drops the reader link; apart from Rutine.UI.cs because it goes through
 * App, which builds only with the rest of the app.
 */
using Xamarin.Forms;

namespace XF_BrileRix.Common
{
    public static partial class Rutine
    {
        /// <summary>
        /// Disconnects the connected reader over the link in use (Wi-Fi, BLE or MQTT) and clears
        /// it, as App.StopConnectionManagers does, without starting a new scan.
        /// </summary>
        public static void DisconnectCommunicationAdapter()
        {
            ((App)Application.Current).StopConnectionManagers(false);
        }
    }
}
