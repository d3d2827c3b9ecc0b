// Stand-in for the phone's XAML parser: builds the tree that a XAML file describes onto its
// component, converting attribute strings, hooking events, resolving StaticResource and Binding.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows
{
    public static class XamlLoader
    {
        private const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string[] PresentationNamespaces = {
            "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Documents",
            "System.Windows.Media", "System.Windows.Media.Imaging", "System.Windows.Data" };

        /// <summary>What one load knows: the component whose methods handle events, and the resource scopes around the element.</summary>
        private class Scope
        {
            public object Component;
            public List<object> Owners = new List<object>();
        }

        public static XElement ReadResource(Assembly asm, string path)
        {
            using (var s = asm.GetManifestResourceStream(path.Replace('\\', '/')))
            {
                if (s == null) throw new IOException("XAML resource not found: " + path);
                return XDocument.Load(s).Root;
            }
        }

        /// <summary>The XAML file whose x:Class is the page for a path such as "View/MainPage.xaml".</summary>
        public static Type ClassOf(Assembly asm, string path)
        {
            var cls = ReadResource(asm, path).Attribute(X + "Class")?.Value;
            return cls == null ? null : asm.GetType(cls, true);
        }

        internal static void LoadComponent(object component, XElement root)
        {
            var scope = new Scope { Component = component };
            Build(root, scope, component);
        }

        private static object Build(XElement el, Scope scope, object existing = null)
        {
            var type = ResolveType(el.Name, el);
            if (type == typeof(DataTemplate) || type == typeof(ControlTemplate))
            {
                var t = (FrameworkTemplate)Activator.CreateInstance(type);
                var captured = new Scope { Component = scope.Component, Owners = scope.Owners.ToList() };
                var body = el.Elements().FirstOrDefault();
                if (body != null) t.Factory = () => (DependencyObject)Build(body, captured);
                return t;
            }
            var obj = existing ?? Activator.CreateInstance(type);
            scope.Owners.Add(obj);
            try
            {
                if (obj is Style st && el.Attribute("TargetType") != null) st.TargetType = ResolveTypeName(el.Attribute("TargetType").Value, el);
                foreach (var a in el.Attributes())
                {
                    if (a.IsNamespaceDeclaration || a.Name == X + "Class" || a.Name == X + "Key" || (obj is Style && a.Name.LocalName == "TargetType")) continue;
                    if (a.Name == X + "Name") { XamlLoader.SetMember(obj, "Name", a.Value, true); continue; }
                    if (obj is Setter && a.Name.LocalName == "Value") { ((Setter)obj).Value = a.Value; continue; }
                    ApplyAttribute(obj, a.Name.LocalName, a.Value, scope, el);
                }
                foreach (var child in el.Nodes())
                {
                    if (child is XText text && text.Value.Trim().Length > 0) AddContent(obj, null, text.Value.Trim());
                    if (!(child is XElement ce)) continue;
                    if (ce.Name.LocalName.Contains('.'))
                    {
                        var prop = ce.Name.LocalName.Substring(ce.Name.LocalName.IndexOf('.') + 1);
                        var pi = obj.GetType().GetProperty(prop);
                        var current = pi?.GetValue(obj);
                        var kids = ce.Elements().ToList();
                        var single = kids.Count == 1 && pi != null && pi.CanWrite && !(current is ResourceDictionary);
                        foreach (var e in kids)
                        {
                            var key = e.Attribute(X + "Key")?.Value;
                            var v = Build(e, scope);
                            if (current is ResourceDictionary rd)
                            {
                                if (v is ResourceDictionary merged && key == null) rd.MergedDictionaries.Add(merged); else rd.Add(key, v);
                            }
                            else if (current is IList list && !(single && pi.PropertyType.IsInstanceOfType(v))) list.Add(v);
                            else SetMember(obj, prop, v);
                        }
                    }
                    else AddContent(obj, ce.Attribute(X + "Key")?.Value, Build(ce, scope));
                }
            }
            finally { scope.Owners.Remove(obj); }
            return obj;
        }

        private static void AddContent(object obj, string key, object value)
        {
            if (obj is ResourceDictionary rd) { rd.Add((object)key ?? (value as Style)?.TargetType, value); return; }
            var name = obj.GetType().GetCustomAttributes<ContentPropertyAttribute>(true).FirstOrDefault()?.Name;
            if (name == null) throw new InvalidOperationException(obj.GetType().Name + " takes no content");
            var pi = obj.GetType().GetProperty(name);
            if (pi.GetValue(obj) is IList list && !pi.CanWrite) list.Add(value);
            else SetMember(obj, name, value);
        }

        private static void ApplyAttribute(object obj, string name, string value, Scope scope, XElement el)
        {
            if (name.Contains('.'))
            {
                // Attached properties: the grid's cells are kept, the rest (SystemTray, …) has no effect here.
                if (obj is DependencyObject d && (name == "Grid.Row" || name == "Grid.Column")) d.SetValue(new DependencyProperty(name), int.Parse(value));
                return;
            }
            var ev = obj.GetType().GetEvent(name);
            if (ev != null)
            {
                var target = scope.Component;
                var mi = target.GetType().GetMethod(value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (mi == null) throw new MissingMethodException(target.GetType().Name, value);
                ev.AddEventHandler(obj, Delegate.CreateDelegate(ev.EventHandlerType, target, mi));
                return;
            }
            if (value.StartsWith("{") && !value.StartsWith("{}"))
            {
                var ext = ParseExtension(value, scope, el);
                if (ext is Binding b) { ((DependencyObject)obj).SetBinding(name, b); return; }
                SetMember(obj, name, ext);
                return;
            }
            SetMember(obj, name, value);
        }

        /// <summary>{StaticResource Key}, {Binding Path, Source=…, Converter=…, Mode=…}, {x:Null}.</summary>
        private static object ParseExtension(string text, Scope scope, XElement el)
        {
            text = text.Trim().Substring(1, text.Trim().Length - 2).Trim();
            var sp = text.IndexOf(' ');
            var kind = sp < 0 ? text : text.Substring(0, sp);
            var rest = sp < 0 ? string.Empty : text.Substring(sp + 1).Trim();
            if (kind == "x:Null") return null;
            if (kind == "StaticResource") return FindResource(rest, scope);
            // Only x:Null, StaticResource and Binding are read here; any other extension, such as
            // TemplateBinding, throws, while the phone's parser accepts it.
            if (kind != "Binding") throw new NotSupportedException("XAML extension " + kind);
            var binding = new Binding();
            foreach (var part in SplitTop(rest))
            {
                var eq = part.IndexOf('=');
                if (eq < 0) { binding.Path = new PropertyPath(part.Trim()); continue; }
                var key = part.Substring(0, eq).Trim();
                var val = part.Substring(eq + 1).Trim();
                object v = val.StartsWith("{") ? ParseExtension(val, scope, el) : val;
                // Any key other than these five, such as ElementName or RelativeSource, is skipped
                // without error, where the phone's parser applies it to the binding.
                switch (key)
                {
                    case "Path": binding.Path = new PropertyPath(val); break;
                    case "Source": binding.Source = v; break;
                    case "Converter": binding.Converter = (IValueConverter)v; break;
                    case "ConverterParameter": binding.ConverterParameter = v; break;
                    case "Mode": binding.Mode = (BindingMode)Enum.Parse(typeof(BindingMode), val); break;
                }
            }
            return binding;
        }

        private static IEnumerable<string> SplitTop(string s)
        {
            var depth = 0;
            var start = 0;
            for (var i = 0; i < s.Length; i++)
            {
                if (s[i] == '{') depth++;
                else if (s[i] == '}') depth--;
                else if (s[i] == ',' && depth == 0) { yield return s.Substring(start, i - start); start = i + 1; }
            }
            if (start < s.Length) yield return s.Substring(start);
        }

        private static object FindResource(string key, Scope scope)
        {
            for (var i = scope.Owners.Count - 1; i >= 0; i--)
            {
                var o = scope.Owners[i];
                var rd = o as ResourceDictionary ?? (o as FrameworkElement)?.Resources ?? (o as Application)?.Resources;
                if (rd != null && rd.Contains(key)) return rd[key];
            }
            for (var o = scope.Component as DependencyObject; o != null; o = o.LogicalParent)
                if (o is FrameworkElement fe && fe.Resources.Contains(key)) return fe.Resources[key];
            if (Application.Current != null && Application.Current.Resources.Contains(key)) return Application.Current.Resources[key];
            throw new KeyNotFoundException("StaticResource " + key);
        }

        private static Type ResolveType(XName name, XElement context)
        {
            var ns = name.NamespaceName;
            // The assembly= part of a clr-namespace is dropped and every loaded assembly is
            // searched, so a type from an assembly not yet loaded fails here, while the phone's
            // parser loads the named assembly.
            var candidates = ns == Presentation ? PresentationNamespaces
                : ns.StartsWith("clr-namespace:") ? new[] { ns.Substring(14).Split(';')[0] }
                : throw new NotSupportedException("XAML namespace " + ns);
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                foreach (var c in candidates)
                {
                    var t = asm.GetType(c + "." + name.LocalName);
                    if (t != null) return t;
                }
            throw new TypeLoadException("XAML type " + name);
        }

        private static Type ResolveTypeName(string qualified, XElement context)
        {
            var parts = qualified.Split(':');
            var ns = parts.Length == 2 ? context.GetNamespaceOfPrefix(parts[0]) : context.GetDefaultNamespace();
            return ResolveType(ns + parts.Last(), context);
        }

        /// <summary>Sets a property, converting a XAML string to the property's type.</summary>
        public static void SetMember(object obj, string name, object value, bool optional = false)
        {
            var pi = obj.GetType().GetProperty(name);
            if (pi == null || !pi.CanWrite)
            {
                if (optional) return;
                throw new MissingMemberException(obj.GetType().Name, name);
            }
            pi.SetValue(obj, ConvertTo(value, pi.PropertyType));
        }

        private static object ConvertTo(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value)) return value;
            var u = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string)) return value.ToString();
            if (!(value is string s))
            {
                if (u == typeof(double) || u == typeof(int)) return Convert.ChangeType(value, u, CultureInfo.InvariantCulture);
                if (type == typeof(object)) return value;
                throw new InvalidCastException($"{value.GetType().Name} to {type.Name}");
            }
            if (u.IsEnum) return Enum.Parse(u, s);
            if (u == typeof(bool)) return bool.Parse(s);
            if (u == typeof(int)) return int.Parse(s, CultureInfo.InvariantCulture);
            if (u == typeof(double)) return s == "Auto" ? double.NaN : double.Parse(s, CultureInfo.InvariantCulture);
            if (u == typeof(Uri)) return new Uri(s, s.Contains("://") ? UriKind.Absolute : UriKind.Relative);
            if (u == typeof(Brush) || u == typeof(SolidColorBrush))
                return new SolidColorBrush(s == "Transparent" ? Colors.Transparent : Color.Parse(s));
            if (u == typeof(Color)) return Color.Parse(s);
            if (u == typeof(ImageSource)) return new BitmapImage(new Uri(s, UriKind.RelativeOrAbsolute));
            if (u == typeof(FontFamily)) return new FontFamily(s);
            if (u == typeof(FontStyle)) return s == "Italic" ? FontStyles.Italic : FontStyles.Normal;
            // Any weight but Bold, such as SemiBold, becomes Normal here, unlike the phone, which
            // parses every named weight.
            if (u == typeof(FontWeight)) return s == "Bold" ? FontWeights.Bold : FontWeights.Normal;
            if (u == typeof(Thickness))
            {
                var n = s.Split(',').Select(p => double.Parse(p, CultureInfo.InvariantCulture)).ToArray();
                return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1], n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            if (u == typeof(GridLength))
                return s == "Auto" ? GridLength.Auto : s.EndsWith("*")
                    ? new GridLength(s.Length == 1 ? 1 : double.Parse(s.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star)
                    : new GridLength(double.Parse(s, CultureInfo.InvariantCulture));
            if (type == typeof(object)) return s;
            throw new InvalidCastException($"\"{s}\" to {type.Name}");
        }
    }
}
