/*
 * A modal page for choosing a minutes-and-seconds duration for a warmup, set or rest, either from
 * a wheel picker or from six suggested-time buttons. The constructor titles the page, pads any
 * preset values to two digits and loads them into the view model and picker. Picker changes keep
 * the view model's SelectedDuration current. Every confirming button goes through
 * SuggestedTime_OnClick, which closes the page, passes minutes and seconds to the caller's
 * callback and records the choice as a suggestion.
 */
using System;
using System.Collections.ObjectModel; 
using FenbeVel.FitMate.Forms.Models; 
using FenbeVel.FitMate.Forms.Resources; 
using FenbeVel.FitMate.Forms.ViewModels;
using FenbeVel.FitMate.Forms.Views; 
using Syncfusion.SfPicker.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FenbeVel.FitMate.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimePickerPage : ContentPage
    {
        /// <summary>
        /// Supplied by the opener. When it is null, choosing a time only closes the page and
        /// nothing is recorded.
        /// </summary>
        private Action<string, string, string> commitAction;

        public TimePickerPage(ProgressType type, string[] selectedValues = null, Action<string, string, string> commitAction = null)
        {
            InitializeComponent();

            SetTitle(type);

            // Presets with fewer than two entries are ignored, so the view model keeps its own
            // selection.
            if (selectedValues != null && selectedValues.Length >= 2)
            {
                for (int i = 0; i < selectedValues.Length; i++)
                {
                    // Single-character values get a leading zero, so "5" becomes "05" and matches
                    // the two-digit "mm:ss" form. The padding is written back into the caller's
                    // array.
                    if (selectedValues[i].Length == 1)
                    {
                        selectedValues[i] = $"0{selectedValues[i]}";
                    }
                }

                TimePickerViewModel viewModel = (TimePickerViewModel)BindingContext;
                viewModel.SelectedDuration = new ObservableCollection<object>(selectedValues);
                // The picker is given the same collection the view model holds, so both start from
                // the preset.
                DurationPicker.SelectedItem = viewModel.SelectedDuration;
                // Only the first two entries seed the suggestions; {"01","30"} gives "01:30".
                viewModel.ConstructSuggestedDurationTexts($"{selectedValues[0]}:{selectedValues[1]}");
            }
            this.commitAction = commitAction;
        }

        void Handle_SelectionChanged(object sender, Syncfusion.SfPicker.XForms.SelectionChangedEventArgs e)
        {
            // Stores the picker's new selection so that OK_OnClicked reads the latest wheel
            // values.
            var list = e.NewValue as ObservableCollection<object>;
            TimePickerViewModel viewModel = (TimePickerViewModel)BindingContext;
            viewModel.SelectedDuration = list;
        }

        private void SetTitle(ProgressType type)
        {
            // Any other type leaves Title unchanged.
            switch (type)
            {
                case ProgressType.Warmup:
                    Title = AppResources.Warmup;
                    break;
                case ProgressType.Set:
                    Title = AppResources.Set;
                    break;
                case ProgressType.Rest:
                    Title = AppResources.Rest;
                    break;
            }
        }

        void Cancel_OnClicked(object sender, EventArgs e)
        {
            Navigation.PopModalAsync();
        }

        void OK_OnClicked(object sender, EventArgs e)
        {
            var viewModel = (TimePickerViewModel)BindingContext;
            // Sends the first two selected entries both joined as "mm:ss" and separately, matching
            // what the suggestion buttons pass.
            SuggestedTime_OnClick($"{viewModel.SelectedDuration[0]}:{viewModel.SelectedDuration[1]}", $"{viewModel.SelectedDuration[0]}", $"{viewModel.SelectedDuration[1]}");
        }

        void SuggestedTime1_OnClicked(object sender, EventArgs e)
        {
            var viewModel = (TimePickerViewModel)BindingContext;
            // Each suggestion is split on ':'; "02:00" gives minutes "02" and seconds "00".
            string[] time = viewModel.SuggestedTime1.Split(':');
            SuggestedTime_OnClick(viewModel.SuggestedTime1, time[0], time[1]);
        }

        void SuggestedTime2_OnClicked(object sender, EventArgs e)
        {
            var viewModel = (TimePickerViewModel)BindingContext;
            string[] time = viewModel.SuggestedTime2.Split(':');
            SuggestedTime_OnClick(viewModel.SuggestedTime2, time[0], time[1]);
        }

        void SuggestedTime3_OnClicked(object sender, EventArgs e)
        {
            var viewModel = (TimePickerViewModel)BindingContext;
            string[] time = viewModel.SuggestedTime3.Split(':');
            SuggestedTime_OnClick(viewModel.SuggestedTime3, time[0], time[1]);
        }

        void SuggestedTime4_OnClicked(object sender, EventArgs e)
        {
            var viewModel = (TimePickerViewModel)BindingContext;
            string[] time = viewModel.SuggestedTime4.Split(':');
            SuggestedTime_OnClick(viewModel.SuggestedTime4, time[0], time[1]);
        }

        void SuggestedTime5_OnClicked(object sender, EventArgs e)
        {
            var viewModel = (TimePickerViewModel)BindingContext;
            string[] time = viewModel.SuggestedTime5.Split(':');
            SuggestedTime_OnClick(viewModel.SuggestedTime5, time[0], time[1]);
        }

        void SuggestedTime6_OnClicked(object sender, EventArgs e)
        {
            var viewModel = (TimePickerViewModel)BindingContext;
            string[] time = viewModel.SuggestedTime6.Split(':');
            SuggestedTime_OnClick(viewModel.SuggestedTime6, time[0], time[1]);
        }

        void SuggestedTime_OnClick(string combine, string min, string sec)
        {
            // The pop is not awaited, so the callback runs while the page is still closing.
            Navigation.PopModalAsync();
            if (commitAction != null)
            {
                var viewModel = (TimePickerViewModel)BindingContext;
                // The first argument is always "0". The suggestion list is updated only after the
                // callback returns.
                commitAction(0.ToString(), min, sec);
                viewModel.AddSuggestedTime(combine);
            }
        }
    }
}
