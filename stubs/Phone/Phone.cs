// Stand-in for the Microsoft.Phone and Microsoft.Devices assemblies of Windows Phone 8: not the
// real platform, only what FlashlightXT's code and XAML use (see README.md). The phone's state
// (power source, device name, tasks shown) is set and read by PhoneStandIn.Phone.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : Page
    {
        public Microsoft.Phone.Shell.ApplicationBar ApplicationBar { get; set; }

        public event EventHandler<CancelEventArgs> BackKeyPress;

        // True when the page handled the key and the app stays.
        internal bool RaiseBackKeyPress()
        {
            CancelEventArgs e = new CancelEventArgs();
            BackKeyPress?.Invoke(this, e);
            return e.Cancel;
        }
    }

    public class PhoneApplicationFrame : ContentControl
    {
        public event EventHandler<ObscuredEventArgs> Obscured;
        public event EventHandler Unobscured;

        internal PhoneApplicationPage Page { get { return Content as PhoneApplicationPage; } }
        internal Uri Source { get; private set; }

        // Makes the page of the XAML file the uri names (its x:Class) and shows it.
        internal void Navigate(Uri uri)
        {
            Source = uri;
            Type pageType = PhoneStandIn.XamlLoader.ClassOf(Application.Current.GetType().Assembly, uri.OriginalString.TrimStart('/'));
            // Navigation here is synchronous: the page is built, shown and sent its Loaded and
            // pivot-item Loaded events before this returns, while the phone's frame navigates
            // asynchronously.
            Content = Activator.CreateInstance(pageType);
            Page.NavigatedTo(uri);
            Page.RaiseLoaded();
            foreach (Pivot pivot in Page.LoadedObjects.OfType<Pivot>())
            {
                pivot.RaiseItemEvent(pivot.SelectedItem, true);
            }
        }

        internal void RaiseObscured(bool isLocked) { Obscured?.Invoke(this, new ObscuredEventArgs(isLocked)); }
        internal void RaiseUnobscured() { Unobscured?.Invoke(this, EventArgs.Empty); }
    }

    public class ObscuredEventArgs : EventArgs
    {
        public ObscuredEventArgs(bool isLocked) { IsLocked = isLocked; }
        public bool IsLocked { get; }
    }

    [ContentProperty("Items")]
    public class Pivot : FrameworkElement
    {
        object _selectedItem;

        public List<object> Items { get; } = new List<object>();

        public bool IsLocked { get; set; }

        public object SelectedItem
        {
            get { return _selectedItem ?? Items.FirstOrDefault(); }
            set
            {
                object old = SelectedItem;
                if (old != value)
                {
                    _selectedItem = value;
                    RaiseItemEvent(old, false);
                    RaiseItemEvent(value, true);
                }
            }
        }

        public event EventHandler<PivotItemEventArgs> LoadedPivotItem;
        public event EventHandler<PivotItemEventArgs> UnloadedPivotItem;

        internal void RaiseItemEvent(object item, bool loaded)
        {
            (loaded ? LoadedPivotItem : UnloadedPivotItem)?.Invoke(this, new PivotItemEventArgs((PivotItem)item));
        }
    }

    public class PivotItem : ContentControl
    {
        public object Header { get; set; }
    }

    public class PivotItemEventArgs : EventArgs
    {
        public PivotItemEventArgs(PivotItem item) { Item = item; }
        public PivotItem Item { get; }
    }
}

namespace Microsoft.Phone.Shell
{
    public enum ApplicationBarMode { Default, Minimized }

    [ContentProperty("Buttons")]
    public class ApplicationBar
    {
        public List<object> Buttons { get; } = new List<object>();
        public List<object> MenuItems { get; } = new List<object>();
        public ApplicationBarMode Mode { get; set; }
        public bool IsVisible { get; set; } = true;
        public bool IsMenuEnabled { get; set; } = true;
        public Color ForegroundColor { get; set; }
        public double DefaultSize { get { return 72; } }
        public double MiniSize { get { return 30; } }

        public event EventHandler<ApplicationBarStateChangedEventArgs> StateChanged;

        internal void RaiseStateChanged(bool isMenuVisible)
        {
            StateChanged?.Invoke(this, new ApplicationBarStateChangedEventArgs(isMenuVisible));
        }
    }

    public class ApplicationBarIconButton
    {
        public Uri IconUri { get; set; }
        public string Text { get; set; }
        public event EventHandler Click;
        internal void RaiseClick() { Click?.Invoke(this, EventArgs.Empty); }
    }

    public class ApplicationBarMenuItem
    {
        public string Text { get; set; }
        public event EventHandler Click;
        internal void RaiseClick() { Click?.Invoke(this, EventArgs.Empty); }
    }

    public class ApplicationBarStateChangedEventArgs : EventArgs
    {
        public ApplicationBarStateChangedEventArgs(bool isMenuVisible) { IsMenuVisible = isMenuVisible; }
        public bool IsMenuVisible { get; }
    }

    public enum IdleDetectionMode { Enabled, Disabled }

    public class PhoneApplicationService
    {
        public PhoneApplicationService() { Current = this; }

        public static PhoneApplicationService Current { get; private set; }

        public IdleDetectionMode ApplicationIdleDetectionMode { get; set; }

        public event EventHandler Launching;
        public event EventHandler Activated;
        public event EventHandler Deactivated;
        public event EventHandler Closing;

        internal void Raise(string name)
        {
            EventHandler handler = name == "Launching" ? Launching : name == "Activated" ? Activated : name == "Deactivated" ? Deactivated : Closing;
            handler?.Invoke(this, EventArgs.Empty);
        }
    }

    public static class SystemTray
    {
        public static void SetProgressIndicator(DependencyObject element, ProgressIndicator value) { element.Attached["SystemTray.ProgressIndicator"] = value; }
    }

    public class ProgressIndicator : DependencyObject
    {
        public bool IsIndeterminate { get; set; }
        public bool IsVisible { get; set; }
        public string Text { get; set; }
    }
}

namespace Microsoft.Phone.Tasks
{
    public class MarketplaceReviewTask
    {
        public void Show()
        {
            // Show only records a description in PhoneStandIn.Phone.ShownTask. On a phone it opens
            // the Store's review page and the app is deactivated.
            PhoneStandIn.Phone.ShownTask = "review in the store";
        }
    }

    public class EmailComposeTask
    {
        public string To { get; set; }
        public string Subject { get; set; }

        public void Show()
        {
            // As with the review task, nothing opens and the app stays active, whereas the phone
            // would open its e-mail compose screen.
            PhoneStandIn.Phone.ShownTask = "e-mail to " + To + ", subject: " + Subject;
        }
    }
}

namespace Microsoft.Phone.Info
{
    public enum PowerSource { Battery, External }

    public static class DeviceStatus
    {
        /// <summary>
        /// Both names are fixed strings in this stub, whereas the phone reports its own device name
        /// and maker.
        /// </summary>
        public static string DeviceName { get; } = "StandInPhone";
        public static string DeviceManufacturer { get; } = "StandIn";
        public static PowerSource PowerSource { get; internal set; }
        public static event EventHandler PowerSourceChanged;

        internal static void SetPowerSource(PowerSource source)
        {
            PowerSource = source;
            PowerSourceChanged?.Invoke(null, EventArgs.Empty);
        }

        internal static void Reset()
        {
            PowerSource = PowerSource.Battery;
            PowerSourceChanged = null;
        }
    }
}

namespace Microsoft.Devices
{
    public static class CameraButtons
    {
        public static event EventHandler ShutterKeyPressed;

        internal static void PressShutter() { ShutterKeyPressed?.Invoke(null, EventArgs.Empty); }
        internal static void Reset() { ShutterKeyPressed = null; }
    }
}
