/*
 * Body of a feedback submission holding one free-text Message, null until set.
 */
namespace FenbeVel.FitMate.Forms.ServerModels
{
    public class FeedbackRequest
    {
        public string Message { get; set; }
    }
}
