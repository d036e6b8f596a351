/*
 * Gives the folder the platform uses for database files.
 */
namespace FenbeVel.BaseFormsLibrary.Services
{
    public interface ILocalStorageService
    {
        string GetDatabaseFolder();
    }
}
