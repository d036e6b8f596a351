/*
 * Exposes the app Settings, read synchronously or asynchronously, and saves them.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using FenbeVel.FitMate.Forms.Models;

namespace FenbeVel.FitMate.Forms.Repositories
{
    public interface ISettingsRepository
    {
        Settings Get();
        Task<Settings> GetAsync();
        Task SaveSettingsAsync();
    }
}
