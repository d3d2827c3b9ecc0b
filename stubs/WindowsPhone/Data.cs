// Stand-in for Silverlight data binding (System.Windows.Data): Binding with Path, Source, Converter
// and Mode, following the DataContext down the tree and INotifyPropertyChanged on each step.
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public enum BindingMode { OneWay, OneTime, TwoWay }

    public class Binding
    {
        public Binding() { }
        public Binding(string path) { Path = new PropertyPath(path); }
        public PropertyPath Path { get; set; }
        public object Source { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public BindingMode Mode { get; set; }
    }

    public class PropertyPath
    {
        public PropertyPath(string path) { Path = path ?? string.Empty; }
        public string Path { get; }
    }

    /// <summary>One binding on one target property; it listens to every object along its path.</summary>
    internal class BindingExpression
    {
        private readonly DependencyObject target;
        private readonly Binding binding;
        private readonly List<INotifyPropertyChanged> watched = new List<INotifyPropertyChanged>();
        private object leaf;
        private PropertyInfo leafProperty;
        internal string Property { get; }

        internal BindingExpression(DependencyObject target, string property, Binding binding)
        {
            this.target = target;
            this.binding = binding;
            Property = property;
        }

        internal void Activate()
        {
            foreach (var w in watched) w.PropertyChanged -= SourceChanged;
            watched.Clear();
            object value = binding.Source ?? target.InheritedDataContext();
            if (value == null) return;
            leaf = null;
            leafProperty = null;
            var parts = (binding.Path?.Path ?? string.Empty).Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            for (var i = 0; i < parts.Length && value != null; i++)
            {
                // Every mode, OneTime included, subscribes to PropertyChanged along the path and
                // refreshes the target on each change, unlike Silverlight, where a OneTime binding
                // reads its source once.
                if (value is INotifyPropertyChanged n) { n.PropertyChanged += SourceChanged; watched.Add(n); }
                var p = value.GetType().GetProperty(parts[i], BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);
                if (p == null) { value = null; break; }
                leaf = value;
                leafProperty = p;
                value = p.GetValue(p.GetGetMethod().IsStatic ? null : value);
            }
            var targetProperty = target.GetType().GetProperty(Property);
            if (binding.Converter != null)
                value = binding.Converter.Convert(value, targetProperty?.PropertyType, binding.ConverterParameter, CultureInfo.CurrentCulture);
            XamlLoader.SetMember(target, Property, value);
        }

        private void SourceChanged(object sender, PropertyChangedEventArgs e) => Activate();

        internal void UpdateSource()
        {
            if (binding.Mode != BindingMode.TwoWay || leafProperty == null || !leafProperty.CanWrite) return;
            var value = target.GetType().GetProperty(Property).GetValue(target);
            if (binding.Converter != null)
                value = binding.Converter.ConvertBack(value, leafProperty.PropertyType, binding.ConverterParameter, CultureInfo.CurrentCulture);
            if (!Equals(leafProperty.GetValue(leaf), value)) leafProperty.SetValue(leaf, value);
        }
    }
}
