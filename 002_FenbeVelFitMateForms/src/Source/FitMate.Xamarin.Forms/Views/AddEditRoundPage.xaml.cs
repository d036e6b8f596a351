using FenbeVel.FitMate.Forms.Utils;
using FenbeVel.FitMate.Forms.ViewModels;
using System;
using Syncfusion.SfPicker.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;

namespace FenbeVel.FitMate.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddEditRoundPage : ContentPage
    {
		public AddEditRoundPage ()
        {
            InitializeComponent ();
        }

        public AddEditRoundViewModel ViewModel => BindingContext as AddEditRoundViewModel;

        private async void NextPickerButton_Clicked(object sender, EventArgs e)
        {
            await System.Threading.Tasks.Task.Delay(10);
            var nextIndex = ViewModel.ActiveRoundIndex + 1;

            if (nextIndex >= ViewModel.Rounds.Count)
            {
                nextIndex = 0;
            }

            ViewModel.ActiveRoundIndex = nextIndex;
            RoundPicker.SelectedIndex = nextIndex;
        }

        private async void PreviousPickerButton_Clicked(object sender, EventArgs e)
        {
            await System.Threading.Tasks.Task.Delay(10);
            var nextIndex = ViewModel.ActiveRoundIndex - 1;

            if (nextIndex < 0)
            {
                nextIndex = ViewModel.Rounds.Count - 1;
            }

            ViewModel.ActiveRoundIndex = nextIndex;
            RoundPicker.SelectedIndex = nextIndex;
        }

        private void RoundPicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.NewValue != e.OldValue && !(ViewModel == null))
            {
                ViewModel.ActiveRoundIndex = RoundPicker.SelectedIndex;
            }
        }

        private async void AddNewRoundButton_Clicked(object sender, EventArgs e)
        {
            NameInput.Text = "ラウンド名" + ViewModel.Rounds.Count;
            QuantityStepPicker.SelectedIndex = 0;
            SetAnnouncePicker.SelectedIndex = 0;
            RestAnnouncePicker.SelectedIndex = 0;

            await CreateModal.TranslateTo(0, 0, 400, Easing.CubicInOut);
        }

        private async void RoundListTemplate_Deleted(object sender, EventArgs e)
        {
            if (RoundList.SelectedItem == null)
            {
                return;
            }
            var selected = (UserRound)RoundList.SelectedItem;

            if (!(await DisplayAlert("削除の確認", $"{selected.Round.Name}を削除しますか？\nこの操作は取り消すことができません", "OK", "キャンセル")))
            {
                return;
            }

            ViewModel.DeleteRoundCommand.Execute(selected);
        }

        private async void CloseCreateClicked(object sender, EventArgs e)
        {
            await CreateModal.TranslateTo(0, 500, 400, Easing.CubicInOut);

            await System.Threading.Tasks.Task.Delay(500);
            NameInput.Text = string.Empty;
            QuantityStepPicker.SelectedIndex = -1;
            SetAnnouncePicker.SelectedIndex = -1;
            RestAnnouncePicker.SelectedIndex = -1;
        }

        private async void SaveCreateClicked(object sender, EventArgs e)
        {
            if (QuantityStepPicker.SelectedIndex == -1 || SetAnnouncePicker.SelectedIndex == -1 || RestAnnouncePicker.SelectedIndex == -1)
            {
                await DisplayAlert("入力エラー", "※にも項目を入力してください", "OK");
                return;
            }

            await ViewModel.SaveRoundCommand.ExecuteAsync(new Round
            {
                Name = NameInput.Text,
                Quantity = (int)QuantityStepPicker.SelectedItem,
                QuantityStep = (int)QuantityStepPicker.SelectedItem,
                RestLength = 60,
                SetLength = 60,
                SetAnnouncement = (int)SetAnnouncePicker.SelectedItem,
                RestAnnouncement = (int)RestAnnouncePicker.SelectedItem
            });

            await System.Threading.Tasks.Task.Delay(500);
            NameInput.Text = string.Empty;
            QuantityStepPicker.SelectedIndex = -1;
            SetAnnouncePicker.SelectedIndex = -1;
            RestAnnouncePicker.SelectedIndex = -1;
        }

        private void RoundNameEdit_Tapped(object sender, EventArgs e)
        {
            var round = (sender as Label).BindingContext as UserRound;
            NameEditInput.Text = round.Round.Name;
            EditModal.IsOpen = true;
        }

        private void CloseEditButton_Clicked(object sender, EventArgs e)
        {
            EditModal.IsOpen = false;
            NameEditInput.Text = string.Empty;
        }

        private async void OpenTouroku()
        {
            await System.Threading.Tasks.Task.Delay(100);
            NameInput.Text = "ラウンド名" + ViewModel.Rounds.Count;
            QuantityStepPicker.SelectedIndex = 0;
            SetAnnouncePicker.SelectedIndex = 0;
            RestAnnouncePicker.SelectedIndex = 0;

            await CreateModal.TranslateTo(0, 0, 400, Easing.CubicInOut);
        }

        private DataTemplate CreateRoundCellTemplate()
        {
            return new DataTemplate(() =>
            {
                var label = new Label
                {
                    Margin = new Thickness(15, 0, 15, 0),
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    VerticalOptions = LayoutOptions.Center
                };
                label.SetBinding(Label.TextProperty, "Text");

                if (Resources.TryGetValue("BasicNormalText", out var style)
                    || (Application.Current != null && Application.Current.Resources.TryGetValue("BasicNormalText", out style)))
                {
                    label.Style = (Style)style;
                }

                var layout = new StackLayout
                {
                    Spacing = 0,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                layout.SetBinding(VisualElement.BackgroundColorProperty, "BgColor");
                layout.Children.Add(label);

                return new ViewCell
                {
                    Height = 40,
                    View = layout
                };
            });
        }
    }
}
