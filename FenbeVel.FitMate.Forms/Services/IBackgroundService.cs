/*
 * Controls the workout clock. It starts, stops with an optional manual flag, advances to the next
 * step, resets, and starts or stops its thread, and it can disable the screen timeout. The
 * constants are message names, declared on the interface itself so senders and listeners share
 * them.
 */
using System.Threading.Tasks;

namespace FenbeVel.FitMate.Forms.Services
{
    public interface IBackgroundService
    {
        // the messages the clock sends as IBackgroundService
        const string UpdateHour = "UpdateHour";
        const string UpdateMin = "UpdateMin";
        const string UpdateSec = "UpdateSec";
        const string UpdateTenth = "UpdateTenth";
        const string UpdateStateDisplay = "UpdateStateDisplay";
        const string UpdateSecondaryStateDisplay = "UpdateSecondaryStateDisplay";

        void SetScreenTimeOutDisable();
        void Start();
        void Stop(bool manual = false);
        Task MoveNext();
        Task Reset();
        void StartThread();
        void StopThread();
    }
}
