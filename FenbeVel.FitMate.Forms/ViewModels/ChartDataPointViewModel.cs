/*
 * A single chart point: a category label, a numeric value and a tooltip, each bindable. Setters
 * raise change notification only on a real change. Category starts as an empty string, while
 * ToolTip starts as null. Because NaN never equals itself, assigning NaN to Value raises a
 * notification every time.
 */
namespace FenbeVel.FitMate.Forms.ViewModels
{
    public class ChartDataPointViewModel : ABaseViewModel
    {
        private string category = string.Empty;
        public string Category
        {
            get { return category; }
            set
            {
                if (category != value)
                {
                    category = value;
                    OnPropertyChanged(nameof(Category));
                }
            }
        }

        private double val;
        public double Value
        {
            get { return val; }
            set
            {
                if (val != value)
                {
                    val = value;
                    OnPropertyChanged(nameof(Value));
                }
            }
        }

        private string toolTip;
        public string ToolTip
        {
            get { return toolTip; }
            set
            {
                if (toolTip != value)
                {
                    toolTip = value;
                    OnPropertyChanged(nameof(ToolTip));
                }
            }
        }
    }
}
