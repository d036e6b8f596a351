/*
 * The clock's phase: NA, Warmup, Set or Rest, numbered 0–3.
 */
namespace FenbeVel.FitMate.Forms.Models
{
    public enum ProgressType
    {
        NA = 0,
        Warmup = 1,
        Set = 2,
        Rest = 3
    }
}
