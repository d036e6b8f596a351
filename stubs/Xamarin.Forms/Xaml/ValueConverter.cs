// Stand-in for Xamarin.Forms' type converters: the conversions that XAML attribute strings and bound values
// need (numbers, enums, colours, thickness, grid lengths, layout options, keyboards, image sources, named font
// sizes, platform lists, implicit operators).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms.Xaml
{
    static class ValueConverter
    {
        /// <summary>
        /// These sizes are fixed, unlike Xamarin.Forms, where named font sizes come from
        /// Device.GetNamedSize and differ by platform.
        /// </summary>
        static readonly Dictionary<string, double> namedFontSizes = new Dictionary<string, double>
        {
            { "Default", 14 }, { "Micro", 10 }, { "Small", 14 }, { "Medium", 17 }, { "Large", 22 }
        };

        public static object Convert(object value, Type type)
        {
            if (value == null)
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value))
                return value;
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (value is string text)
                return FromString(text, type);
            if (type == typeof(string))
                return value.ToString();
            if (type.IsEnum)
                return Enum.ToObject(type, value);
            var implicitOperator = FindImplicit(type, value.GetType(), type) ?? FindImplicit(value.GetType(), value.GetType(), type);
            if (implicitOperator != null)
                return implicitOperator.Invoke(null, new[] { value });
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            throw new InvalidCastException($"Cannot convert {value.GetType().Name} to {type.Name}");
        }

        static MethodInfo FindImplicit(Type owner, Type from, Type to)
            => owner.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == to && m.GetParameters()[0].ParameterType.IsAssignableFrom(from));

        public static object FromString(string text, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            var value = text.Trim();
            if (type == typeof(string) || type == typeof(object))
                return text;
            if (type.IsEnum)
                return Enum.Parse(type, value, true);
            if (type == typeof(bool))
                return bool.Parse(value);
            if (type == typeof(double) && namedFontSizes.TryGetValue(value, out var fontSize))
                return fontSize;
            if (type.IsPrimitive || type == typeof(decimal))
                return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            // Only hex strings and the named static fields below are read; Xamarin.Forms also
            // accepts rgb(), rgba(), hsl() and hsla() forms, which here end in FormatException.
            if (type == typeof(Color) && (value.StartsWith("#") || !char.IsLetter(value[0])))
                return Color.FromHex(value);
            if (type == typeof(Thickness))
            {
                var parts = value.Split(',').Select(p => double.Parse(p, CultureInfo.InvariantCulture)).ToArray();
                // Three values end in IndexOutOfRangeException and values past four are ignored,
                // where the Xamarin.Forms converter rejects any count but one, two or four.
                return parts.Length == 1 ? new Thickness(parts[0])
                    : parts.Length == 2 ? new Thickness(parts[0], parts[1])
                    : new Thickness(parts[0], parts[1], parts[2], parts[3]);
            }
            if (type == typeof(GridLength))
            {
                if (value.Equals("Auto", StringComparison.OrdinalIgnoreCase))
                    return GridLength.Auto;
                if (value.EndsWith("*"))
                    return new GridLength(value.Length == 1 ? 1 : double.Parse(value.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star);
                return new GridLength(double.Parse(value, CultureInfo.InvariantCulture));
            }
            if (type == typeof(ImageSource) || type == typeof(FileImageSource))
                return ImageSource.FromFile(value);
            if (type == typeof(IList<string>))
                return value.Split(',').Select(p => p.Trim()).ToList();
            // Named values: Color.White, LayoutOptions.Center, Keyboard.Email, ...
            var field = type.GetField(value, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (field != null && field.FieldType == type)
                return field.GetValue(null);
            var property = type.GetProperty(value, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (property != null && property.PropertyType == type)
                return property.GetValue(null);
            throw new FormatException($"Cannot convert \"{text}\" to {type.Name}");
        }
    }
}
