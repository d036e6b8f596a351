/*
 * Names the two display modes the main page's view model switches between.
 */
namespace FenbeVel.FitMate.Forms.ViewModels
{
    public enum MainDisplayMode
    {
        Main = 0,
        WorkoutSettings = 1
    }
}
