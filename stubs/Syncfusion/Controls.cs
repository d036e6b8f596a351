// Stand-in for Syncfusion's SfBorder (Syncfusion.XForms.Border) and SfLinearProgressBar (Syncfusion.XForms.ProgressBar):
// plain content views that hold their values.
using Xamarin.Forms;

namespace Syncfusion.XForms.Border
{
    public class SfBorder : ContentView
    {
        /// <summary>
        /// Plain properties here, so a binding cannot set them, unlike Syncfusion, where these are
        /// bindable properties.
        /// </summary>
        public double BorderWidth { get; set; }
        public Thickness CornerRadius { get; set; }
    }
}

namespace Syncfusion.XForms.ProgressBar
{
    public abstract class ProgressBarBase : ContentView
    {
        public static readonly BindableProperty ProgressProperty = BindableProperty.Create(nameof(Progress), typeof(double), typeof(ProgressBarBase), 0d);

        public double Progress
        {
            get => (double)GetValue(ProgressProperty);
            set => SetValue(ProgressProperty, value);
        }

        public Color ProgressColor { get; set; }
        public double AnimationDuration { get; set; }
    }

    public class SfLinearProgressBar : ProgressBarBase
    {
    }
}
