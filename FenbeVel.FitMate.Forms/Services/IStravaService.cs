/*
 * Contract for an external activity service: install check, launch, authentication, callback
 * handling, and creating an activity from a WorkoutHistory.
 */
using System;
using System.Threading.Tasks;
using static System.String;

namespace FenbeVel.FitMate.Forms.Services
{
    public interface IStravaService
    {
        Boolean IsInstalled();

        void Launch();

        Task Authenticate();

        Task ProcessCallback(System.Collections.Generic.Dictionary<String, String> authResult);

        Task<String> CreateActivity(Models.WorkoutHistory wh);
    }
}
