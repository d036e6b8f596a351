/*
 * Which part of the exercise edit page is shown: the main form or the name editing.
 */
namespace FenbeVel.FitMate.Forms.ViewModels
{
    public enum AddEditRoundDisplayMode
    {
        Main = 0,
        NameEdit = 1
    }
}
