/*
 * Sorts exercises by ascending ExerciseOrder, using the difference of the two orders. A null sorts
 * before any exercise, and two nulls compare equal.
 */
using FenbeVel.FitMate.Forms.Models;
using System.Collections.Generic;

namespace FenbeVel.FitMate.Forms.Utils
{
    public class ExerciseOrderComparer : IComparer<Exercise>
    {
        public int Compare(Exercise x, Exercise y)
        {
            if (x != null && y != null)
                return x.ExerciseOrder - y.ExerciseOrder;
            else if (x != null) return 1;
            else if (y != null) return -1;
            else return 0;
        }
    }
}
