/*
 * Wraps a Workout for the selection list: the constructor copies its name and group id and builds
 * a one-line Summary of warmup and exercise count. The Workout itself is kept as MirrorWorkout,
 * which the selection view model reads when it selects or deletes a workout.
 */
using System.Text;
using FenbeVel.FitMate.Forms.Models;
using FenbeVel.FitMate.Forms.Resources;
using FenbeVel.FitMate.Forms.Utils;
using Xamarin.Forms;

namespace FenbeVel.FitMate.Forms.ViewModels
{
    public class WorkoutViewModel : ABaseBaseViewModel
    {
        private int groupId;
        private string workoutName;
        private string summary;
        private Workout mirrorWorkout;
        private ExerciseTrainingOrder exerciseOrder;

        public int GroupId
        {
            get { return groupId; }
            set
            {
                if (groupId != value)
                {
                    groupId = value; OnPropertyChanged(nameof(GroupId));
                }
            }
        }

        public string WorkoutName
        {
            get { return workoutName; }
            set
            {
                if (workoutName != value)
                {
                    workoutName = value; OnPropertyChanged(nameof(WorkoutName));
                }
            }
        }

        public string Summary
        {
            get { return summary; }
            set
            {
                if (summary != value)
                {
                    summary = value;OnPropertyChanged(nameof(Summary));
                }
            }
        }

        /// <summary>
        /// Raises no change notification; the constructor sets it and callers only read it.
        /// </summary>
        public Workout MirrorWorkout
        {
            get { return mirrorWorkout; }
            set { mirrorWorkout = value; }
        }

        /// <summary>
        /// Delegates to GetDescription on the order copied from the workout.
        /// </summary>
        public string ExerciseOrderString
        {
            get
            {
                return exerciseOrder.GetDescription();
            }
        }

        public WorkoutViewModel(Workout wo)
        {
            // With a null workout nothing is set: name, summary and MirrorWorkout stay null and
            // GroupId stays 0.
            if (wo != null)
            {
                WorkoutName = wo.GroupName;
                GroupId = wo.GroupId;
                exerciseOrder = wo.ExerciseOrder;
                // Example: no warmup and three exercises gives the NoWarmupCap text, a comma, then
                // "3" and the Exercises text. Exactly one exercise uses the singular ExerciseNoCap
                // text.
                StringBuilder builder = new StringBuilder();
                if (wo.HasWarmupTime)
                {
                    builder.Append(DateTimeUtil.TotalSecToShortenString(wo.TotalWarmupSec) + " " + AppResources.WarmupNoCap);
                }
                else
                {
                    builder.Append(AppResources.NoWarmupCap);
                }

                builder.Append(", ");
                if (wo.Exercises == null || wo.Exercises.Count == 0)
                {
                    builder.Append(AppResources.NoExerciseNoCap);
                }
                else if (wo.Exercises.Count == 1)
                {
                    builder.Append("1 " + AppResources.ExerciseNoCap);
                }
                else
                {
                    builder.Append($"{wo.Exercises.Count} {AppResources.Exercises}");
                }
                Summary = builder.ToString();
                mirrorWorkout = wo;
            }
        }
    }
}
