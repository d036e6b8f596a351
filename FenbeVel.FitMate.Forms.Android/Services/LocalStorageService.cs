/*
 * Gives the database folder as the .NET Personal special folder, which on Android is the app's
 * private files directory.
 */
using System;
using FenbeVel.BaseFormsLibrary.Services;

namespace FenbeVel.FitMate.Forms.Droid.Services
{
    public class LocalStorageService : ILocalStorageService
    {
        public string GetDatabaseFolder()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }
    }
}
