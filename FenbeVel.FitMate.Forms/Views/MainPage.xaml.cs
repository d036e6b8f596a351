/*
 * Code-behind for the main page. Its navigation buttons log an event and push other pages, one
 * handler confirms and then deletes an extra workout, and a music popup holds Spotify controls
 * built in code and bound to MainViewModel. SetupMusicPopupLayout creates the popup once, and its
 * content template hands back a single cached StackLayout. Music_OnClicked refreshes the view
 * model, sizes the popup to MainGrid and shows it so its bottom meets MainGrid's bottom. Every
 * click handler casts BindingContext to MainViewModel and forwards to it, so a MainViewModel must
 * be the binding context before any button is pressed.
 */
using Xamarin.Forms;
using FenbeVel.FitMate.Forms.Resources;
using FenbeVel.FitMate.Forms.Services;
using FenbeVel.FitMate.Forms.Utils;
using FenbeVel.FitMate.Forms.ViewModels;
using Syncfusion.XForms.PopupLayout;
using FenbeVel.BaseFormsLibrary.Utils;
using Syncfusion.XForms.TabView;
using System;

namespace FenbeVel.FitMate.Forms.Views
{
	public partial class MainPage : NoStatusBarPage
	{
        /// <summary>
        /// Popup height in device-independent units. It is used both as the HeightRequest and in
        /// Music_OnClicked to compute the vertical show position, so changing it resizes the popup
        /// and moves it at the same time.
        /// </summary>
        private const int MUSIC_DIALOG_HEIGHT = 260;
        /// <summary>
        /// Null until SetupMusicPopupLayout runs, then kept for the page's lifetime.
        /// Music_OnClicked dereferences it without a null check.
        /// </summary>
        private SfPopupLayout musicPopupLayout;
        /// <summary>
        /// Built on the first template call and returned on every later call, so its bindings and
        /// event handlers are attached only once.
        /// </summary>
        private StackLayout musicStack;
        /// <summary>
        /// Resolved once in the constructor through DependencyService.
        /// </summary>
        private readonly IPlatformSpecificService platformService;
        /// <summary>
        /// Builds the popup only when none exists, so repeated calls neither replace it nor rebuild
        /// its content. The built-in header, footer and close button are hidden because the content
        /// supplies its own close button. The overlay is transparent, so the page behind stays
        /// fully visible.
        /// </summary>
        private void SetupMusicPopupLayout()
        {
            if (musicPopupLayout is null)
            {
                musicPopupLayout = new SfPopupLayout();
                musicPopupLayout.PopupView.PopupStyle.CornerRadius = 5f;
                musicPopupLayout.PopupView.ShowCloseButton = false;
                musicPopupLayout.PopupView.ShowFooter = false;
                musicPopupLayout.PopupView.ShowHeader = false;
                musicPopupLayout.PopupView.HeightRequest = MUSIC_DIALOG_HEIGHT;
                musicPopupLayout.PopupView.PopupStyle.OverlayColor = Color.Transparent;
                // The popup may call this factory more than once. The null check on musicStack
                // builds the controls only on the first call, and later calls reuse the same view
                // instead of creating duplicates.
                musicPopupLayout.PopupView.ContentTemplate = new DataTemplate(() =>
                {
                    if (musicStack is null)
                    {
                        musicStack = new StackLayout()
                        {
                            Orientation = StackOrientation.Vertical,
                            Spacing = 0
                        };

                        // Aligned End/Start so it sits in the top-right corner of the vertical
                        // stack, above the tab view.
                        var ibCloseDialog = new ImageButton();
                        ibCloseDialog.Source = ImageSource.FromFile("closesmall");
                        ibCloseDialog.Clicked += MusicDialogCloseButton_Clicked;
                        ibCloseDialog.HorizontalOptions = LayoutOptions.End;
                        ibCloseDialog.VerticalOptions = LayoutOptions.Start;
                        ibCloseDialog.Style = (Style)Application.Current.Resources["XSImageBttn2"];
                        ibCloseDialog.Margin = new Thickness(2, 8, 8, 0);

                        var sfTabView = new SfTabView();
                        sfTabView.VerticalOptions = LayoutOptions.FillAndExpand;
                        sfTabView.Margin = new Thickness(0);
                        // Only one tab item exists, so one visible header is enough.
                        sfTabView.VisibleHeaderCount = 1;
                        sfTabView.Items = new TabItemCollection
                        {
                            new SfTabItem
                            {
                                HeaderContent = SetupSpotifyTabHeader(),
                                Content = SetupSpotifyTab(),
                            }
                        };

                        // Adding the close button first keeps it above the tab view, and the tab
                        // view's FillAndExpand takes the remaining height.
                        musicStack.Children.Add(ibCloseDialog);
                        musicStack.Children.Add(sfTabView);
                    }

                    return musicStack;
                });
            }
        }

        /// <summary>
        /// A two-row grid: a star row for the label and a 5-unit absolute row for the coloured
        /// underline. With a total HeightRequest of 22, the label row gets 22 − 5 = 17 units, and
        /// the 4-high Frame sits at the bottom of the 5-unit row.
        /// </summary>
        private View SetupSpotifyTabHeader()
        {
            var headerContainer = new Grid();
            headerContainer.VerticalOptions = LayoutOptions.FillAndExpand;
            headerContainer.HorizontalOptions = LayoutOptions.FillAndExpand;
            headerContainer.Margin = new Thickness(0);
            headerContainer.HeightRequest = 22;
            headerContainer.ColumnSpacing = 0;
            headerContainer.RowSpacing = 0;
            headerContainer.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Star)
            });

            headerContainer.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(5, GridUnitType.Absolute)
            });

            headerContainer.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            });

            // No row or column is given, so the label goes to row 0, column 0.
            headerContainer.Children.Add(new Label()
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "Spotify",
                TextColor = SpotifyColor,
                Style = (Style)Application.Current.Resources["BasicBoldText"],
            });

            // The 0, 1 arguments place the underline in column 0, row 1.
            headerContainer.Children.Add(new Frame()
            {
                HeightRequest = 4,
                BackgroundColor = SpotifyColor,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                CornerRadius = 0,
                Margin = new Thickness(0),
            }, 0, 1);

            return headerContainer;
        }

        /// <summary>
        /// Three rows: Auto at the top for the playback controls, Star in the middle for track
        /// text, Auto at the bottom for the open button. The auth stack and error label each span
        /// all three rows and overlap the other children. Bound visibility flags, not layout,
        /// decide which of these views actually appear.
        /// </summary>
        private View SetupSpotifyTab()
        {
            var tabGrid = new Grid();
            tabGrid.VerticalOptions = LayoutOptions.FillAndExpand;
            tabGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
            tabGrid.Margin = new Thickness(0);
            tabGrid.ColumnSpacing = 0;
            tabGrid.RowSpacing = 0;
            tabGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            });

            tabGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Star)
            });

            tabGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            });

            tabGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            });

            var authStack = new StackLayout()
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                BackgroundColor = Color.White
            };

            // The three-row span centres the authorize button vertically across the whole tab
            // rather than in a single row.
            Grid.SetRowSpan(authStack, 3);

            var authButton = new Button
            {
                Text = AppResources.Authorize,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Style = (Style)Application.Current.Resources["SecondaryAccentButtonStyle"],
                BackgroundColor = SpotifyColor,
                Margin = new Thickness(30, 0),
                IsEnabled = true
            };
            // Shown only while the view model's NeedSpotifyAuth is true.
            authButton.SetBinding(IsVisibleProperty, new Binding("NeedSpotifyAuth"));
            authButton.Clicked += SpotifyAuth_OnClicked;

            authStack.Children.Add(authButton);

            var errorLabel = new Label()
            {
                Style = (Style)Application.Current.Resources["BasicNormalText"],
                LineBreakMode = LineBreakMode.WordWrap,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            errorLabel.SetBinding(Label.TextProperty, new Binding("SpotifyError"));
            errorLabel.SetBinding(IsVisibleProperty, new Binding("SpotifyErrorVisible"));
            // Spans all rows like the auth stack, so the message is centred across the whole tab.
            Grid.SetRowSpan(errorLabel, 3);

            var playButton = new ImageButton
            {
                Style = (Style)Application.Current.Resources["PrimaryImageBttn"],
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(8, 6, 8, 2),
            };
            // The icon comes from the view model, so switching between play and pause images
            // happens there and not in this page.
            playButton.SetBinding(ImageButton.SourceProperty, new Binding("SpotifyPlayButtonIcon"));
            playButton.Clicked += SpotifyPlay_OnClicked;

            var previousButton = new ImageButton
            {
                Style = (Style)Application.Current.Resources["PrimaryImageBttn"],
                Source = "sprevious",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(8, 6, 8, 2),
            };
            // Uses the same SpotifyNextButtonVisible flag as the next button, so previous and next
            // always appear and disappear together.
            previousButton.SetBinding(IsVisibleProperty, new Binding("SpotifyNextButtonVisible"));
            previousButton.Clicked += SpotifyPrevious_OnClicked;

            var nextButton = new ImageButton
            {
                Style = (Style)Application.Current.Resources["PrimaryImageBttn"],
                Source = "snext",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(8, 6, 8, 2),
            };
            nextButton.SetBinding(IsVisibleProperty, new Binding("SpotifyNextButtonVisible"));
            nextButton.Clicked += SpotifyNext_OnClicked;

            var controlStack = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Spacing = 0,
                Margin = 0,
            };
            controlStack.Children.Add(previousButton);
            controlStack.Children.Add(playButton);
            controlStack.Children.Add(nextButton);
            // The control row, track stack and open button all follow SpotifyVisible, so they show
            // and hide as one group.
            controlStack.SetBinding(IsVisibleProperty, new Binding("SpotifyVisible"));

            var premiumLabel = new Label()
            {
                Style = (Style)Application.Current.Resources["SmallSecondaryNormalText"],
                LineBreakMode = LineBreakMode.WordWrap,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(4, 4, 4, 0),
                Text = AppResources.SpotifyPremiumExplained
            };
            // The InverseBool converter resource shows this explanation exactly when the skip
            // buttons are hidden. It appears in their place.
            premiumLabel.SetBinding(IsVisibleProperty, new Binding("SpotifyNextButtonVisible", converter: (IValueConverter)Application.Current.Resources["InverseBool"]));

            var songLabel = new Label
            {
                Style = (Style)Application.Current.Resources["BasicNormalText"],
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(4, 4, 4, 0)
            };
            songLabel.SetBinding(Label.TextProperty, new Binding("SongName"));

            var artistLabel = new Label
            {
                Style = (Style)Application.Current.Resources["SmallSecondaryNormalText"],
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(4, 2, 4, 0)
            };
            artistLabel.SetBinding(Label.TextProperty, new Binding("ArtistName"));

            var trackStack = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            trackStack.Children.Add(premiumLabel);
            trackStack.Children.Add(songLabel);
            trackStack.Children.Add(artistLabel);
            trackStack.SetBinding(IsVisibleProperty, new Binding("SpotifyVisible"));

            var openButton = new Button
            {
                Text = AppResources.OpenSpotify,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Style = (Style)Application.Current.Resources["SecondaryAccentButtonStyle"],
                BackgroundColor = SpotifyColor,
                Margin = new Thickness(30, 4, 30, 6),
            };
            openButton.SetBinding(IsVisibleProperty, new Binding("SpotifyVisible"));
            openButton.Clicked += OpenSpotify_OnClicked;

            // Children in the same cell draw in the order they are added, so later views draw
            // above earlier ones. The three children added without coordinates go to row 0, column
            // 0, and the row spans set earlier stretch the auth stack and error label over all
            // three rows.
            tabGrid.Children.Add(authStack);
            tabGrid.Children.Add(controlStack);
            tabGrid.Children.Add(errorLabel);
            tabGrid.Children.Add(trackStack, 0, 1);
            tabGrid.Children.Add(openButton, 0, 2);

            return tabGrid;
        }

        private void OpenSpotify_OnClicked(object sender, EventArgs e)
        {
            (BindingContext as MainViewModel).LaunchSpotify();
        }

        /// <summary>
        /// A user without premium gets a modal purchase page inside a NavigationPage with a
        /// primary-coloured bar, and the method returns before authorization. Only premium users
        /// reach vm.SpotifyAuth. The modal push is not awaited.
        /// </summary>
        private void SpotifyAuth_OnClicked(object sender, EventArgs e)
        {
            var vm = BindingContext as MainViewModel;

            if (!vm.IsPremium)
            {
                Navigation.PushModalAsync(new NavigationPage(new PurchasePage(AppResources.PremiumOnly,
                        AppResources.ThankYouForTryingOut2, closeVisible: true))
                {
                    BarBackgroundColor = FormsConstants.Primary,
                    BarTextColor = Color.White
                });
                return;
            }

            vm.SpotifyAuth();
        }

        private void SpotifyPlay_OnClicked(object sender, EventArgs e)
        {
            (BindingContext as MainViewModel).SpotifyPlayResume();
        }

        private void SpotifyPrevious_OnClicked(object sender, EventArgs e)
        {
            (BindingContext as MainViewModel).SpotifyPrevious();
        }

        private void SpotifyNext_OnClicked(object sender, EventArgs e)
        {
            (BindingContext as MainViewModel).SpotifyNext();
        }

        private void MusicDialogCloseButton_Clicked(object sender, EventArgs e)
        {
            // Delegates to DismissMusicDialog so the open check and flag reset live in one place.
            DismissMusicDialog();
        }

        /// <summary>
        /// The null-conditional IsOpen check makes this do nothing when the popup was never created
        /// or is already closed. It resets the StaysOpen flag that Music_OnClicked set to true,
        /// then dismisses.
        /// </summary>
        private void DismissMusicDialog()
        {
            if (musicPopupLayout?.IsOpen == true)
            {
                musicPopupLayout.StaysOpen = false;
                musicPopupLayout.Dismiss();
            }
        }

        private void OtherWorkoutDelete_OnClicked(object sender, EventArgs e)
        {
            // The confirmation dialog is awaited inside a lambda queued on the main thread, so the
            // handler itself returns immediately.
            Device.BeginInvokeOnMainThread(async () =>
            {
                // DisplayAlert returns true only for the accept button (OK). Cancel leaves the
                // workout untouched.
                if (await DisplayAlert(AppResources.Confirmation, AppResources.ConfirmDeleteWorkout,
                    AppResources.OK, AppResources.Cancel))
                {
                    // The button's CommandParameter must hold a boxed int. Any other value makes
                    // this cast throw inside the queued lambda.
                    var i = (int)((Button)sender).CommandParameter;
                    ((MainViewModel)BindingContext).DeleteOtherWorkout(i);
                }
            });
        }

        /// <summary>
        /// The catch rethrows with a bare throw, which keeps the original exception and stack trace
        /// unchanged.
        /// </summary>
        public MainPage()
		{
            try
            {
                InitializeComponent();
                Title = "FitMate";
                // The back-button title applies to pages pushed from this one, so their back
                // buttons show no text.
                NavigationPage.SetBackButtonTitle(this, string.Empty);
                // Hides the back button on this page itself.
                NavigationPage.SetHasBackButton(this, false);
                platformService = DependencyService.Get<IPlatformSpecificService>();
            }
            catch (Exception)
            {
                throw;
            }
		}

		/// <summary>
		/// Each navigation handler logs a distinct event name before pushing its page. None of the
		/// pushes is awaited.
		/// </summary>
		void Settings_OnClicked(object sender, EventArgs e)
        {
            LogUtil.LogEvent("MainToSettings");
            Navigation.PushAsync(new SettingsPage());
        }

        void Highscore_OnClicked(object sender, EventArgs e)
        {
            LogUtil.LogEvent("MainToHighscore");
            Navigation.PushAsync(new HighscorePage());
        }

        void History_OnClicked(object sender, EventArgs e)
        {
            LogUtil.LogEvent("MainToHistory");
            Navigation.PushAsync(new HistoryPage());
        }

        void Export_OnClicked(object sender, EventArgs e)
        {
            LogUtil.LogEvent("MainToExport");
            Navigation.PushAsync(new ExportPage());
        }

        void Music_OnClicked(object sender, EventArgs e)
        {
            // Logged before the popup is shown, for every click.
            LogUtil.LogEvent("MusicClicked");
            (BindingContext as MainViewModel).CalculateSpotifyProperties();
            // Matches the popup's width to MainGrid so it spans the page horizontally.
            musicPopupLayout.PopupView.WidthRequest = MainGrid.Width;
            // The popup is placed at x = 0 and y = MainGrid.Height − 260, so its bottom edge meets
            // MainGrid's bottom. For example, a 700-high grid puts the popup's top at 440.
            // SetupMusicPopupLayout must already have run.
            musicPopupLayout.Show(0d, MainGrid.Height - MUSIC_DIALOG_HEIGHT);
            // Set after Show, so the popup remains open until the close button calls
            // DismissMusicDialog, which clears the flag.
            musicPopupLayout.StaysOpen = true;
        }
	}
}
