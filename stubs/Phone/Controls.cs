// Stand-in for Silverlight's controls, shapes, brushes, transforms and animations on Windows
// Phone 8: not the real platform, only what FlashlightXT's code and XAML use (see README.md).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Navigation;

namespace System.Windows.Controls
{
    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public Brush Background { get; set; }
        public List<UIElement> Children { get; } = new List<UIElement>();
    }

    public class Grid : Panel
    {
        public static void SetRow(FrameworkElement element, int value) { element.Attached["Grid.Row"] = value; }
        public static int GetRow(FrameworkElement element) { return element.Attached.TryGetValue("Grid.Row", out object v) ? (int)v : 0; }
        public static void SetColumn(FrameworkElement element, int value) { element.Attached["Grid.Column"] = value; }
        public static int GetColumn(FrameworkElement element) { return element.Attached.TryGetValue("Grid.Column", out object v) ? (int)v : 0; }
    }

    public class StackPanel : Panel
    {
    }

    public class Canvas : Panel
    {
    }

    public class Control : FrameworkElement
    {
        public bool IsEnabled { get; set; } = true;
        public Brush BorderBrush { get; set; }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        public object Content { get; set; }
    }

    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;

        internal void RaiseClick()
        {
            Click?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class CheckBox : ContentControl
    {
        bool? _isChecked = false;

        public bool? IsChecked
        {
            get { return _isChecked; }
            set
            {
                bool changed = _isChecked != value;
                _isChecked = value;
                // Setting null raises Unchecked in this stub, where Silverlight's CheckBox raises
                // its Indeterminate event for a null value instead.
                if (changed)
                {
                    (value == true ? Checked : Unchecked)?.Invoke(this, new RoutedEventArgs());
                }
            }
        }

        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;
    }

    public class ScrollViewer : ContentControl
    {
        public double VerticalOffset { get; private set; }

        /// <summary>
        /// The offset is stored as given and at once, with no clamp to the range from zero to the
        /// scrollable height, unlike Silverlight's ScrollViewer, which keeps it within that range.
        /// </summary>
        public void ScrollToVerticalOffset(double offset)
        {
            VerticalOffset = offset;
        }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = "";
        public Brush Foreground { get; set; }
    }

    public class UserControl : ContentControl
    {
    }

    public class Page : UserControl
    {
        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        internal void NavigatedTo(Uri uri) { OnNavigatedTo(new NavigationEventArgs(uri)); }
        internal void NavigatedFrom(Uri uri) { OnNavigatedFrom(new NavigationEventArgs(uri)); }
    }
}

namespace System.Windows.Shapes
{
    public abstract class Shape : FrameworkElement
    {
        public Brush Fill { get; set; }
        public Brush Stroke { get; set; }
        public double StrokeThickness { get; set; }
    }

    public class Rectangle : Shape
    {
    }

    public class Ellipse : Shape
    {
    }
}

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        public override string ToString()
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
        }

        // "#AARRGGBB", "#RRGGBB" or a name of Colors.
        internal static Color Parse(string s)
        {
            if (!s.StartsWith("#"))
            {
                return (Color)typeof(Colors).GetProperty(s).GetValue(null);
            }
            uint v = Convert.ToUInt32(s.Substring(1), 16) | (s.Length == 7 ? 0xFF000000 : 0);
            return FromArgb((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
        }
    }

    public static class Colors
    {
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
        public static Color Red { get { return Color.FromArgb(255, 255, 0, 0); } }
        public static Color Blue { get { return Color.FromArgb(255, 0, 0, 255); } }
        public static Color Yellow { get { return Color.FromArgb(255, 255, 255, 0); } }
        public static Color Cyan { get { return Color.FromArgb(255, 0, 255, 255); } }
        public static Color Silver { get { return Color.FromArgb(255, 192, 192, 192); } }
        public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }
    }

    public abstract class Brush : DependencyObject
    {
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush() { }
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
    }

    [ContentProperty("GradientStops")]
    public class LinearGradientBrush : Brush
    {
        public List<GradientStop> GradientStops { get; } = new List<GradientStop>();
    }

    public class GradientStop : DependencyObject
    {
        public Color Color { get; set; }
        public double Offset { get; set; }
    }

    public abstract class Transform : DependencyObject
    {
    }

    public class TranslateTransform : Transform
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    public abstract class Projection : DependencyObject
    {
    }

    public class PlaneProjection : Projection
    {
        public double RotationY { get; set; }
    }

    public abstract class Geometry : DependencyObject
    {
    }

    public class RectangleGeometry : Geometry
    {
        public Rect Rect { get; set; }
    }
}

namespace System.Windows.Media.Animation
{
    public abstract class Timeline : DependencyObject
    {
        public event EventHandler Completed;

        internal void RaiseCompleted()
        {
            Completed?.Invoke(this, EventArgs.Empty);
        }
    }

    [ContentProperty("Children")]
    public class Storyboard : Timeline
    {
        public List<Timeline> Children { get; } = new List<Timeline>();

        // The x:Names of the XAML file the storyboard was loaded from.
        internal Dictionary<string, object> NameScope;

        public static void SetTargetName(Timeline element, string name) { element.Attached["Storyboard.TargetName"] = name; }
        public static void SetTargetProperty(Timeline element, string path) { element.Attached["Storyboard.TargetProperty"] = path; }

        // Each animation's target property takes its To value at once; Completed follows on the
        // dispatcher, as it would after the animation's duration.
        public void Begin()
        {
            // Every child is cast to DoubleAnimation, and From is ignored. An animation without To
            // changes nothing here, while Silverlight animates the property back toward its base
            // value.
            foreach (DoubleAnimation animation in Children)
            {
                if (animation.To != null)
                {
                    object target = NameScope[(string)animation.Attached["Storyboard.TargetName"]];
                    // The target property is looked up as one plain property name on the target
                    // object, while Silverlight also resolves property paths, such as the
                    // parenthesised attached-property forms.
                    PropertyInfo property = target.GetType().GetProperty((string)animation.Attached["Storyboard.TargetProperty"]);
                    property.SetValue(target, animation.To.Value);
                }
            }
            Dispatcher.BeginInvoke(RaiseCompleted);
        }
    }

    public class DoubleAnimation : Timeline
    {
        public double? From { get; set; }
        public double? To { get; set; }
    }
}
