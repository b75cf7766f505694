// Stand-in for Silverlight's System.Windows core on Windows Phone 8: not the real platform, only
// the members that FlashlightXT's code and XAML use, so that the app runs here (see README.md).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using System.Windows.Resources;
using System.Windows.Threading;
using PhoneStandIn;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }

    public enum VerticalAlignment { Top, Center, Bottom, Stretch }

    public struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public struct Rect
    {
        public Rect(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct Thickness
    {
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class DependencyObject
    {
        // The UI thread's dispatcher of the app run this object was made in.
        public Dispatcher Dispatcher { get; } = Dispatcher.Main;

        // Attached property values (Grid.Row, Storyboard.TargetName...), by "Owner.Property".
        internal readonly Dictionary<string, object> Attached = new Dictionary<string, object>();
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public double Opacity { get; set; } = 1.0;
        public bool IsHitTestVisible { get; set; } = true;
        public Transform RenderTransform { get; set; }
        public Projection Projection { get; set; }
        public Geometry Clip { get; set; }

        public event EventHandler<System.Windows.Input.ManipulationStartedEventArgs> ManipulationStarted;
        public event EventHandler<System.Windows.Input.ManipulationDeltaEventArgs> ManipulationDelta;
        public event EventHandler<System.Windows.Input.ManipulationCompletedEventArgs> ManipulationCompleted;

        internal void RaiseManipulation(Point origin, Point? translation, bool completed)
        {
            if (translation != null)
            {
                ManipulationDelta?.Invoke(this, new System.Windows.Input.ManipulationDeltaEventArgs { ManipulationOrigin = origin, DeltaManipulation = new System.Windows.Input.ManipulationDelta { Translation = translation.Value } });
            }
            else if (completed)
            {
                ManipulationCompleted?.Invoke(this, new System.Windows.Input.ManipulationCompletedEventArgs { ManipulationOrigin = origin });
            }
            else
            {
                ManipulationStarted?.Invoke(this, new System.Windows.Input.ManipulationStartedEventArgs { ManipulationOrigin = origin });
            }
        }
    }

    public class FrameworkElement : UIElement
    {
        public string Name { get; set; }
        public object Tag { get; set; }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public double MaxWidth { get; set; } = double.PositiveInfinity;
        public Thickness Margin { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.Stretch;
        public ResourceDictionary Resources { get; } = new ResourceDictionary();

        // The enclosing element in the XAML tree; the screen is the parent of the root.
        public FrameworkElement Parent { get; internal set; }

        /// <summary>
        /// Unlike Silverlight, where ActualWidth and ActualHeight come from the last layout pass
        /// and are 0 before one, these are computed on each read. The result is the set size, else
        /// the parent's size less this element's margins, else the screen's size at the root.
        /// </summary>
        public double ActualWidth
        {
            get { return !double.IsNaN(Width) ? Width : (Parent == null ? Application.Current.Host.Content.ActualWidth : Parent.ActualWidth - Margin.Left - Margin.Right); }
        }

        public double ActualHeight
        {
            get { return !double.IsNaN(Height) ? Height : (Parent == null ? Application.Current.Host.Content.ActualHeight : Parent.ActualHeight - Margin.Top - Margin.Bottom); }
        }

        public event RoutedEventHandler Loaded;

        // x:Name -> object, held by the root of a loaded XAML file.
        internal Dictionary<string, object> Names;

        // Every object the XAML loader made for this root, in document order.
        internal List<object> LoadedObjects;

        public object FindName(string name)
        {
            FrameworkElement root = this;
            while (root.Names == null && root.Parent != null)
            {
                root = root.Parent;
            }
            object found = null;
            root.Names?.TryGetValue(name, out found);
            return found;
        }

        internal void RaiseLoaded()
        {
            Loaded?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class ResourceDictionary
    {
        readonly Dictionary<object, object> _items = new Dictionary<object, object>();

        public object this[object key]
        {
            get { _items.TryGetValue(key, out object value); return value; }
            set { _items[key] = value; }
        }

        public bool Contains(object key)
        {
            return _items.ContainsKey(key);
        }
    }

    public class Application
    {
        public Application()
        {
            Current = this;

            // The dark theme's resources, under the keys that the phone's theme uses.
            Resources["PhoneAccentBrush"] = new SolidColorBrush(Color.FromArgb(255, 0x1B, 0xA1, 0xE2));
            // Only these four theme keys exist here, so a StaticResource naming any other theme
            // resource fails; the phone's theme defines many more.
            Resources["PhoneForegroundBrush"] = new SolidColorBrush(Colors.White);
            Resources["PhoneBackgroundBrush"] = new SolidColorBrush(Colors.Black);
            Resources["PhoneLightThemeVisibility"] = Visibility.Collapsed;
        }

        public static Application Current { get; private set; }

        public ResourceDictionary Resources { get; } = new ResourceDictionary();

        public UIElement RootVisual { get; set; }

        public Host Host { get; } = new Host();

        public IList ApplicationLifetimeObjects { get; } = new List<object>();

        // Set by Terminate: the app has ended and runs nothing more.
        internal bool Terminated { get; set; }

        public void Terminate()
        {
            // Here Terminate only raises the flag; on the phone it ends the app's process at once.
            Terminated = true;
        }

        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            // Reads a loose file beside the app's assembly, with leading slashes dropped, rather
            // than a resource in the app package.
            string folder = Path.GetDirectoryName(Current.GetType().Assembly.Location);
            string path = Path.Combine(folder, uriResource.OriginalString.TrimStart('/'));
            return File.Exists(path) ? new StreamResourceInfo(File.OpenRead(path)) : null;
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.Load(component, resourceLocator);
        }
    }

    public class Host
    {
        public Content Content { get; } = new Content();
    }

    // The phone's screen.
    public class Content
    {
        /// <summary>
        /// Fixed at 480 by 800; on the phone these follow the device, for example 480 by 853 on a
        /// 720p screen.
        /// </summary>
        public double ActualWidth { get { return 480; } }
        public double ActualHeight { get { return 800; } }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream) { Stream = stream; }
        public Stream Stream { get; }
    }
}

namespace System.Windows.Markup
{
    // Names the property that an element's XAML content goes to.
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Uri uri) { Uri = uri; }
        public Uri Uri { get; }
    }
}

namespace System.Windows.Input
{
    public class ManipulationStartedEventArgs : RoutedEventArgs
    {
        public Point ManipulationOrigin { get; internal set; }
    }

    public class ManipulationDeltaEventArgs : RoutedEventArgs
    {
        public Point ManipulationOrigin { get; internal set; }
        public ManipulationDelta DeltaManipulation { get; internal set; }
    }

    public class ManipulationDelta
    {
        public Point Translation { get; internal set; }
    }

    public class ManipulationCompletedEventArgs : RoutedEventArgs
    {
        public Point ManipulationOrigin { get; internal set; }
    }
}

// Imported by MainPage.xaml.cs, which uses nothing of them; a namespace exists in an assembly only
// through a type.
namespace System.Windows.Ink { internal class NamespaceMarker { } }
namespace System.Windows.Media.Effects { internal class NamespaceMarker { } }

namespace System.Windows.Threading
{
    // The UI thread's work queue. Other threads may queue work; the phone runs it on the UI thread
    // after each input and while time passes, each item once it is due.
    public class Dispatcher
    {
        internal static Dispatcher Main = new Dispatcher();

        readonly List<KeyValuePair<DateTime, Action>> _work = new List<KeyValuePair<DateTime, Action>>();

        public void BeginInvoke(Action a)
        {
            Schedule(TimeSpan.Zero, a);
        }

        internal void Schedule(TimeSpan delay, Action a)
        {
            lock (_work)
            {
                _work.Add(new KeyValuePair<DateTime, Action>(DateTime.Now + delay, a));
            }
        }

        // Runs the first item that is due; false when none is.
        internal bool RunOne()
        {
            Action a = null;
            lock (_work)
            {
                int i = _work.FindIndex(w => w.Key <= DateTime.Now);
                if (i >= 0)
                {
                    a = _work[i].Value;
                    _work.RemoveAt(i);
                }
            }
            a?.Invoke();
            return a != null;
        }
    }

    public class DispatcherTimer
    {
        readonly Dispatcher _dispatcher = Dispatcher.Main;
        int _generation;

        public TimeSpan Interval { get; set; }

        public event EventHandler Tick;

        public void Start()
        {
            int generation = ++_generation;
            _dispatcher.Schedule(Interval, () =>
            {
                if (generation == _generation)
                {
                    Tick?.Invoke(this, EventArgs.Empty);
                    if (generation == _generation)
                    {
                        Start();
                    }
                }
            });
        }

        public void Stop()
        {
            _generation++;
        }
    }
}
