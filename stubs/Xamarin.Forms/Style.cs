// Stand-in for Xamarin.Forms' Style (BasedOn, setters, TargetType), Setter and ResourceDictionary. A style's
// values give way to values set locally or by a binding.
using System;
using System.Collections.Generic;

namespace Xamarin.Forms
{
    [ContentProperty("Value")]
    public sealed class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
    }

    [ContentProperty("Setters")]
    public sealed class Style
    {
        public Style()
        {
        }

        public Style(Type targetType)
        {
            TargetType = targetType;
        }

        public Type TargetType { get; set; }
        public Style BasedOn { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();

        internal void Apply(BindableObject target)
        {
            BasedOn?.Apply(target);
            foreach (var setter in Setters)
            {
                if (setter.Property != null && (setter.Value != null || !setter.Property.ReturnType.IsValueType))
                    target.SetStyleValue(setter.Property, setter.Value);
            }
        }
    }

    public class ResourceDictionary : Dictionary<string, object>
    {
    }
}
