/*
 * Whether an exercise is measured by time (0) or by quantity (1).
 */
namespace FenbeVel.FitMate.Forms.Models
{
    public enum ExerciseType
    {
        TimeBased = 0,
        QuantityBased = 1
    }
}
