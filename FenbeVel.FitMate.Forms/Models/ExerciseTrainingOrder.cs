/*
 * Round order of a session: Circuit (0) or Station (1).
 */
namespace FenbeVel.FitMate.Forms.Models
{
    public enum ExerciseTrainingOrder
    {
        Circuit = 0,
        Station = 1
    }
}
