/*
 * Bindable pair of an exercise name string, starting empty, and a background colour, starting
 * white; each notifies only on change.
 */
using Xamarin.Forms;

namespace FenbeVel.FitMate.Forms.ViewModels
{
    public class ExerciseNameViewModel : ABaseBaseViewModel
    {
        private string text = string.Empty;
        public string Text
        {
            get { return text; }
            set
            {
                if (text != value)
                {
                    text = value;
                    OnPropertyChanged(nameof(Text));
                }
            }
        }

        private Color bgColor = Color.White;
        public Color BgColor
        {
            get { return bgColor; }
            set
            {
                if (bgColor != value)
                {
                    bgColor = value;
                    OnPropertyChanged(nameof(BgColor));
                }
            }
        }
    }
}
