// Stand-in for Xamarin.Forms' Binding, BindingBase and IValueConverter, and the expression that keeps a
// target property and a source path (dotted, through INotifyPropertyChanged) in step, both ways.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    /// <summary>
    /// A Binding whose type is not Binding makes this cast throw InvalidCastException in this stub,
    /// unlike Xamarin.Forms, which also binds through other BindingBase kinds such as MultiBinding.
    /// </summary>
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
    }

    public sealed class Binding : BindingBase
    {
        public Binding()
        {
        }

        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null,
            object converterParameter = null, string stringFormat = null, object source = null)
        {
            Path = path;
            Mode = mode;
            Converter = converter;
            ConverterParameter = converterParameter;
            StringFormat = stringFormat;
            Source = source;
        }

        public string Path { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }
    }

    sealed class BindingExpression
    {
        readonly BindableObject target;
        readonly BindableProperty property;
        readonly Binding binding;
        readonly string[] parts;
        readonly List<INotifyPropertyChanged> listened = new List<INotifyPropertyChanged>();
        bool applying;

        public BindingExpression(BindableObject target, BindableProperty property, BindingBase binding)
        {
            this.target = target;
            this.property = property;
            this.binding = (Binding)binding;
            Mode = binding.Mode == BindingMode.Default ? property.DefaultBindingMode : binding.Mode;
            var path = (this.binding.Path ?? ".").Trim();
            parts = path == "." || path == "" ? new string[0] : path.Split('.');
        }

        public BindingMode Mode { get; }

        object Source => binding.Source ?? (property == BindableObject.BindingContextProperty && target is Element element
            ? element.Parent?.BindingContext
            : target.BindingContext);

        // Source to target (and, for OneWayToSource, the first push the other way).
        public void Apply()
        {
            Detach();
            var source = Source;
            var holder = source;
            for (var i = 0; i < parts.Length - 1 && holder != null; i++)
            {
                Listen(holder);
                holder = Read(holder, parts[i]);
            }
            if (holder != null)
                Listen(holder);
            if (Mode == BindingMode.OneWayToSource)
            {
                TargetChanged();
                return;
            }
            if (source == null)
                return;
            var value = holder;
            if (parts.Length > 0)
                value = holder == null ? null : Read(holder, parts[parts.Length - 1]);
            if (binding.Converter != null)
                value = binding.Converter.Convert(value, property.ReturnType, binding.ConverterParameter, CultureInfo.CurrentUICulture);
            if (binding.StringFormat != null)
                value = string.Format(binding.StringFormat, value);
            applying = true;
            try
            {
                target.SetValueCore(property, value);
            }
            finally
            {
                applying = false;
            }
            if (Mode == BindingMode.OneTime)
                Detach();
        }

        // Target to source (TwoWay, OneWayToSource).
        public void TargetChanged()
        {
            if (applying || (Mode != BindingMode.TwoWay && Mode != BindingMode.OneWayToSource) || parts.Length == 0)
                return;
            object holder = Source;
            for (var i = 0; i < parts.Length - 1 && holder != null; i++)
                holder = Read(holder, parts[i]);
            var info = holder == null ? null : Find(holder, parts[parts.Length - 1]);
            if (info == null || !info.CanWrite)
                return;
            var value = target.GetValue(property);
            if (binding.Converter != null)
                value = binding.Converter.ConvertBack(value, info.PropertyType, binding.ConverterParameter, CultureInfo.CurrentUICulture);
            info.SetValue(holder, Xaml.ValueConverter.Convert(value, info.PropertyType));
        }

        public void Detach()
        {
            foreach (var source in listened)
                source.PropertyChanged -= SourceChanged;
            listened.Clear();
        }

        void Listen(object source)
        {
            if (source is INotifyPropertyChanged notifying)
            {
                notifying.PropertyChanged += SourceChanged;
                listened.Add(notifying);
            }
        }

        void SourceChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName) || Array.IndexOf(parts, e.PropertyName) >= 0)
            {
                if (Mode == BindingMode.OneWayToSource)
                    return;
                Device.RunOnMainThread(Apply);
            }
        }

        static object Read(object source, string name) => Find(source, name)?.GetValue(source);

        static PropertyInfo Find(object source, string name)
            => source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0);
    }
}
