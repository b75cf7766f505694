// Part of the Windows Phone stand-in (see README.md): the phone itself. It launches the app as the
// phone does (App, RootFrame, the manifest's DefaultTask page) and plays the user's input and the
// device's events; the host program and the tests drive the app through it. Each input is followed
// by the UI thread's due work.
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Devices;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Info;
using Microsoft.Phone.Shell;
using Windows.Phone.Devices.Power;
using Windows.Phone.Media.Capture;

namespace PhoneStandIn
{
    public sealed class Phone
    {
        bool _fClosed;

        Phone(Application app)
        {
            App = app;
        }

        // What the last task shown (store review, e-mail) would have opened.
        public static string ShownTask { get; internal set; }

        public Application App { get; }
        public PhoneApplicationFrame Frame { get { return (PhoneApplicationFrame)App.RootVisual; } }
        public PhoneApplicationPage Page { get { return Frame.Page; } }
        public bool Ended { get { return _fClosed || App.Terminated; } }

        // The camera the app holds open, or null.
        public AudioVideoCaptureDevice Camera { get { return AudioVideoCaptureDevice.LastOpened?.IsOpen == true ? AudioVideoCaptureDevice.LastOpened : null; } }
        public bool IsTorchLit { get { return Camera?.IsTorchLit == true; } }

        public Pivot Pivot { get { return Page.LoadedObjects.OfType<Pivot>().First(); } }

        public static Phone Launch(Assembly appAssembly, string storageFolder, bool hasFlash = true, double cameraOpenSeconds = 0)
        {
            IsolatedStorageSettings.Reset(storageFolder);
            Dispatcher.Main = new Dispatcher();
            AudioVideoCaptureDevice.HasFlash = hasFlash;
            AudioVideoCaptureDevice.OpenDelay = TimeSpan.FromSeconds(cameraOpenSeconds);
            AudioVideoCaptureDevice.LastOpened = null;
            DeviceStatus.Reset();
            CameraButtons.Reset();
            Battery.Reset();
            ShownTask = null;

            Type appType = appAssembly.GetTypes().Single(t => t.IsSubclassOf(typeof(Application)));
            Phone phone = new Phone((Application)Activator.CreateInstance(appType));
            PhoneApplicationService.Current.Raise("Launching");
            XDocument manifest = XDocument.Load(Application.GetResourceStream(new Uri("WMAppManifest.xml", UriKind.Relative)).Stream);
            string page = (string)manifest.Descendants("DefaultTask").Single().Attribute("NavigationPage");
            phone.Frame.Navigate(new Uri("/" + page, UriKind.Relative));
            phone.Run();
            return phone;
        }

        // Runs the UI thread's work that is due.
        public void Run()
        {
            while (!Ended && Dispatcher.Main.RunOne())
            {
            }
        }

        public void Wait(double seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            do
            {
                Run();
                Thread.Sleep(10);
            }
            while (DateTime.Now < end);
            Run();
        }

        void Input(Action action)
        {
            if (!Ended)
            {
                action();
                Run();
            }
        }

        // A named element, or a button by its content.
        public T Find<T>(string nameOrContent) where T : class
        {
            return Page.FindName(nameOrContent) as T ?? Page.LoadedObjects.OfType<ContentControl>().FirstOrDefault(c => c.Content as string == nameOrContent) as T;
        }

        // Whether the user can reach the element: it and its parents are visible (and hit-testable,
        // for touches), and a pivot item is the selected one.
        static bool IsShown(FrameworkElement element, bool fTouch)
        {
            for (FrameworkElement e = element; e != null; e = e.Parent)
            {
                if (e.Visibility != Visibility.Visible || (fTouch && !e.IsHitTestVisible) || (e.Parent is Pivot p && p.SelectedItem != e))
                {
                    return false;
                }
            }
            return true;
        }

        // A button is clicked and a check box toggled while enabled; anything else is touched in
        // its centre.
        public void Tap(string nameOrContent)
        {
            FrameworkElement element = Find<FrameworkElement>(nameOrContent) ?? throw new ArgumentException("No element " + nameOrContent);
            if (!(element is Control control))
            {
                Press(element, element.ActualWidth / 2, element.ActualHeight / 2, 0, 0);
            }
            else if (IsShown(control, false) && control.IsEnabled)
            {
                Input(() =>
                {
                    if (control is CheckBox box)
                    {
                        box.IsChecked = box.IsChecked != true;
                    }
                    else
                    {
                        ((Button)control).RaiseClick();
                    }
                });
            }
        }

        public void Touch(string name, double x, double y)
        {
            Drag(name, x, y, 0, 0);
        }

        public void Drag(string name, double x, double y, double dx, double dy)
        {
            Press(Find<FrameworkElement>(name) ?? throw new ArgumentException("No element " + name), x, y, dx, dy);
        }

        // Press at (x, y), move by (dx, dy) if either is not 0, and lift.
        void Press(FrameworkElement element, double x, double y, double dx, double dy)
        {
            if (IsShown(element, true))
            {
                Input(() =>
                {
                    element.RaiseManipulation(new Point(x, y), null, false);
                    if (dx != 0 || dy != 0)
                    {
                        element.RaiseManipulation(new Point(x + dx, y + dy), new Point(dx, dy), false);
                    }
                    element.RaiseManipulation(new Point(x + dx, y + dy), null, true);
                });
            }
        }

        ApplicationBar ShownAppBar { get { return Page.ApplicationBar != null && Page.ApplicationBar.IsVisible ? Page.ApplicationBar : null; } }

        // Opens the app bar's menu and chooses the item; false if there is no such item to choose.
        public bool ChooseMenuItem(string text)
        {
            ApplicationBar bar = ShownAppBar;
            ApplicationBarMenuItem item = bar != null && bar.IsMenuEnabled ? bar.MenuItems.Cast<ApplicationBarMenuItem>().FirstOrDefault(m => m.Text == text) : null;
            if (item != null)
            {
                Input(() => bar.RaiseStateChanged(true));
                Input(() =>
                {
                    bar.RaiseStateChanged(false);
                    item.RaiseClick();
                });
            }
            return item != null;
        }

        public bool PressAppBarButton(string text)
        {
            ApplicationBarIconButton button = ShownAppBar?.Buttons.Cast<ApplicationBarIconButton>().FirstOrDefault(b => b.Text == text);
            if (button != null)
            {
                Input(button.RaiseClick);
            }
            return button != null;
        }

        // Moves the pivot to its next item, unless it is locked.
        public void Swipe()
        {
            Pivot pivot = Pivot;
            if (!pivot.IsLocked && IsShown(pivot, true))
            {
                Input(() => pivot.SelectedItem = pivot.Items[(pivot.Items.IndexOf(pivot.SelectedItem) + 1) % pivot.Items.Count]);
            }
        }

        // The hardware Back key: if the page does not handle it, the app closes. With fRun false
        // the UI thread's queued work does not run after it.
        public void Back(bool fRun = true)
        {
            if (!Ended && !Page.RaiseBackKeyPress())
            {
                Page.NavigatedFrom(Frame.Source);
                PhoneApplicationService.Current.Raise("Closing");
                _fClosed = true;
            }
            if (fRun)
            {
                Run();
            }
        }

        // The Start key: the app is left, and may be returned to.
        public void Leave()
        {
            Input(() =>
            {
                Page.NavigatedFrom(Frame.Source);
                PhoneApplicationService.Current.Raise("Deactivated");
            });
        }

        public void Return()
        {
            Input(() =>
            {
                PhoneApplicationService.Current.Raise("Activated");
                Page.NavigatedTo(Frame.Source);
            });
        }

        public void Lock() { Input(() => Frame.RaiseObscured(true)); }
        public void Unlock() { Input(Frame.RaiseUnobscured); }
        public void PressShutter() { Input(CameraButtons.PressShutter); }
        public void SetBattery(int percent) { Input(() => Battery.GetDefault().SetRemainingChargePercent(percent)); }
        public void SetCharger(bool fPluggedIn) { Input(() => DeviceStatus.SetPowerSource(fPluggedIn ? PowerSource.External : PowerSource.Battery)); }

        // One line: the pivot item, the app bar, the torch, what is shown over the pivot.
        public string Describe()
        {
            if (Ended)
            {
                return "the app has ended";
            }
            ApplicationBar bar = Page.ApplicationBar;
            string appBar = bar == null ? "none" : string.Concat(bar.IsVisible ? "" : "hidden ", string.Concat(bar.Buttons.Cast<ApplicationBarIconButton>().Select(b => "[" + b.Text + "] ")),
                "menu: ", string.Join(", ", bar.MenuItems.Cast<ApplicationBarMenuItem>().Select(m => m.Text)), bar.Mode == ApplicationBarMode.Minimized ? " (minimized)" : "");
            ProgressIndicator progress = Page.Attached["SystemTray.ProgressIndicator"] as ProgressIndicator;
            IEnumerable<string> shown = ((Panel)Page.Content).Children.OfType<FrameworkElement>().Where(e => e.Visibility == Visibility.Visible && !(e is Pivot)).Select(e => e.Name);
            return "pivot: " + ((PivotItem)Pivot.SelectedItem).Header + (Pivot.IsLocked ? " (locked)" : "")
                + " | app bar: " + appBar
                + " | torch: " + (IsTorchLit ? "on" : "off")
                + " | camera: " + (Camera == null ? "closed" : "open " + Camera.CaptureResolution.Width + "x" + Camera.CaptureResolution.Height)
                + (progress != null && progress.IsVisible ? " | progress shown" : "")
                + " | shown: " + string.Join(", ", shown)
                + (ShownTask == null ? "" : " | task: " + ShownTask);
        }

        static readonly string[] DescribedProperties = { "Visibility", "Text", "Content", "IsChecked", "IsEnabled", "IsHitTestVisible", "Opacity", "Fill", "Stroke", "BorderBrush", "Foreground", "Background", "Width", "Height", "ActualWidth", "ActualHeight", "X", "Y", "RotationY" };

        // The values of a named element.
        public string Describe(string name)
        {
            object element = Find<object>(name);
            if (element == null)
            {
                return "no element " + name;
            }
            // A brush is shown as its colour.
            static object Shown(object value) => value is SolidColorBrush brush ? brush.Color : value;
            IEnumerable<string> values = DescribedProperties.Select(p => element.GetType().GetProperty(p)).Where(p => p != null).Select(p => p.Name + "=" + Shown(p.GetValue(element)));
            return name + ": " + string.Join(" ", values);
        }
    }
}
