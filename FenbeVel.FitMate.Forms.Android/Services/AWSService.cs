using System.Net.Http;
using FenbeVel.FitMate.Forms.Services;
using Xamarin.Forms;

// Here we register the implementation of AWSService for Android
// so that the Shared code can get it from the DependencyService.
[assembly: Dependency(typeof(FenbeVel.FitMate.Forms.Droid.Services.AWSService))]
namespace FenbeVel.FitMate.Forms.Droid.Services
{
    /// <summary>
    /// Android implementation that the shared code obtains through the Dependency attribute above.
    /// </summary>
    public class AWSService : AAWSService
    {
        protected override string CognitoAppID { get => "YOUR_COGNITO_APP_CLIENT_ID"; }

        /// <summary>
        /// Each call builds a new client with default settings; no instance is shared between
        /// calls.
        /// </summary>
        protected override HttpClient GetHttpClient()
        {
            return new HttpClient();
        }
    }
}
