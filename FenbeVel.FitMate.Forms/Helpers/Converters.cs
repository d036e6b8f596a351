/*
 * The XAML value converters used by bindings. All of them except InverseBoolConverter and
 * MinusTwentyConverter are one-way and throw on ConvertBack. The bool converters treat only a
 * boxed true as true, so null and any non-bool value count as false. Colour lookups read the App
 * resources by key at conversion time, so a missing key fails at that moment.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace FenbeVel.FitMate.Forms.Helpers
{
    // the value converters that App.xaml declares; the colours are App.xaml's own
    public class BoolToBgColorConverter : IValueConverter
    {
        /// <summary>
        /// SecondaryBg for true; anything else, null included, gives Transparent.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is true ? (Color)Application.Current.Resources["SecondaryBg"] : Color.Transparent;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    public class BoolToTextColorConverter : IValueConverter
    {
        /// <summary>
        /// PrimaryText for true and SecondaryText otherwise; InverseBoolToTextColorConverter swaps
        /// the two.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            (Color)Application.Current.Resources[value is true ? "PrimaryText" : "SecondaryText"];

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    public class InverseBoolToTextColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            (Color)Application.Current.Resources[value is true ? "SecondaryText" : "PrimaryText"];

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    // a colour code stored without its '#'
    public class HexStringToColorConverter : IValueConverter
    {
        /// <summary>
        /// A code without a leading '#' gets one added, so FF0000 becomes #FF0000. Null, non-text
        /// or empty values give Color.Default.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is string hex && hex.Length > 0 ? Color.FromHex(hex.StartsWith("#") ? hex : "#" + hex) : Color.Default;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    public class InverseBoolConverter : IValueConverter
    {
        /// <summary>
        /// ConvertBack applies the same negation, so the converter works in two-way bindings; null
        /// gives true.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is true);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is true);
    }

    public class MinusTwentyConverter : IValueConverter
    {
        /// <summary>
        /// Converts using the binding's culture, so 320 gives 300 and null gives -20. ConvertBack
        /// adds the 20 back, and non-numeric text throws.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => System.Convert.ToDouble(value, culture) - 20;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => System.Convert.ToDouble(value, culture) + 20;
    }

    // a round history group's key is "<sort key>$*$*$<title>": the header shows the title
    public class RoundHistoryGroupHeaderConverter : IValueConverter
    {
        const string Separator = "$*$*$";

        /// <summary>
        /// Keeps what follows the first separator, so 0001$*$*$Legs shows Legs. A key without the
        /// separator is shown whole, and null shows empty text.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var key = value?.ToString() ?? string.Empty;
            var index = key.IndexOf(Separator, StringComparison.Ordinal);
            return index < 0 ? key : key.Substring(index + Separator.Length);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    public class TextToBoolConverter : IValueConverter
    {
        /// <summary>
        /// Blank or whitespace-only text, null, or a non-string value gives false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !string.IsNullOrWhiteSpace(value as string);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
