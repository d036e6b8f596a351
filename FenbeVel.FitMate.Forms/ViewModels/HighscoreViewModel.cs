/*
 * Loads and shows the high score table. LoadHighscore fetches scores on a background task, then on
 * the main thread fills Highscores and clears IsLoading and IsRefreshing. IsConnected and
 * IsLoading are linked. Each change to them re-raises the sign-in and done-loading flags that
 * views bind to, which are computed from sign-out state, loading, connection and row count.
 */
using Amazon.CognitoIdentityProvider.Model;
using FenbeVel.BaseFormsLibrary.Utils;
using FenbeVel.FitMate.Forms.ServerModels;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace FenbeVel.FitMate.Forms.ViewModels
{
    public class HighscoreViewModel : AServiceViewModel
    {
        private bool isRefreshing;
        private ObservableCollection<HighscoreRowViewModel> highscores = new ObservableCollection<HighscoreRowViewModel>();

        /// <summary>
        /// Losing the connection also ends loading, so the loading state does not persist while
        /// disconnected.
        /// </summary>
        public override bool IsConnected
        {
            get => isConnected;
            set
            {
                if (isConnected != value)
                {
                    isConnected = value;
                    OnPropertyChanged(nameof(IsConnected));
                    OnPropertyChanged(nameof(IsNotSignIn));
                    OnPropertyChanged(nameof(IsDoneLoadingFull));
                    OnPropertyChanged(nameof(IsDoneLoadingEmpty));
                    if (!isConnected)
                    {
                        IsLoading = false;
                    }
                }
            }
        }

        public override bool IsLoading
        {
            get => isLoading;
            set
            {
                if (isLoading != value)
                {
                    isLoading = value;
                    OnPropertyChanged(nameof(IsLoading));
                    OnPropertyChanged(nameof(IsNotSignIn));
                    OnPropertyChanged(nameof(IsDoneLoadingFull));
                    OnPropertyChanged(nameof(IsDoneLoadingEmpty));
                    // Starting a load assumes the connection is back; together with the
                    // IsConnected setter, this keeps loading and disconnected from holding at the
                    // same time.
                    if (isLoading)
                    {
                        IsConnected = true;
                    }
                }
            }
        }

        public bool IsNotSignIn => IsSignedOut && !IsLoading && IsConnected;
        /// <summary>
        /// These read Highscores.Count, but adding rows raises nothing for them. They update when
        /// IsLoading turns false after the rows are filled.
        /// </summary>
        public bool IsDoneLoadingFull => !IsSignedOut && !IsLoading && IsConnected && Highscores.Count > 0;
        public bool IsDoneLoadingEmpty => !IsSignedOut && !IsLoading && IsConnected && Highscores.Count == 0;

        public bool IsRefreshing
        {
            get => isRefreshing;
            set
            {
                if (isRefreshing != value)
                {
                    isRefreshing = value;
                    OnPropertyChanged(nameof(IsRefreshing));
                }
            }
        }

        public string AdId => Device.RuntimePlatform == Device.iOS
                        ? "YOUR_IOS_HIGHSCORE_AD_UNIT_ID"
                        : "YOUR_ANDROID_HIGHSCORE_AD_UNIT_ID";
        /// <summary>
        /// A new Command is created on each read. Refreshing shows the refresh indicator and starts
        /// a load.
        /// </summary>
        public ICommand RefreshCommand => new Command(() => 
        {
            IsRefreshing = true;
            LoadHighscore();
        });

        /// <summary>
        /// Returns at once; the request runs on the thread pool.
        /// </summary>
        internal void LoadHighscore()
        {
            IsLoading = true;
            var resetUserAccount = false;
            HighScoreGetResponse response = null;
            Task.Run(async () =>
            {
                try
                {
                    response = await awsService.GetHighScore();
                }
                catch (NotAuthorizedException)
                {
                    // An authorization failure clears the stored user email later, on the main
                    // thread.
                    resetUserAccount = true;
                }
                catch (Exception e)
                {
                    LogUtil.LogException("FailLoadHighscore", e);
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    // Rows are replaced only when a response arrives, so a failed request leaves
                    // the previous list on screen.
                    if (response != null)
                    {
                        Highscores.Clear();
                        if (response.Top != null)
                        {
                            foreach (var item in response.Top)
                            {
                                Highscores.Add(new HighscoreRowViewModel(item));
                            }
                        }
                        // The user's own row is added after an ellipsis only when they rank
                        // outside the top ten. Rank 10 adds nothing, while rank 25 adds an
                        // ellipsis row followed by the user's row.
                        if (response.Mine != null && response.Mine.ScoreRank > 10)
                        {
                            Highscores.Add(new HighscoreRowViewModel(null));
                            Highscores.Add(new HighscoreRowViewModel(response.Mine));
                        }
                    }
                    if (resetUserAccount)
                    {
                        settingsRepo.Get().UserAccount.UserEmail = null;
                    }

                    IsLoading = false;
                    IsRefreshing = false;
                });
            });
        }

        public ObservableCollection<HighscoreRowViewModel> Highscores
        {
            get => highscores;
            set
            {
                highscores = value;
                OnPropertyChanged(nameof(Highscores));
            }
        }
    }
}
