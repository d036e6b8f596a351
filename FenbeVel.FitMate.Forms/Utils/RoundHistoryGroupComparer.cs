/*
 * Orders Syncfusion group results whose keys are exercise history view models. Nulls come first,
 * and equal set-number display text counts as equal. Otherwise groups sort by ExerciseOrder,
 * falling back to comparing the display text when both orders are 0.
 */
using FenbeVel.FitMate.Forms.ViewModels;
using Syncfusion.DataSource;
using Syncfusion.DataSource.Extensions;
using System.Collections.Generic;

namespace FenbeVel.FitMate.Forms.Utils
{
    public class RoundHistoryGroupComparer : IComparer<GroupResult>, ISortDirection
    {
        public ListSortDirection SortDirection { get; set; }
        public int Compare(GroupResult x, GroupResult y)
        {
            if (x == null)
                return y != null ? -1 : 0;
            if (y == null)
                return 1;

            var exA = x.Key as ExerciseHistoryViewModel;
            var exB = y.Key as ExerciseHistoryViewModel;

            // Equal display text is treated as the same group, whatever the ExerciseOrder values
            // are.
            if (string.Equals(exA.WorkoutSetNumberDisplay, exB.WorkoutSetNumberDisplay))
                return 0;

            // string.Compare here is culture-sensitive.
            if (exA.ExerciseOrder == 0 && exB.ExerciseOrder == 0)
                return string.Compare(exA.WorkoutSetNumberDisplay, exB.WorkoutSetNumberDisplay);

            return exA.ExerciseOrder - exB.ExerciseOrder;
        }

        /// <summary>
        /// Compare never reads SortDirection. It is set to Ascending only to satisfy
        /// ISortDirection.
        /// </summary>
        public RoundHistoryGroupComparer()
        {
            SortDirection = ListSortDirection.Ascending;
        }
    }
}
