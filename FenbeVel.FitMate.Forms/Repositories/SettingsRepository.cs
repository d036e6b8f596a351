/*
 * Caches all settings in one Settings object, built from every SettingRow on the first read and
 * shared by the synchronous Get and asynchronous GetAsync paths. SaveSettingsAsync writes the
 * object's pending key/value pairs back as upserts and then clears them. It does nothing before
 * the cache has been loaded.
 */
using FenbeVel.FitMate.Forms.Models;
using FenbeVel.BaseFormsLibrary.Utils;
using System.Threading.Tasks;
using System;

namespace FenbeVel.FitMate.Forms.Repositories
{
    public class SettingsRepository : ARepository, ISettingsRepository
    {
        private const string UPDATE_SETTINGS = "UPDATE SettingRow SET Value = ? WHERE Key = ?";

        /// <summary>
        /// Null until the first Get or GetAsync; later calls return the same instance without
        /// reading the table again.
        /// </summary>
        private Settings settings;

        public Settings Get()
        {
            if(settings == null)
            {
                var rows = sqlService.QueryAll<SettingRow>();
                settings = new Settings(rows);
            }
            return settings;
        }

        public async Task<Settings> GetAsync()
        {
            if (settings == null)
            {
                var rows = await sqlService.QueryAllAsync<SettingRow>();
                settings = new Settings(rows);
            }
            return settings;
        }

        public async Task SaveSettingsAsync()
        {
            if (settings != null)
            {
                try
                {
                    foreach(var kv in settings.GetPendingRowsCopy())
                    {
                        // A manual upsert: UPDATE by Key, and when that changed zero rows the key
                        // is new, so a row is inserted.
                        var count = await sqlService.ExecuteAsync(UPDATE_SETTINGS, kv.Value, kv.Key);
                        if (count == 0)
                        {
                            await sqlService.InsertAsync(new SettingRow
                            {
                                Key = kv.Key,
                                Value = kv.Value
                            });
                        }
                    }
                    // Reached only if every write succeeded; after an exception the pending rows
                    // stay and are written again on the next save.
                    settings.ClearPendingRow();
                }
                catch (Exception e)
                {
                    LogUtil.LogException("FailSaveSettingsAsync", e);
                }
            }
        }
    }
}
