/*
 * Extends the base platform contract with auth-account storage, settings launchers, build numbers,
 * background sync and a lookup of a view's coordinates.
 */
using System.Threading.Tasks;
using FenbeVel.BaseFormsLibrary.Services;
using FenbeVel.FitMate.Forms.Models;
using Xamarin.Forms;

namespace FenbeVel.FitMate.Forms.Services
{
    public interface IPlatformSpecificService : IBasePlatformSpecificService
    {
        Task<InMemoryUserAccount> GetAuthAccount();
        Task SaveAuthAccountAsync(InMemoryUserAccount account);
        void DeleteAuthAccountAsync();

        void CheckHealthKitAccess();

        void OpenAppSettings();

        void OpenNetworkSettings();

        /// <summary>
        /// The customer build number is a string, while the internal one is an int.
        /// </summary>
        string GetCustomerBuildNumber();
        int GetInternalBuildNumber();

        void PerformBackgroundSync();

        (double x, double y) GetAbsCoordinate(View v);
    }
}
