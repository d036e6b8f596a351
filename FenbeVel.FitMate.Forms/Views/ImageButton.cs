/*
 * Extends Button with bindable properties for an image, a separate image for the disabled state,
 * the image's requested width and height, and an orientation value. The class only declares and
 * stores these values and draws nothing itself.
 */
using FenbeVel.FitMate.Forms.Utils;
using Xamarin.Forms;

namespace FenbeVel.FitMate.Forms.Views
{
    // a button drawn as an image, with another image while it is disabled
    public class ImageButton : Button
    {
        /// <summary>
        /// Neither image property has a default, so both stay null until set.
        /// </summary>
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(ImageButton));
        public static readonly BindableProperty DisabledSourceProperty = BindableProperty.Create(nameof(DisabledSource), typeof(ImageSource), typeof(ImageButton));
        /// <summary>
        /// Typed int with default 0, so any value bound here must convert to a whole number.
        /// </summary>
        public static readonly BindableProperty ImageWidthRequestProperty = BindableProperty.Create(nameof(ImageWidthRequest), typeof(int), typeof(ImageButton), 0);
        public static readonly BindableProperty ImageHeightRequestProperty = BindableProperty.Create(nameof(ImageHeightRequest), typeof(int), typeof(ImageButton), 0);
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(ImageOrientation), typeof(ImageButton), ImageOrientation.ImageToLeft);

        /// <summary>
        /// Because the type has its own Source property, code that looks up a property named Source
        /// by reflection finds this image; the device runner's button naming does this.
        /// </summary>
        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public ImageSource DisabledSource
        {
            get => (ImageSource)GetValue(DisabledSourceProperty);
            set => SetValue(DisabledSourceProperty, value);
        }

        public int ImageWidthRequest
        {
            get => (int)GetValue(ImageWidthRequestProperty);
            set => SetValue(ImageWidthRequestProperty, value);
        }

        public int ImageHeightRequest
        {
            get => (int)GetValue(ImageHeightRequestProperty);
            set => SetValue(ImageHeightRequestProperty, value);
        }

        public ImageOrientation Orientation
        {
            get => (ImageOrientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }
    }
}
