/*
 * Declares an Entry subclass that adds no behavior beyond Xamarin.Forms Entry.
 */
using Xamarin.Forms;

namespace FenbeVel.FitMate.Forms.Views
{
    public class SelectAllEntry : Entry
    {
        public SelectAllEntry()
        {
        }
    }
}
