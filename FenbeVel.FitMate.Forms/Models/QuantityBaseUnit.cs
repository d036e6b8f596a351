/*
 * The quantity unit of an exercise, numbered 0–5 as stored.
 */
namespace FenbeVel.FitMate.Forms.Models
{
    public enum QuantityBaseUnit
    {
        Rep = 0,
        Lb = 1,
        Kg = 2,
        Km = 3,
        Mile = 4,
        Lap = 5
    }
}
