using System;
using FenbeVel.FitMate.Forms.Utils;
using FenbeVel.FitMate.Forms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace FenbeVel.FitMate.Forms.Views
{
    public partial class ResetPasswordPage : ContentPage
    {
        private void InitializeComponent()
        {
            var mainGrid = new Grid();
            var contentStack = new StackLayout();
            var codeGrid = new Grid();
            var verCode0 = CreateCodeEntry(0, "VerCode0", VerCode0_OnTextChanged);
            var verCode1 = CreateCodeEntry(1, "VerCode1", VerCode1_OnTextChanged);
            var verCode2 = CreateCodeEntry(2, "VerCode2", VerCode2_OnTextChanged);
            var verCode3 = CreateCodeEntry(3, "VerCode3", VerCode3_OnTextChanged);
            var verCode4 = CreateCodeEntry(4, "VerCode4", VerCode4_OnTextChanged);
            var verCode5 = CreateCodeEntry(5, "VerCode5", VerCode5_OnTextChanged);
            var passwordEntry = CreatePasswordEntry("Password");
            var confirmPasswordEntry = CreatePasswordEntry("ConfirmPassword");
            var verificationError = new Label();
            var verificationErrorLink = new Label();
            var buttonGrid = new Grid();
            var okButton = new ImageButton();
            var busyIndicator = new ActivityIndicator();

            var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);

            void Register(string name, Element element)
            {
                nameScope.RegisterName(name, element);
                if (element.StyleId == null)
                {
                    element.StyleId = name;
                }
            }

            Register("MainGrid", mainGrid);
            Register("VerCode0", verCode0);
            Register("VerCode1", verCode1);
            Register("VerCode2", verCode2);
            Register("VerCode3", verCode3);
            Register("VerCode4", verCode4);
            Register("VerCode5", verCode5);
            Register("PasswordEntry", passwordEntry);
            Register("ConfirmPasswordEntry", confirmPasswordEntry);
            Register("VerificationError", verificationError);
            Register("OKButton", okButton);
            Register("BusyIndicator", busyIndicator);

            MainGrid = mainGrid;
            VerCode0 = verCode0;
            VerCode1 = verCode1;
            VerCode2 = verCode2;
            VerCode3 = verCode3;
            VerCode4 = verCode4;
            VerCode5 = verCode5;
            PasswordEntry = passwordEntry;
            ConfirmPasswordEntry = confirmPasswordEntry;
            VerificationError = verificationError;
            OKButton = okButton;
            BusyIndicator = busyIndicator;

            global::Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this, true);
            Title = TranslateText("ResetPassword");
            BindingContext = new ResetPasswordViewModel();

            mainGrid.Margin = new Thickness(15, 15, 15, 15);
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            contentStack.Orientation = StackOrientation.Vertical;

            contentStack.Children.Add(new Label
            {
                Text = TranslateText("PleaseEnterVerificationCodeSentToTheEmail"),
                Style = (Style)LookupResource("BasicNormalText"),
                LineBreakMode = LineBreakMode.WordWrap
            });

            contentStack.Children.Add(new Label
            {
                Text = TranslateText("EmailAddress"),
                Style = (Style)LookupResource("BasicBoldText"),
                Margin = new Thickness(0, 10, 0, 0)
            });

            var emailLabel = new Label();
            emailLabel.SetBinding(Label.TextProperty, new Binding("EmailAddress"));
            emailLabel.Style = (Style)LookupResource("BasicNormalText");
            emailLabel.Margin = new Thickness(0, 5, 0, 0);
            contentStack.Children.Add(emailLabel);

            codeGrid.RowSpacing = 0;
            codeGrid.ColumnSpacing = 0;
            codeGrid.Margin = new Thickness(0, 10, 0, 0);
            codeGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(48) });
            for (int i = 0; i < 6; i++)
            {
                codeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            }
            codeGrid.Children.Add(verCode0);
            codeGrid.Children.Add(verCode1);
            codeGrid.Children.Add(verCode2);
            codeGrid.Children.Add(verCode3);
            codeGrid.Children.Add(verCode4);
            codeGrid.Children.Add(verCode5);
            contentStack.Children.Add(codeGrid);

            contentStack.Children.Add(new Label
            {
                Text = TranslateText("NewPassword"),
                Style = (Style)LookupResource("BasicBoldText"),
                Margin = new Thickness(0, 10, 0, 0)
            });

            contentStack.Children.Add(new Label
            {
                Text = TranslateText("MinimumPasswordLength"),
                Style = (Style)LookupResource("SmallSecondaryNormalText")
            });

            contentStack.Children.Add(passwordEntry);

            contentStack.Children.Add(new Label
            {
                Text = TranslateText("ConfirmPassword"),
                Style = (Style)LookupResource("BasicBoldText"),
                Margin = new Thickness(0, 5, 0, 0)
            });

            contentStack.Children.Add(confirmPasswordEntry);

            verificationError.SetBinding(Label.TextProperty, new Binding("VerificationError"));
            verificationError.LineBreakMode = LineBreakMode.WordWrap;
            verificationError.HorizontalOptions = LayoutOptions.Center;
            verificationError.HorizontalTextAlignment = TextAlignment.Center;
            verificationError.TextColor = (Color)LookupResource("WorkoutRed");
            verificationError.Style = (Style)LookupResource("BasicNormalText");
            verificationError.Margin = new Thickness(0, 5, 0, 0);
            contentStack.Children.Add(verificationError);

            verificationErrorLink.SetBinding(Label.TextProperty, new Binding("VerificationErrorLink"));
            verificationErrorLink.LineBreakMode = LineBreakMode.WordWrap;
            verificationErrorLink.HorizontalOptions = LayoutOptions.Center;
            verificationErrorLink.HorizontalTextAlignment = TextAlignment.Center;
            verificationErrorLink.TextColor = (Color)LookupResource("Accent");
            verificationErrorLink.Style = (Style)LookupResource("BasicNormalText");
            var linkTap = new TapGestureRecognizer();
            linkTap.Tapped += VerificationError_OnClicked;
            verificationErrorLink.GestureRecognizers.Add(linkTap);
            contentStack.Children.Add(verificationErrorLink);

            mainGrid.Children.Add(contentStack);

            Grid.SetRow(buttonGrid, 1);
            buttonGrid.VerticalOptions = LayoutOptions.Start;
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35) });
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35) });
            buttonGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });

            okButton.HorizontalOptions = LayoutOptions.Center;
            okButton.Style = (Style)LookupResource("PrimaryImageBttn");
            okButton.SetValue(ImageButton.SourceProperty, ImageSource.FromFile("ok"));
            okButton.SetValue(ImageButton.DisabledSourceProperty, ImageSource.FromFile("okdisable"));
            Grid.SetColumn(okButton, 1);
            okButton.Clicked += OK_OnClicked;
            okButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("OKEnabled"));
            buttonGrid.Children.Add(okButton);

            busyIndicator.HorizontalOptions = LayoutOptions.End;
            busyIndicator.Margin = new Thickness(5, 2, 0, 2);
            busyIndicator.WidthRequest = 30;
            busyIndicator.HeightRequest = 30;
            Grid.SetColumn(busyIndicator, 2);
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsLoading"));
            busyIndicator.IsEnabled = true;
            busyIndicator.IsVisible = true;
            buttonGrid.Children.Add(busyIndicator);

            mainGrid.Children.Add(buttonGrid);

            Content = mainGrid;
        }

        private Entry CreateCodeEntry(int column, string path, EventHandler<TextChangedEventArgs> onTextChanged)
        {
            var entry = new Entry();
            Grid.SetColumn(entry, column);
            entry.Margin = new Thickness(3, 0, 3, 0);
            entry.TextChanged += onTextChanged;
            entry.Style = (Style)LookupResource("KZEntry");
            entry.FontSize = 18;
            entry.Keyboard = Keyboard.Numeric;
            entry.HorizontalTextAlignment = TextAlignment.Center;
            entry.SetBinding(Entry.TextProperty, new Binding(path, BindingMode.TwoWay));
            entry.SetBinding(VisualElement.IsEnabledProperty,
                new Binding("IsLoading", converter: (IValueConverter)LookupResource("InverseBool")));
            return entry;
        }

        private SelectAllEntry CreatePasswordEntry(string path)
        {
            var entry = new SelectAllEntry();
            entry.Margin = new Thickness(0, 5, 0, 0);
            entry.IsPassword = true;
            entry.Style = (Style)LookupResource("KZEntry");
            entry.SetBinding(Entry.TextProperty, new Binding(path, BindingMode.TwoWay));
            entry.FontSize = 18;
            entry.SetBinding(VisualElement.IsEnabledProperty,
                new Binding("IsLoading", converter: (IValueConverter)LookupResource("InverseBool")));
            return entry;
        }

        private static string TranslateText(string text)
        {
            return (string)((IMarkupExtension)new TranslateExtension { Text = text }).ProvideValue(null);
        }

        private static object LookupResource(string key)
        {
            return Application.Current.Resources[key];
        }
    }
}
