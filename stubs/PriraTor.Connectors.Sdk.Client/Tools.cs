// Stand-in for the connector SDK's client tools (PriraTor.Connectors.Sdk.Client.Tools): shows a connector's
// WPF window as a dialog of the scanning client.
using System;
using System.Windows;
using System.Windows.Interop;

namespace PriraTor.Connectors.Sdk.Client.Tools
{
    public enum WindowStartupLocation
    {
        Manual,
        CenterScreen,
        CenterOwner,
    }

    public static class DialogHelper
    {
        public static bool? ShowDialog(IContext context, Window window, ISetting form_position, IntPtr owner_window,
            WindowStartupLocation startup_location, Rect bounds, double? width, double? height)
        {
            window.WindowStartupLocation = (System.Windows.WindowStartupLocation)startup_location;
            new WindowInteropHelper(window).Owner = owner_window;

            window.Width = width ?? window.Width;
            window.Height = height ?? window.Height;

            return window.ShowDialog();
        }
    }
}
