/*
 * Values that name what opened the workout setup page.
 */
namespace FenbeVel.FitMate.Forms.Utils
{
    public enum WorkoutSetupPageOrigin
    {
        FirstRun, Main, WorkoutSelection, WorkoutSelectionAfterDeletion, Migration_1
    }
}
