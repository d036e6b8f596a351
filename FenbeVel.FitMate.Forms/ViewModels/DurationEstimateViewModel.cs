/*
 * Display model for a workout duration estimate. It holds preformatted strings for the warmup, the
 * set count, the per-set duration and the total, plus the exercises that make up the estimate. The
 * string setters raise change notification only when the value differs. The Exercises setter
 * always raises it, even when given the same instance. Exercises starts as an empty collection
 * rather than null.
 */
using System.Collections.ObjectModel;

namespace FenbeVel.FitMate.Forms.ViewModels
{
    public class DurationEstimateViewModel : ABaseViewModel
    {
        private string warmupDuration;
        public string WarmupDuration
        {
            get { return warmupDuration; }
            set
            {
                if (warmupDuration != value)
                {
                    warmupDuration = value;
                    OnPropertyChanged(nameof(WarmupDuration));
                }
            }
        }

        private string numOfWorkoutSets;
        public string NumOfWorkoutSets
        {
            get { return numOfWorkoutSets; }
            set
            {
                if (numOfWorkoutSets != value)
                {
                    numOfWorkoutSets = value;
                    OnPropertyChanged(nameof(NumOfWorkoutSets));
                }
            }
        }

        private string durationPerSet;
        public string DurationPerSet
        {
            get { return durationPerSet; }
            set
            {
                if (durationPerSet != value)
                {
                    durationPerSet = value;
                    OnPropertyChanged(nameof(DurationPerSet));
                }
            }
        }

        private string totalDuration;
        public string TotalDuration
        {
            get { return totalDuration; }
            set
            {
                if (totalDuration != value)
                {
                    totalDuration = value;
                    OnPropertyChanged(nameof(TotalDuration));
                }
            }
        }

        private ObservableCollection<ExerciseViewModel> exercises = new ObservableCollection<ExerciseViewModel>();
        public ObservableCollection<ExerciseViewModel> Exercises
        {
            get => exercises;
            set
            {
                // Unlike the string properties, there is no equality check here, so any assignment
                // notifies bindings to reload the list.
                exercises = value;
                OnPropertyChanged(nameof(Exercises));
            }
        }
    }
}
