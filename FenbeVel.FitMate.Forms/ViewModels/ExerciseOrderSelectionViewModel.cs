using Syncfusion.SfPicker.XForms;

using FenbeVel.BaseFormsLibrary.Utils;
using FenbeVel.FitMate.Forms.Models;
using FenbeVel.FitMate.Forms.Services;
using FenbeVel.FitMate.Forms.Utils;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Xamarin.Forms;

namespace FenbeVel.FitMate.Forms.ViewModels
{
    /// <summary>
    /// Lets the user pick the exercise order. The constructor offers two options, Circuit and
    /// Station. Choosing one logs the choice, pops the current page, raises the selection change
    /// and passes the chosen order to CommitAction. Setting null, or re-selecting the same order,
    /// does none of this.
    /// </summary>
    public class ExerciseOrderSelectionViewModel : ABaseViewModel
    {
        private readonly IBackgroundService backgroundService;
        public ExerciseOrderSelectionViewModel()
        {
            backgroundService = DependencyService.Get<IBackgroundService>();
            ExerciseOrders = new ObservableCollection<ExerciseOrderViewModel>();
            // The list always starts with these two entries, in this order.
            ExerciseOrders.Add(new ExerciseOrderViewModel { TargetExerciseOrder = ExerciseTrainingOrder.Circuit });
            ExerciseOrders.Add(new ExerciseOrderViewModel { TargetExerciseOrder = ExerciseTrainingOrder.Station });
        }

        /// <summary>
        /// Set by the caller to receive the chosen order; if it is null the selection is still
        /// logged and the page popped.
        /// </summary>
        public System.Action<ExerciseTrainingOrder> CommitAction { get; set; }

        private ObservableCollection<ExerciseOrderViewModel> exerciseOrders;
        public ObservableCollection<ExerciseOrderViewModel> ExerciseOrders
        {
            get => exerciseOrders;
            set
            {
                exerciseOrders = value;
                OnPropertyChanged(nameof(ExerciseOrders));
            }
        }

        private ExerciseOrderViewModel selectedExerciseOrder;
        public ExerciseOrderViewModel SelectedExerciseOrder
        {
            get => selectedExerciseOrder;
            set
            {
                // Null to null is ignored. The next condition then treats a change of null-ness,
                // or a different TargetExerciseOrder between two non-null values, as a change.
                if (value == null && selectedExerciseOrder == null)
                    return;

                if (value == null && selectedExerciseOrder != null ||
                    value != null && selectedExerciseOrder == null ||
                    value.TargetExerciseOrder != selectedExerciseOrder.TargetExerciseOrder)
                {
                    // A null value is stored without logging, navigation or notification.
                    selectedExerciseOrder = value;
                    if (selectedExerciseOrder != null)
                    {
                        LogUtil.LogEvent("ChangeExerciseOrder", new Dictionary<string, string>
                        {
                            { "NewOrder", selectedExerciseOrder.TargetExerciseOrder.ToString() }
                        });
                        
                        // The pop is started without awaiting it. The change notification and
                        // CommitAction run immediately afterwards.
                        Application.Current.MainPage.Navigation.PopAsync();
                        OnPropertyChanged(nameof(SelectedExerciseOrder));
                        CommitAction?.Invoke(selectedExerciseOrder.TargetExerciseOrder);
                    }
                }
            }
        }
    }

    public class ExerciseOrderViewModel : ABaseViewModel
    {
        /// <summary>
        /// The name and explanation below are computed from this value on each read, with no change
        /// notification of their own.
        /// </summary>
        public ExerciseTrainingOrder TargetExerciseOrder { get; set; }
        public string ExerciseOrderName { get => TargetExerciseOrder.GetDescription(); }
        public string ExerciseOrderExplain { get => TargetExerciseOrder.GetExplanation(); }

        /// <summary>
        /// A plain auto-property, so changes to it raise no change notification.
        /// </summary>
        public bool IsCurrentSelection { get; set; }
    }
}
