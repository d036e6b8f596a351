// Stand-in for Xamarin.Forms' value types and enums that FitMate sets: Color, Thickness, GridLength,
// LayoutOptions, Keyboard, text/scroll/flex enums.
using System;
using System.Globalization;

namespace Xamarin.Forms
{
    public struct Color : IEquatable<Color>
    {
        public static readonly Color Default = new Color(-1, -1, -1, -1);
        public static readonly Color Transparent = new Color(1, 1, 1, 0);
        public static readonly Color White = new Color(1, 1, 1, 1);

        /// <summary>
        /// Components are stored as given, unlike the Xamarin.Forms constructor, which clamps each
        /// one to 0–1; only Default holds -1 values here.
        /// </summary>
        public Color(double r, double g, double b, double a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }

        // "RGB", "ARGB", "RRGGBB" or "AARRGGBB", with or without '#'.
        public static Color FromHex(string hex)
        {
            hex = hex.Trim().TrimStart('#');
            if (hex.Length == 3 || hex.Length == 4)
            {
                var expanded = "";
                foreach (var c in hex)
                    expanded += new string(c, 2);
                hex = expanded;
            }
            if (hex.Length == 6)
                hex = "FF" + hex;
            if (hex.Length != 8)
                return Default;
            var argb = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return new Color(((argb >> 16) & 0xFF) / 255d, ((argb >> 8) & 0xFF) / 255d, (argb & 0xFF) / 255d, (argb >> 24) / 255d);
        }

        public bool Equals(Color other) => R == other.R && G == other.G && B == other.B && A == other.A;
        public override bool Equals(object obj) => obj is Color other && Equals(other);
        public override int GetHashCode() => (R, G, B, A).GetHashCode();
        public static bool operator ==(Color color1, Color color2) => color1.Equals(color2);
        public static bool operator !=(Color color1, Color color2) => !color1.Equals(color2);

        /// <summary>
        /// Gives "Default" or "#AARRGGBB" with each channel truncated to 0–255, so White gives
        /// "#FFFFFFFF", unlike Xamarin.Forms, whose ToString prints a bracketed list of A, R, G, B,
        /// hue, saturation and luminosity.
        /// </summary>
        public override string ToString() => this == Default ? "Default"
            : $"#{(int)(A * 255):X2}{(int)(R * 255):X2}{(int)(G * 255):X2}{(int)(B * 255):X2}";
    }

    public struct Thickness : IEquatable<Thickness>
    {
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize)
        {
        }

        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize)
        {
        }

        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }

        public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);

        public bool Equals(Thickness other) => Left == other.Left && Top == other.Top && Right == other.Right && Bottom == other.Bottom;
        public override bool Equals(object obj) => obj is Thickness other && Equals(other);
        public override int GetHashCode() => (Left, Top, Right, Bottom).GetHashCode();
    }

    public enum GridUnitType
    {
        Absolute,
        Star,
        Auto
    }

    public struct GridLength : IEquatable<GridLength>
    {
        public static GridLength Auto => new GridLength(1, GridUnitType.Auto);
        public static GridLength Star => new GridLength(1, GridUnitType.Star);

        public GridLength(double value) : this(value, GridUnitType.Absolute)
        {
        }

        /// <summary>
        /// Nothing checks value here, unlike Xamarin.Forms, which throws ArgumentException for a
        /// negative or NaN length.
        /// </summary>
        public GridLength(double value, GridUnitType type)
        {
            Value = value;
            GridUnitType = type;
        }

        public double Value { get; }
        public GridUnitType GridUnitType { get; }

        public bool Equals(GridLength other) => Value == other.Value && GridUnitType == other.GridUnitType;
        public override bool Equals(object obj) => obj is GridLength other && Equals(other);
        public override int GetHashCode() => (Value, GridUnitType).GetHashCode();
    }

    public enum LayoutAlignment
    {
        Start,
        Center,
        End,
        Fill
    }

    public struct LayoutOptions : IEquatable<LayoutOptions>
    {
        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);

        public LayoutOptions(LayoutAlignment alignment, bool expands)
        {
            Alignment = alignment;
            Expands = expands;
        }

        public LayoutAlignment Alignment { get; }
        public bool Expands { get; }

        public bool Equals(LayoutOptions other) => Alignment == other.Alignment && Expands == other.Expands;
        public override bool Equals(object obj) => obj is LayoutOptions other && Equals(other);
        public override int GetHashCode() => (Alignment, Expands).GetHashCode();
    }

    public class Keyboard
    {
        Keyboard(string name)
        {
            Name = name;
        }

        public static Keyboard Default { get; } = new Keyboard(nameof(Default));
        public static Keyboard Email { get; } = new Keyboard(nameof(Email));
        public static Keyboard Numeric { get; } = new Keyboard(nameof(Numeric));

        public string Name { get; }
    }

    public enum TextAlignment
    {
        Start,
        Center,
        End
    }

    public enum LineBreakMode
    {
        NoWrap,
        WordWrap,
        CharacterWrap,
        HeadTruncation,
        TailTruncation,
        MiddleTruncation
    }

    [Flags]
    public enum FontAttributes
    {
        None = 0,
        Bold = 1,
        Italic = 2
    }

    public enum StackOrientation
    {
        Vertical,
        Horizontal
    }

    public enum ScrollOrientation
    {
        Vertical,
        Horizontal,
        Both
    }

    public enum ScrollToPosition
    {
        MakeVisible,
        Start,
        Center,
        End
    }

    public enum SeparatorVisibility
    {
        Default,
        None
    }

    public enum ScrollBarVisibility
    {
        Default,
        Always,
        Never
    }

    public enum ClearButtonVisibility
    {
        Never,
        WhileEditing
    }

    public enum FlowDirection
    {
        MatchParent,
        LeftToRight,
        RightToLeft
    }

    public enum FlexDirection
    {
        Row,
        RowReverse,
        Column,
        ColumnReverse
    }

    public enum FlexJustify
    {
        Start = 1,
        Center,
        End,
        SpaceBetween,
        SpaceAround,
        SpaceEvenly
    }

    public enum FlexWrap
    {
        NoWrap,
        Wrap,
        Reverse
    }
}
