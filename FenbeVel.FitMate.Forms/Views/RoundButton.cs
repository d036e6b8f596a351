/*
 * A Xamarin.Forms Button subclass that adds no behavior.
 */
namespace FenbeVel.FitMate.Forms.Views
{
    public class RoundButton : Xamarin.Forms.Button
    {
        /// <summary>
        /// Only calls the base constructor.
        /// </summary>
        public RoundButton() : base()
        {
        }
    }
}
