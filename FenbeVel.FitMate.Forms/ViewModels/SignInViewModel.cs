/*
 * Holds sign-in form state: the password, guest button visibility, a navigation instruction and
 * button enablement. Each value is announced only when it changes. After sign-in,
 * PickCurrentWorkoutAndSetDBVersion loads the workouts with their exercises. When any exist, it
 * makes the first one current in both the clock service and the settings. Either way it stamps the
 * current database version and saves the settings once.
 */
using System.Linq;
using System.Threading.Tasks;
using FenbeVel.FitMate.Forms.Models;
using FenbeVel.FitMate.Forms.Resources;
using FenbeVel.FitMate.Forms.Utils;
using FenbeVel.FitMate.Forms.Services;
using Xamarin.Forms;

namespace FenbeVel.FitMate.Forms.ViewModels
{
    public class SignInViewModel : AAuthViewModel
    {
        private string password;
        private bool guestButtonVisible;
        /// <summary>
        /// Buttons start enabled.
        /// </summary>
        private bool buttonsEnabled = true;
        private string navigationInstruction;

        public SignInViewModel()
        {
            
        }

        public string Password
        {
            get { return password; }
            set {
                if (password != value) {
                    password = value;
                    OnPropertyChanged(nameof(Password));
                }
            }
        }

        public bool GuestButtonVisible
        {
            get { return guestButtonVisible; }
            set {
                if (guestButtonVisible != value)
                {
                    guestButtonVisible = value;
                    OnPropertyChanged(nameof(GuestButtonVisible));
                }
            }
        }


        public string NavigationInstruction
        {
            get { return navigationInstruction; }
            set {
                if (navigationInstruction != value)
                {
                    navigationInstruction = value;
                    OnPropertyChanged(nameof(NavigationInstruction));
                }
            }
        }

        public bool ButtonsEnabled
        {
            get { return buttonsEnabled; }
            set {
                if (buttonsEnabled != value)
                {
                    buttonsEnabled = value;
                    OnPropertyChanged(nameof(ButtonsEnabled));
                }
            }
        }

        /// <summary>
        /// Return true if a current workout is picked.
        /// </summary>
        public async Task<bool> PickCurrentWorkoutAndSetDBVersion()
        {
            var result = false;
            var workoutGroups = await workoutRepo.GetWorkoutsWithExercises();
            var settings = settingsRepo.Get();
            // A null or empty list leaves the clock service and CurrentGroupId untouched, and the
            // method then returns false.
            if (workoutGroups != null && workoutGroups.Count > 0) {
                // "First" means first in the order the repository returned.
                var firstGroup = workoutGroups.First();
                clockService.SetCurrentWorkout(firstGroup, null, null);
                settings.CurrentGroupId = firstGroup.GroupId;
                result = true;
            }
            // The version is stamped on both paths, so it is saved whether or not a workout was
            // picked.
            settings.DatabaseVersion = Constants.CURRENT_DATABASE_VERSION;
            await settingsRepo.SaveSettingsAsync();
            return result;
        }
    }
}
