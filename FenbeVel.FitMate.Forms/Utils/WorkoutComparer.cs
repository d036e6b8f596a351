/*
 * Orders workouts by ascending GroupId, placing null before any non-null workout and treating two
 * nulls as equal.
 */
using System.Collections.Generic;
using FenbeVel.FitMate.Forms.Models;

namespace FenbeVel.FitMate.Forms.Utils {
    public class WorkoutComparer : IComparer<Workout>
    {
        public int Compare ( Workout x, Workout y ) {
            if ( x != null && y != null )
                return x.GroupId - y.GroupId;
            else if ( x != null )
                return 1;
            if ( y != null )
                return -1;
            return 0;
        }
    }
}
