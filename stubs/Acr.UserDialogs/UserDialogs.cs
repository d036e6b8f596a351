// Stand-in for Acr.UserDialogs: UserDialogs.Instance and the prompt FitMate asks. The prompt opens as an alert with a
// text (Xamarin.Forms.Alert, the same path as Page.DisplayAlert), so the device runner answers it with prompt/answer.
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    public enum InputType
    {
        Default,
        DecimalNumber
    }

    public class PromptConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string Text { get; set; }
        public string OkText { get; set; }
        public string CancelText { get; set; }
        public bool IsCancellable { get; set; }
        public InputType InputType { get; set; }
    }

    public class PromptResult
    {
        public PromptResult(bool ok, string text)
        {
            Ok = ok;
            Text = text;
        }

        public bool Ok { get; }
        public string Text { get; }
    }

    public interface IUserDialogs
    {
        Task<PromptResult> PromptAsync(PromptConfig config, CancellationToken? cancelToken = null);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new AlertDialogs();

        sealed class AlertDialogs : IUserDialogs
        {
            /// <summary>
            /// The cancel token and config.InputType are ignored in this stub, whereas
            /// Acr.UserDialogs dismisses the prompt when the token is cancelled and sets the
            /// keyboard from the input type.
            /// </summary>
            public async Task<PromptResult> PromptAsync(PromptConfig config, CancellationToken? cancelToken = null)
            {
                var alert = Alert.Show(config.Title, config.Message, config.IsCancellable ? config.CancelText : null, true, config.OkText);
                alert.Text = config.Text;
                var button = await alert.Result;
                return new PromptResult(button == config.OkText, alert.Text);
            }
        }
    }
}
