/*
 * Gives the folder where LogUtil appends its daily log files.
 */
namespace FenbeVel.BaseFormsLibrary.Services
{
    public interface ILocalLogService
    {
        string GetLogFolder();
    }
}
