/*
 * Sends a user feedback message to the service; failures reach the caller, because the call is
 * awaited without a catch.
 */
using FenbeVel.FitMate.Forms.ServerModels;
using System.Threading.Tasks;

namespace FenbeVel.FitMate.Forms.ViewModels
{
    public class FeedbackViewModel : AServiceViewModel
    {
        public async Task Feedback(string message)
        {
            await awsService.Feedback(new FeedbackRequest
            {
                Message = message
            });
        }
    }
}
