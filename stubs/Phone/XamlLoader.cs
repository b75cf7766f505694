// Part of the Windows Phone stand-in (see README.md): Application.LoadComponent's XAML reader. It
// reads a page's embedded XAML into the stand-in's objects, as the phone does for the generated
// InitializeComponent (stubs/Phone/Xaml.targets).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Linq;

namespace PhoneStandIn
{
    internal class XamlLoader
    {
        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        const string PresentationNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        static readonly string[] PresentationClrNamespaces = { "System.Windows", "System.Windows.Controls", "System.Windows.Shapes", "System.Windows.Media", "System.Windows.Media.Animation" };

        readonly object _component;
        readonly Dictionary<string, object> _names = new Dictionary<string, object>();
        readonly List<object> _objects = new List<object>();
        readonly List<object> _ancestors = new List<object>();

        XamlLoader(object component)
        {
            _component = component;
        }

        // resourceLocator is "/Assembly;component/File.xaml"; the file is embedded under its name.
        public static void Load(object component, Uri resourceLocator)
        {
            XElement root = ReadXaml(component.GetType().Assembly, resourceLocator.OriginalString.Split(";component/").Last());
            XamlLoader loader = new XamlLoader(component);
            if (component is FrameworkElement page)
            {
                page.Names = loader._names;
                page.LoadedObjects = loader._objects;
            }
            loader.Fill(component, root);
        }

        // The class (x:Class) of an embedded XAML file.
        public static Type ClassOf(Assembly assembly, string file)
        {
            return assembly.GetType((string)ReadXaml(assembly, file).Attribute(X + "Class"), true);
        }

        static XElement ReadXaml(Assembly assembly, string file)
        {
            using (Stream stream = assembly.GetManifestResourceStream(file) ?? throw new FileNotFoundException("No embedded XAML " + file))
            {
                return XElement.Load(stream);
            }
        }

        object Create(XElement element)
        {
            Type type = ResolveType(element.Name);
            object value = !element.HasElements && element.Value.Trim() != "" ? ConvertText(element.Value.Trim(), type) : Activator.CreateInstance(type);
            if (value is FrameworkElement fe)
            {
                fe.Parent = _ancestors.OfType<FrameworkElement>().LastOrDefault();
            }
            if (value is Storyboard storyboard)
            {
                storyboard.NameScope = _names;
            }
            _objects.Add(value);
            Fill(value, element);
            return value;
        }

        void Fill(object target, XElement element)
        {
            Type type = target.GetType();
            _ancestors.Add(target);
            foreach (XAttribute attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                string name = attribute.Name.LocalName;
                if (attribute.Name.Namespace == X)
                {
                    if (name == "Name")
                    {
                        _names[attribute.Value] = target;
                        if (target is FrameworkElement fe)
                        {
                            fe.Name = attribute.Value;
                        }
                    }
                }
                else if (name.Contains('.'))
                {
                    XNamespace ns = attribute.Name.Namespace == XNamespace.None ? element.Name.Namespace : attribute.Name.Namespace;
                    MethodInfo setter = AttachedSetter(ns + name);
                    // An Owner.Property attribute whose owner has no static setter is skipped
                    // silently, while Silverlight rejects an unknown attached property when
                    // parsing.
                    setter?.Invoke(null, new[] { target, ConvertText(attribute.Value, setter.GetParameters()[1].ParameterType) });
                }
                else if (type.GetEvent(name) is EventInfo ev)
                {
                    MethodInfo handler = _component.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    ev.AddEventHandler(target, Delegate.CreateDelegate(ev.EventHandlerType, _component, handler));
                }
                else if (type.GetProperty(name) is PropertyInfo property && property.CanWrite && !attribute.Value.StartsWith("{Binding"))
                {
                    // Attributes starting with {Binding are skipped, so nothing is data bound;
                    // Silverlight creates a binding for them.
                    property.SetValue(target, ConvertText(attribute.Value, property.PropertyType));
                }
            }

            foreach (XElement child in element.Elements())
            {
                string name = child.Name.LocalName;
                if (!name.Contains('.'))
                {
                    AddContent(target, Create(child));
                    continue;
                }
                string owner = name.Substring(0, name.IndexOf('.'));
                string propertyName = name.Substring(owner.Length + 1);
                PropertyInfo property = ResolveType(child.Name.Namespace + owner).IsInstanceOfType(target) ? type.GetProperty(propertyName) : null;
                MethodInfo attached = property == null ? AttachedSetter(child.Name) : null;
                object current = property?.GetValue(target);
                if (property == null && attached == null)
                {
                    // A property the stand-in does not have (row and column definitions...).
                    continue;
                }
                foreach (XElement item in child.Elements())
                {
                    object value = Create(item);
                    if (current is ResourceDictionary resources)
                    {
                        resources[(string)item.Attribute(X + "Key") ?? (string)item.Attribute(X + "Name")] = value;
                    }
                    else if (current is IList list)
                    {
                        list.Add(value);
                    }
                    else if (property != null)
                    {
                        property.SetValue(target, value);
                    }
                    else
                    {
                        attached.Invoke(null, new[] { target, value });
                    }
                }
            }
            _ancestors.RemoveAt(_ancestors.Count - 1);
        }

        static void AddContent(object target, object value)
        {
            ContentPropertyAttribute content = target.GetType().GetCustomAttribute<ContentPropertyAttribute>(true) ?? throw new InvalidDataException(target.GetType().Name + " takes no content");
            PropertyInfo property = target.GetType().GetProperty(content.Name);
            if (property.GetValue(target) is IList list)
            {
                list.Add(value);
            }
            else
            {
                property.SetValue(target, value);
            }
        }

        // Owner.Property -> the owner's static SetProperty method, if it has one.
        static MethodInfo AttachedSetter(XName name)
        {
            string[] parts = name.LocalName.Split('.');
            return ResolveType(name.Namespace + parts[0]).GetMethod("Set" + parts[1], BindingFlags.Static | BindingFlags.Public);
        }

        static Type ResolveType(XName name)
        {
            string ns = name.NamespaceName;
            IEnumerable<string> candidates = ns == PresentationNamespace
                ? PresentationClrNamespaces.Select(n => n + "." + name.LocalName)
                : new[] { ns.Substring("clr-namespace:".Length).Split(';')[0] + "." + name.LocalName };
            return candidates.SelectMany(c => AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(c))).FirstOrDefault(t => t != null)
                ?? throw new InvalidDataException("Unknown XAML element " + name);
        }

        object ConvertText(string text, Type type)
        {
            if (text.StartsWith("{StaticResource "))
            {
                // {StaticResource} is the only markup extension understood here. Any other
                // extension in attribute text goes to the type conversion as plain text.
                return FindResource(text.Substring(16).TrimEnd('}').Trim());
            }
            type = Nullable.GetUnderlyingType(type) ?? type;
            double[] numbers = type == typeof(Thickness) || type == typeof(Rect) ? text.Split(',').Select(n => double.Parse(n, CultureInfo.InvariantCulture)).ToArray() : null;
            if (type == typeof(string) || type == typeof(object))
            {
                return text;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text, true);
            }
            if (type == typeof(Color))
            {
                return Color.Parse(text);
            }
            if (type == typeof(Brush))
            {
                return new SolidColorBrush(Color.Parse(text));
            }
            if (type == typeof(Thickness))
            {
                return numbers.Length == 1 ? new Thickness(numbers[0], numbers[0], numbers[0], numbers[0]) : new Thickness(numbers[0], numbers[1], numbers[2], numbers[3]);
            }
            if (type == typeof(Rect))
            {
                return new Rect(numbers[0], numbers[1], numbers[2], numbers[3]);
            }
            if (type == typeof(Uri))
            {
                return new Uri(text, UriKind.RelativeOrAbsolute);
            }
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        // The enclosing elements' resources, innermost first, then the application's (which hold
        // the theme's).
        object FindResource(string key)
        {
            foreach (FrameworkElement element in _ancestors.OfType<FrameworkElement>().Reverse())
            {
                if (element.Resources.Contains(key))
                {
                    return element.Resources[key];
                }
            }
            if (Application.Current.Resources.Contains(key))
            {
                return Application.Current.Resources[key];
            }
            // A missing key throws KeyNotFoundException, and an unknown element or content throws
            // InvalidDataException, where Silverlight's loader throws XamlParseException.
            throw new KeyNotFoundException("No resource " + key);
        }
    }
}
