using System;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
using Syncfusion.SfPicker.XForms;

using FenbeVel.FitMate.ModelLib;
using FenbeVel.FitMate.Forms.ViewModels;
using FenbeVel.FitMate.Forms.Utils;
using FenbeVel.FitMate.Forms.Config;

using ModelLib = FenbeVel.FitMate.ModelLib;
using static Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

namespace FenbeVel.FitMate.Forms.Views
{
  public partial class SecondSetupPage : ContentPage
  {
    public SecondSetupPage()
    {
      InitializeComponent();

      NavigationPage.SetBackButtonTitle(this, "");
      On<iOS>().SetUseSafeArea(true);

      BindingContext = _vm = new SecondSetupViewModel();
    }

    public void SetupWGSaveSuccessFunc(Func<WorkoutGroup, bool> func)
    {
      _vm.WorkoutGroupSaveSuccess = func;
    }

    private void InitializeComponent()
    {
      SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
      BindingContext = new SecondSetupViewModel();

      MainGrid = new Grid();
      MainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
      MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
      MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

      ExerciseList = new ListView
      {
        SeparatorVisibility = SeparatorVisibility.None,
        HasUnevenRows = true,
        Margin = new Thickness(0, 15, 0, 15),
        BackgroundColor = Color.White
      };
      ExerciseList.SetBinding(ListView.ItemsSourceProperty, "Exercises");

      var headerStack = new StackLayout
      {
        Orientation = StackOrientation.Vertical,
        VerticalOptions = LayoutOptions.Start,
        Spacing = 0
      };

      // Workout name and estimated duration
      var nameStack = CreateCardStack();
      nameStack.Children.Add(new Label
      {
        Text = Translate("WorkoutName"),
        Margin = new Thickness(10, 10, 10, 0),
        Style = Resource<Style>("BasicBoldText")
      });
      nameStack.Children.Add(new Label
      {
        Text = Translate("Max30Chars"),
        Style = Resource<Style>("SmallSecondaryNormalText"),
        Margin = new Thickness(10, 0, 10, 0)
      });

      NameInput = new SelectAllEntry
      {
        Margin = new Thickness(10, 5, 10, 0),
        Placeholder = Translate("EnterAFriendlyName"),
        Style = Resource<Style>("KZEntry"),
        FontSize = 18
      };
      NameInput.SetBinding(Entry.TextProperty, "NewWorkoutName", BindingMode.TwoWay);
      NameInput.TextChanged += NameInput_OnTextChanged;
      nameStack.Children.Add(NameInput);

      nameStack.Children.Add(new Label
      {
        Text = Translate("EstimateWorkoutDuration"),
        Style = Resource<Style>("BasicBoldText"),
        Margin = new Thickness(10, 10, 10, 0)
      });

      var durationGrid = CreateRowGrid(new Thickness(10, 0, 10, 0), new GridLength(34), GridLength.Star, new GridLength(34));
      var durationLabel = new Label
      {
        VerticalOptions = LayoutOptions.Center,
        FontSize = 18
      };
      durationLabel.SetBinding(Label.TextProperty, "EstimateTotalWorkoutDurationDisplay");
      durationLabel.SetBinding(Label.TextColorProperty, "PrimaryText");
      durationGrid.Children.Add(durationLabel);

      var durationInfoButton = new ImageButton { Style = Resource<Style>("SmallImageBttn") };
      durationInfoButton.SetValue(ImageButton.SourceProperty, ImageSource.FromFile("infosmall"));
      Grid.SetColumn(durationInfoButton, 1);
      durationInfoButton.Clicked += EstDurationInfo_OnClicked;
      durationGrid.Children.Add(durationInfoButton);
      nameStack.Children.Add(durationGrid);

      nameStack.Children.Add(new Label
      {
        Text = Translate("Welcome7"),
        Style = Resource<Style>("SmallSecondaryNormalText"),
        LineBreakMode = LineBreakMode.WordWrap,
        Margin = new Thickness(10, 0, 10, 10)
      });
      headerStack.Children.Add(CreateCard(nameStack));

      // Warm-up
      headerStack.Children.Add(CreateSectionLabel("WarmupCap"));

      var warmupStack = CreateCardStack();
      warmupStack.Children.Add(new Label
      {
        Text = Translate("WarmupGoal"),
        Style = Resource<Style>("BasicBoldText"),
        Margin = new Thickness(10, 10, 10, 0)
      });

      var hasWarmupGrid = CreateRowGrid(new Thickness(10, 0, 10, 0), new GridLength(34), GridLength.Star, GridLength.Auto);
      var hasWarmupLabel = new Label
      {
        Text = Translate("HasWarmupTime"),
        VerticalOptions = LayoutOptions.Center,
        Style = Resource<Style>("BasicNormalText")
      };
      hasWarmupLabel.SetBinding(Label.TextColorProperty, "PrimaryText");
      hasWarmupGrid.Children.Add(hasWarmupLabel);

      var hasWarmupSwitch = new Switch { VerticalOptions = LayoutOptions.Center };
      Grid.SetColumn(hasWarmupSwitch, 1);
      hasWarmupSwitch.SetBinding(Switch.IsToggledProperty, "HasWarmupTime");
      hasWarmupGrid.Children.Add(hasWarmupSwitch);
      warmupStack.Children.Add(hasWarmupGrid);

      var warmupTimeGrid = CreateRowGrid(new Thickness(10, 5, 10, 0), new GridLength(34), GridLength.Star, new GridLength(34));
      var warmupTimeLabel = new Label
      {
        VerticalOptions = LayoutOptions.Center,
        FontSize = 18
      };
      warmupTimeLabel.SetBinding(Label.TextProperty, "WarmupDisplay");
      warmupTimeLabel.SetBinding(Label.TextColorProperty, "HasWarmupTime", converter: Resource<IValueConverter>("BoolToTextColor"));
      warmupTimeGrid.Children.Add(warmupTimeLabel);

      var warmupTimeButton = new ImageButton { Style = Resource<Style>("SmallImageBttn") };
      warmupTimeButton.SetValue(ImageButton.SourceProperty, ImageSource.FromFile("editsmall"));
      warmupTimeButton.SetValue(ImageButton.DisabledSourceProperty, ImageSource.FromFile("editsmalldisable"));
      Grid.SetColumn(warmupTimeButton, 1);
      warmupTimeButton.SetBinding(VisualElement.IsEnabledProperty, "HasWarmupTime");
      warmupTimeButton.Clicked += WarmupTime_OnClicked;
      warmupTimeGrid.Children.Add(warmupTimeButton);
      warmupStack.Children.Add(warmupTimeGrid);

      var announceLabel = new Label
      {
        Text = Translate("AnnounceWarmupTime"),
        Style = Resource<Style>("BasicNormalText"),
        LineBreakMode = LineBreakMode.WordWrap,
        Margin = new Thickness(10, 5, 10, 0)
      };
      announceLabel.SetBinding(Label.TextColorProperty, "HasWarmupTime", converter: Resource<IValueConverter>("BoolToTextColor"));
      warmupStack.Children.Add(announceLabel);

      var announcePicker = new Picker { Margin = new Thickness(10, 5, 10, 0) };
      announcePicker.SetBinding(Picker.ItemsSourceProperty, "TimeAnnounceOptions");
      announcePicker.SetBinding(Picker.SelectedItemProperty, "WarmupAnnounce", BindingMode.TwoWay);
      announcePicker.SetBinding(VisualElement.IsEnabledProperty, "HasWarmupTime");
      warmupStack.Children.Add(announcePicker);

      warmupStack.Children.Add(new Label
      {
        Text = Translate("AnnounceTimeExplain"),
        Style = Resource<Style>("SmallSecondaryNormalText"),
        Margin = new Thickness(10, 2, 10, 0),
        LineBreakMode = LineBreakMode.WordWrap
      });

      var autoMoveGrid = CreateRowGrid(new Thickness(10, 5, 10, 0), GridLength.Auto, GridLength.Star, GridLength.Auto);
      var autoMoveLabel = new Label
      {
        Text = Translate("AutoMoveNextWarmup"),
        VerticalOptions = LayoutOptions.Center,
        Style = Resource<Style>("BasicNormalText"),
        LineBreakMode = LineBreakMode.WordWrap
      };
      autoMoveLabel.SetBinding(Label.TextColorProperty, "HasWarmupTime", converter: Resource<IValueConverter>("BoolToTextColor"));
      autoMoveGrid.Children.Add(autoMoveLabel);

      var autoMoveSwitch = new Switch { VerticalOptions = LayoutOptions.Center };
      Grid.SetColumn(autoMoveSwitch, 1);
      autoMoveSwitch.SetBinding(Switch.IsToggledProperty, "AutoMoveNextWarmup");
      autoMoveSwitch.SetBinding(VisualElement.IsEnabledProperty, "HasWarmupTime");
      autoMoveGrid.Children.Add(autoMoveSwitch);
      warmupStack.Children.Add(autoMoveGrid);

      warmupStack.Children.Add(new Label
      {
        Text = Translate("WarmupNote"),
        Style = Resource<Style>("BasicBoldText"),
        Margin = new Thickness(10, 10, 10, 0)
      });

      var warmupNoteGrid = CreateRowGrid(new Thickness(10, 5, 10, 0), new GridLength(34), GridLength.Star, new GridLength(34));
      var warmupNoteLabel = new Label
      {
        LineBreakMode = LineBreakMode.TailTruncation,
        VerticalOptions = LayoutOptions.Center,
        Style = Resource<Style>("BasicNormalText")
      };
      warmupNoteLabel.SetBinding(Label.TextProperty, "WarmupNoteString");
      warmupNoteGrid.Children.Add(warmupNoteLabel);

      var warmupNoteButton = new ImageButton { Style = Resource<Style>("SmallImageBttn") };
      warmupNoteButton.SetValue(ImageButton.SourceProperty, ImageSource.FromFile("editsmall"));
      Grid.SetColumn(warmupNoteButton, 1);
      warmupNoteButton.Clicked += WarmupNote_OnClicked;
      warmupNoteGrid.Children.Add(warmupNoteButton);
      warmupStack.Children.Add(warmupNoteGrid);

      warmupStack.Children.Add(new Label
      {
        Text = Translate("NoteToRemindWarmup"),
        Style = Resource<Style>("SmallSecondaryNormalText"),
        LineBreakMode = LineBreakMode.WordWrap,
        Margin = new Thickness(10, 0, 10, 10)
      });
      headerStack.Children.Add(CreateCard(warmupStack));

      // Exercises
      headerStack.Children.Add(CreateSectionLabel("ExercisesCap"));

      var exerciseStack = CreateCardStack();
      exerciseStack.Children.Add(new Label
      {
        Text = Translate("NumOfWorkoutSets"),
        Style = Resource<Style>("BasicBoldText"),
        Margin = new Thickness(10, 10, 10, 0)
      });

      var setCountPicker = new Picker { Margin = new Thickness(10, 5, 10, 0) };
      setCountPicker.SetBinding(Picker.ItemsSourceProperty, "WorkoutSetCounts");
      setCountPicker.SetBinding(Picker.SelectedItemProperty, "NumOfWorkoutSets", BindingMode.TwoWay);
      exerciseStack.Children.Add(setCountPicker);

      exerciseStack.Children.Add(new Label
      {
        Text = Translate("ExerciseOrderCap"),
        Style = Resource<Style>("BasicBoldText"),
        Margin = new Thickness(10, 10, 10, 0)
      });

      var exerciseOrderGrid = CreateRowGrid(new Thickness(10, 5, 10, 0), new GridLength(34), GridLength.Star, new GridLength(34));
      var exerciseOrderLabel = new Label
      {
        VerticalOptions = LayoutOptions.Center,
        Style = Resource<Style>("BasicNormalText")
      };
      exerciseOrderLabel.SetBinding(Label.TextProperty, "ExerciseOrderString");
      exerciseOrderGrid.Children.Add(exerciseOrderLabel);

      var exerciseOrderButton = new ImageButton { Style = Resource<Style>("SmallImageBttn") };
      exerciseOrderButton.SetValue(ImageButton.SourceProperty, ImageSource.FromFile("editsmall"));
      Grid.SetColumn(exerciseOrderButton, 1);
      exerciseOrderButton.Clicked += ExerciseOrder_OnClicked;
      exerciseOrderGrid.Children.Add(exerciseOrderButton);
      exerciseStack.Children.Add(exerciseOrderGrid);

      var exerciseOrderExplainLabel = new Label
      {
        Style = Resource<Style>("SmallSecondaryNormalText"),
        Margin = new Thickness(10, 0, 10, 10)
      };
      exerciseOrderExplainLabel.SetBinding(Label.TextProperty, "ExerciseOrderExplainString");
      exerciseStack.Children.Add(exerciseOrderExplainLabel);
      headerStack.Children.Add(CreateCard(exerciseStack));

      var totalGrid = CreateRowGrid(new Thickness(15, 10, 15, 10), new GridLength(34), GridLength.Star, GridLength.Auto, new GridLength(34));
      totalGrid.Children.Add(new Label
      {
        Text = Translate("TotalExercises"),
        VerticalOptions = LayoutOptions.Center,
        Style = Resource<Style>("BasicBoldText")
      });

      var exerciseCountLabel = new Label
      {
        VerticalOptions = LayoutOptions.Center,
        FontSize = 18
      };
      exerciseCountLabel.SetBinding(Label.TextProperty, "NumOfExercises");
      exerciseCountLabel.SetBinding(Label.TextColorProperty, "PrimaryText");
      Grid.SetColumn(exerciseCountLabel, 1);
      totalGrid.Children.Add(exerciseCountLabel);

      var addRoundButton = new ImageButton { Style = Resource<Style>("SmallImageBttn") };
      Grid.SetColumn(addRoundButton, 2);
      addRoundButton.SetValue(ImageButton.SourceProperty, ImageSource.FromFile("addsmall"));
      addRoundButton.Clicked += AddRound_OnClicked;
      totalGrid.Children.Add(addRoundButton);
      headerStack.Children.Add(totalGrid);

      ExerciseList.Header = headerStack;
      ExerciseList.ItemTemplate = new DataTemplate(LoadExerciseTemplate);
      MainGrid.Children.Add(ExerciseList);

      // Bottom buttons
      var buttonGrid = new Grid
      {
        Margin = new Thickness(15, 0, 15, 10),
        RowSpacing = 0,
        ColumnSpacing = 0
      };
      Grid.SetRow(buttonGrid, 1);
      buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
      buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
      buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
      buttonGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });

      var cancelButton = new ImageButton
      {
        Style = Resource<Style>("PrimaryImageBttn"),
        HorizontalOptions = LayoutOptions.Start
      };
      cancelButton.SetValue(ImageButton.SourceProperty, ImageSource.FromFile("cancel"));
      cancelButton.SetBinding(VisualElement.IsVisibleProperty, "CancelButtonVisible");
      cancelButton.Clicked += Cancel_OnClicked;
      buttonGrid.Children.Add(cancelButton);

      BusyIndicator = new ActivityIndicator
      {
        HorizontalOptions = LayoutOptions.End,
        Margin = new Thickness(0, 2, 5, 2),
        WidthRequest = 30,
        HeightRequest = 30,
        IsRunning = false,
        IsEnabled = true,
        IsVisible = true
      };
      Grid.SetColumn(BusyIndicator, 1);
      buttonGrid.Children.Add(BusyIndicator);

      var doneButton = new ImageButton
      {
        Style = Resource<Style>("PrimaryImageBttn"),
        HorizontalOptions = LayoutOptions.End
      };
      doneButton.SetValue(ImageButton.SourceProperty, ImageSource.FromFile("ok"));
      doneButton.SetValue(ImageButton.DisabledSourceProperty, ImageSource.FromFile("okdisable"));
      Grid.SetColumn(doneButton, 2);
      doneButton.Clicked += Done_OnClicked;
      buttonGrid.Children.Add(doneButton);

      MainGrid.Children.Add(buttonGrid);

      Content = MainGrid;
    }

    private static string Translate(string key)
    {
      return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
    }

    private static T Resource<T>(string key)
    {
      return (T)Application.Current.Resources[key];
    }

    private static StackLayout CreateCardStack()
    {
      return new StackLayout
      {
        VerticalOptions = LayoutOptions.Start,
        Orientation = StackOrientation.Vertical,
        Spacing = 0
      };
    }

    private static Frame CreateCard(StackLayout content)
    {
      return new Frame
      {
        Margin = new Thickness(10, 10, 10, 0),
        BorderColor = Resource<Color>("SecondaryBg"),
        CornerRadius = 5,
        HasShadow = false,
        Padding = new Thickness(0),
        Content = content
      };
    }

    private static Label CreateSectionLabel(string key)
    {
      var label = new Label
      {
        Text = Translate(key),
        Margin = new Thickness(15, 15, 15, 0),
        FontSize = 20
      };
      label.SetBinding(Label.TextColorProperty, "SecondaryText");
      return label;
    }

    private static Grid CreateRowGrid(Thickness margin, GridLength rowHeight, params GridLength[] columnWidths)
    {
      var grid = new Grid { Margin = margin };
      grid.RowDefinitions.Add(new RowDefinition { Height = rowHeight });
      foreach (var width in columnWidths)
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = width });
      return grid;
    }

    private void NameInput_OnTextChanged(object sender, TextChangedEventArgs textChangedEventArgs)
    {
      _vm.OnWorkoutNameChangedCommand.Execute(NameInput.Text);
    }

    private void WarmupTime_OnClicked(object sender, EventArgs e)
    {
      LatestTimePicker.IsOpen = true;
    }
    private void WarmupNote_OnClicked(object sender, EventArgs e)
    {
      WarmupPopup.Show();
    }

    private void ExerciseOrder_OnClicked(object sender, EventArgs e)
    {
      ExerciseOrderPopup.Show();
    }

    private void EstDurationInfo_OnClicked(object sender, EventArgs e)
    {
      EstDurationPopup.Show();
    }

    private void AddRound_OnClicked(object sender, EventArgs e)
    {
      if (_vm.Exercises.Count > 0)
        ExerciseList.ScrollTo(_vm.Exercises.Last(), ScrollToPosition.End, true);
    }

    private void Cancel_OnClicked(object sender, EventArgs e)
    {
    }

    private void Done_OnClicked(object sender, EventArgs e)
    {
      _vm.SaveWarmupSettings();
    }


    // private
    private SecondSetupViewModel _vm;

    private Grid MainGrid;
    private ListView ExerciseList;
    private SelectAllEntry NameInput;
    private ActivityIndicator BusyIndicator;
  }
}
