/*
 * Picks a list template per item: regular highscore rows get HighscoreTemplate, ellipsis rows get
 * EllipsisTemplate.
 */
using FenbeVel.FitMate.Forms.ViewModels;
using Xamarin.Forms;

namespace FenbeVel.FitMate.Forms.Views
{
    public class HighscoreTemplateSelector : DataTemplateSelector
    {
        public DataTemplate HighscoreTemplate { get; set; }
        public DataTemplate EllipsisTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // A null item or any object that isn't a HighscoreRowViewModel also gets the ellipsis
            // template.
            if (!(item is HighscoreRowViewModel row) || row.IsEllipsis)
                return EllipsisTemplate;

            return HighscoreTemplate;
        }
    }
}
