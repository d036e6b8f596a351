/*
 * Forgets the stored last sync time by setting LastSyncUTC to null and saving the settings, so no
 * previous sync time remains recorded.
 */
using System;
using System.Threading.Tasks;
using FenbeVel.BaseFormsLibrary.Models;
using FenbeVel.BaseFormsLibrary.Utils;
using FenbeVel.FitMate.Forms.Models;
using FenbeVel.FitMate.Forms.Services;
using FenbeVel.FitMate.Forms.Utils;
using Acr.UserDialogs;
using Xamarin.Forms;
using FenbeVel.FitMate.Forms.Resources;
using Newtonsoft.Json;

namespace FenbeVel.FitMate.Forms.ViewModels
{
    public class RestorationViewModel : AServiceViewModel
    {
        public async Task ClearOutLastSyncAsync()
        {
            var settings = await settingsRepo.GetAsync();
            settings.LastSyncUTC = null;
            await settingsRepo.SaveSettingsAsync();
        }
    }
}
