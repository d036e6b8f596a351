using FenbeVel.FitMate.Forms.Utils;
using FenbeVel.FitMate.Forms.ViewModels;
using MarcTron.Plugin.Controls;
using Xamarin.Forms;

// ReSharper disable PossibleNullReferenceException

namespace FenbeVel.FitMate.Forms.Views
{
    public partial class HistoryPage : NoStatusBarPage
    {
        public HistoryPage()
        {
            InitializeComponent();

            BindingContext = new HistoryViewModel();
        }

        private static Style GetStyle(string key)
        {
            return (Style)Application.Current.Resources[key];
        }

        private void InitializeComponent()
        {
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            NavigationPage.SetHasNavigationBar(this, false);
            BindingContext = new HistoryViewModel();

            var inverseBool = (IValueConverter)Application.Current.Resources["InverseBool"];

            var mainGrid = new Grid
            {
                StyleId = "MainGrid",
                RowSpacing = 0,
                ColumnSpacing = 0,
                BackgroundColor = Color.White,
                Margin = new Thickness(0, 10, 0, 0)
            };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(216) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(55) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // Month navigation
            var monthGrid = new Grid
            {
                Margin = new Thickness(15, 0, 15, 0),
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            monthGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(34) });
            monthGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(34) });
            monthGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            monthGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(34) });

            var prevMonthButton = new ImageButton();
            prevMonthButton.SetValue(ImageButton.SourceProperty, ImageSource.FromFile("leftsecsmall"));
            prevMonthButton.Style = GetStyle("SmallImageBttn");
            prevMonthButton.SetBinding(Button.CommandProperty, "PrevMonthCommand");
            prevMonthButton.SetValue(ImageButton.ImageHeightRequestProperty, 27);
            prevMonthButton.SetValue(ImageButton.ImageWidthRequestProperty, 27);
            monthGrid.Children.Add(prevMonthButton);

            var monthLabel = new Label();
            Grid.SetColumn(monthLabel, 1);
            monthLabel.SetBinding(Label.TextProperty, "MonthText");
            monthLabel.Style = GetStyle("BasicBoldText");
            monthLabel.HorizontalOptions = LayoutOptions.Center;
            monthLabel.VerticalOptions = LayoutOptions.Center;
            monthGrid.Children.Add(monthLabel);

            var nextMonthButton = new ImageButton();
            nextMonthButton.SetValue(ImageButton.SourceProperty, ImageSource.FromFile("rightsecsmall"));
            nextMonthButton.SetValue(ImageButton.DisabledSourceProperty, ImageSource.FromFile("rightsecsmalldisable"));
            Grid.SetColumn(nextMonthButton, 2);
            nextMonthButton.Style = GetStyle("SmallImageBttn");
            nextMonthButton.SetBinding(Button.CommandProperty, "NextMonthCommand");
            nextMonthButton.SetBinding(IsEnabledProperty, "NextMonthEnabled");
            nextMonthButton.SetValue(ImageButton.ImageHeightRequestProperty, 27);
            nextMonthButton.SetValue(ImageButton.ImageWidthRequestProperty, 27);
            monthGrid.Children.Add(nextMonthButton);

            mainGrid.Children.Add(monthGrid);

            // Week day header
            var weekDaysGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Margin = new Thickness(10, 4, 10, 0)
            };
            Grid.SetRow(weekDaysGrid, 1);
            weekDaysGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });

            var dayLetters = new[] { "S", "M", "T", "W", "T", "F", "S" };
            for (var column = 0; column < dayLetters.Length; column++)
            {
                weekDaysGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            }
            for (var column = 0; column < dayLetters.Length; column++)
            {
                var dayLabel = new Label
                {
                    Text = dayLetters[column],
                    Style = GetStyle("SmallNormalText"),
                    HorizontalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(dayLabel, column);
                weekDaysGrid.Children.Add(dayLabel);
            }

            mainGrid.Children.Add(weekDaysGrid);

            // Weeks
            var weekList = new ListView();
            Grid.SetRow(weekList, 2);
            weekList.SetBinding(ListView.ItemsSourceProperty, "Weeks");
            weekList.SetBinding(ListView.SelectedItemProperty, "CurrentWeek", BindingMode.TwoWay);
            weekList.RowHeight = 36;
            weekList.VerticalScrollBarVisibility = ScrollBarVisibility.Never;
            weekList.IsPullToRefreshEnabled = true;
            weekList.SetBinding(ListView.IsRefreshingProperty, "IsRefreshing");
            weekList.SetBinding(ListView.RefreshCommandProperty, "RefreshCommand");
            weekList.BackgroundColor = Color.White;

            var weekTemplateLoader = new WeekTemplateLoader { root = this };
            var weekTemplate = new DataTemplate(weekTemplateLoader.LoadDataTemplate);
            weekTemplateLoader.parentValues = new object[] { weekTemplate, weekList, mainGrid, this };
            weekList.ItemTemplate = weekTemplate;

            mainGrid.Children.Add(weekList);

            // Workouts
            var workoutList = new ListView { StyleId = "MainList" };
            Grid.SetRow(workoutList, 3);
            workoutList.SetBinding(ListView.ItemsSourceProperty, "Workouts");
            workoutList.SetBinding(IsVisibleProperty, new Binding("IsWorkoutHistoryEmpty", converter: inverseBool));
            workoutList.HasUnevenRows = true;
            workoutList.Margin = new Thickness(0, 10, 0, 0);
            workoutList.SetBinding(ListView.SelectedItemProperty, "SelectedWorkout", BindingMode.TwoWay);
            workoutList.BackgroundColor = Color.White;

            var workoutTemplateLoader = new WorkoutTemplateLoader { root = this };
            var workoutTemplate = new DataTemplate(workoutTemplateLoader.LoadDataTemplate);
            workoutTemplateLoader.parentValues = new object[] { workoutTemplate, workoutList, mainGrid, this };
            workoutList.ItemTemplate = workoutTemplate;

            mainGrid.Children.Add(workoutList);

            // Empty history
            var emptyLabel = new Label
            {
                Style = GetStyle("BasicNormalText"),
                Margin = new Thickness(15, 10, 15, 0)
            };
            emptyLabel.SetBinding(IsVisibleProperty, "IsWorkoutHistoryEmpty");
            emptyLabel.Text = (string)new TranslateExtension { Text = "YouDontHaveWorkoutHistoryYet" }.ProvideValue(null);
            emptyLabel.VerticalOptions = LayoutOptions.Center;
            emptyLabel.HorizontalOptions = LayoutOptions.Center;
            emptyLabel.HorizontalTextAlignment = TextAlignment.Center;
            Grid.SetRow(emptyLabel, 3);
            emptyLabel.LineBreakMode = LineBreakMode.WordWrap;
            mainGrid.Children.Add(emptyLabel);

            // Bottom menu
            var menuLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 5, 0, 10)
            };
            Grid.SetRow(menuLayout, 4);

            var mainButton = new ImageButton { Style = GetStyle("PrimaryImageBttn") };
            mainButton.SetValue(ImageButton.SourceProperty, ImageSource.FromFile("stopwatchsec"));
            mainButton.HorizontalOptions = LayoutOptions.Center;
            mainButton.Clicked += Main_OnClicked;
            mainButton.Margin = new Thickness(0, 0, 3, 0);
            menuLayout.Children.Add(mainButton);

            var historyButton = new ImageButton { Style = GetStyle("PrimaryImageBttn") };
            historyButton.SetValue(ImageButton.SourceProperty, ImageSource.FromFile("history"));
            historyButton.HorizontalOptions = LayoutOptions.Center;
            historyButton.IsEnabled = false;
            historyButton.Margin = new Thickness(3, 0, 3, 0);
            menuLayout.Children.Add(historyButton);

            var settingsButton = new ImageButton { Style = GetStyle("PrimaryImageBttn") };
            settingsButton.HorizontalOptions = LayoutOptions.Center;
            settingsButton.SetValue(ImageButton.SourceProperty, ImageSource.FromFile("settingssec"));
            settingsButton.Clicked += Settings_OnClicked;
            settingsButton.Margin = new Thickness(3, 0, 0, 0);
            menuLayout.Children.Add(settingsButton);

            var highscoreButton = new ImageButton { Style = GetStyle("PrimaryImageBttn") };
            highscoreButton.HorizontalOptions = LayoutOptions.Center;
            highscoreButton.SetValue(ImageButton.SourceProperty, ImageSource.FromFile("trophysec"));
            highscoreButton.Clicked += Highscore_OnClicked;
            highscoreButton.Margin = new Thickness(3, 0, 3, 0);
            menuLayout.Children.Add(highscoreButton);

            var exportButton = new ImageButton { Style = GetStyle("PrimaryImageBttn") };
            exportButton.HorizontalOptions = LayoutOptions.Center;
            exportButton.SetValue(ImageButton.SourceProperty, ImageSource.FromFile("connectsec"));
            exportButton.Clicked += Export_OnClicked;
            exportButton.Margin = new Thickness(3, 0, 3, 0);
            menuLayout.Children.Add(exportButton);

            mainGrid.Children.Add(menuLayout);

            // Advertising
            var adView = new MTAdView();
            Grid.SetRow(adView, 5);
            adView.SetBinding(IsVisibleProperty, new Binding("IsPremium", converter: inverseBool));
            adView.SetBinding(MTAdView.PersonalizedAdsProperty, "ShowPersonalizedAds");
            adView.SetBinding(MTAdView.AdsIdProperty, "AdId");
            mainGrid.Children.Add(adView);

            MainGrid = mainGrid;
            MainList = workoutList;

            Content = mainGrid;
        }
    }
}
