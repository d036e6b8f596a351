/*
 * What a set announces: nothing, its time, or its quantity step (0–2).
 */
namespace FenbeVel.FitMate.Forms.Models
{
    public enum ExerciseSetAnnouncementType
    {
        None = 0,
        Time = 1,
        QuantityStep = 2
    }
}
