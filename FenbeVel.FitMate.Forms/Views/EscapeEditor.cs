/*
 * An Editor subtype that adds no members; its constructor is empty.
 */
using Xamarin.Forms;

namespace FenbeVel.FitMate.Forms.Views
{
    public class EscapeEditor : Editor
    {
        public EscapeEditor ()
        {
        }
    }
}
