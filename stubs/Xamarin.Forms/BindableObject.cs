// Stand-in for Xamarin.Forms' BindableObject, BindableProperty (incl. attached properties) and the
// SetBinding extension: values with defaults and change callbacks, local values over style values,
// bindings applied against the (inherited) BindingContext.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public enum BindingMode
    {
        Default,
        TwoWay,
        OneWay,
        OneWayToSource,
        OneTime
    }

    public sealed class BindableProperty
    {
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);

        BindableProperty(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode,
            BindingPropertyChangedDelegate propertyChanged, bool isAttached)
        {
            PropertyName = propertyName;
            ReturnType = returnType;
            DeclaringType = declaringType;
            DefaultValue = defaultValue ?? (returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null ? Activator.CreateInstance(returnType) : null);
            DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode;
            PropertyChanged = propertyChanged;
            IsAttached = isAttached;
        }

        public string PropertyName { get; }
        public Type ReturnType { get; }
        public Type DeclaringType { get; }
        public object DefaultValue { get; }
        public BindingMode DefaultBindingMode { get; }
        internal BindingPropertyChangedDelegate PropertyChanged { get; }
        internal bool IsAttached { get; }

        /// <summary>
        /// validateValue is accepted but never stored or called, so no value is rejected.
        /// Xamarin.Forms calls that delegate on each set and throws ArgumentException when it
        /// returns false.
        /// </summary>
        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, object validateValue = null, BindingPropertyChangedDelegate propertyChanged = null)
            => new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, propertyChanged, false);

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWay, object validateValue = null, BindingPropertyChangedDelegate propertyChanged = null)
            => new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, propertyChanged, true);
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        public static readonly BindableProperty BindingContextProperty =
            BindableProperty.Create(nameof(BindingContext), typeof(object), typeof(BindableObject), null,
                propertyChanged: (b, o, n) => b.BindingContextDidChange());

        readonly Dictionary<BindableProperty, object> values = new Dictionary<BindableProperty, object>();
        readonly HashSet<BindableProperty> localValues = new HashSet<BindableProperty>();
        readonly Dictionary<BindableProperty, BindingExpression> bindings = new Dictionary<BindableProperty, BindingExpression>();
        bool bindingContextInherited = true;

        public event PropertyChangedEventHandler PropertyChanged;

        public object BindingContext
        {
            get => GetValue(BindingContextProperty);
            set => SetValue(BindingContextProperty, value);
        }

        public object GetValue(BindableProperty property)
            => values.TryGetValue(property, out var value) ? value : property.DefaultValue;

        public void SetValue(BindableProperty property, object value)
        {
            if (property == BindingContextProperty)
                bindingContextInherited = false;
            localValues.Add(property);
            if (bindings.TryGetValue(property, out var binding) && binding.Mode == BindingMode.OneWay)
                RemoveBinding(property);
            SetValueCore(property, value);
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            RemoveBinding(targetProperty);
            localValues.Add(targetProperty);
            var expression = new BindingExpression(this, targetProperty, binding);
            bindings[targetProperty] = expression;
            expression.Apply();
        }

        public void RemoveBinding(BindableProperty property)
        {
            if (bindings.TryGetValue(property, out var expression))
            {
                expression.Detach();
                bindings.Remove(property);
            }
        }

        // A style's value: it does not replace a value set locally or by a binding.
        internal void SetStyleValue(BindableProperty property, object value)
        {
            if (!localValues.Contains(property))
                SetValueCore(property, value);
        }

        // The value a binding gives: keeps the binding.
        internal void SetValueCore(BindableProperty property, object value)
        {
            value = Xaml.ValueConverter.Convert(value, property.ReturnType);
            var old = GetValue(property);
            values[property] = value;
            if (Equals(old, value))
                return;
            if (bindings.TryGetValue(property, out var binding))
                binding.TargetChanged();
            property.PropertyChanged?.Invoke(this, old, value);
            OnPropertyChanged(property.PropertyName);
        }

        internal void SetInheritedBindingContext(object context)
        {
            if (!bindingContextInherited)
                return;
            SetValueCore(BindingContextProperty, context);
        }

        void BindingContextDidChange()
        {
            foreach (var binding in bindings.Values.ToList())
                binding.Apply();
            OnBindingContextChanged();
        }

        protected virtual void OnBindingContextChanged()
        {
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path,
            BindingMode mode = BindingMode.Default, IValueConverter converter = null, string stringFormat = null)
            => self.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));
    }
}
