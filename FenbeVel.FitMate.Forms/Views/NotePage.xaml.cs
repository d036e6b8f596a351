/*
 * Modal note editor that shows the given text and, on OK, passes edited text to a caller-supplied
 * async callback before closing. Unchanged text just closes the page; text cleared to whitespace
 * first asks for delete confirmation, and the callback then receives that blank text.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using System;
using System.Threading.Tasks;

using FenbeVel.FitMate.Forms.Resources;

namespace FenbeVel.FitMate.Forms.Views
{
    public partial class NotePage : ContentPage
    {
        /// <summary>
        /// May be null, in which case OK only closes the page.
        /// </summary>
        readonly Func<string, Task> commitAction;
        /// <summary>
        /// Kept so OK can tell whether the note actually changed.
        /// </summary>
        readonly string originalText;

        public NotePage(string title, string originalText, Func<string, Task> commitAction)
        {
            InitializeComponent();

            Title = title;
            this.originalText = originalText;
            MainEditor.Text = originalText;
            this.commitAction = commitAction;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            MainEditor.Focus();
        }

        void Cancel_OnClicked(object? sender, EventArgs e) =>
            Navigation.PopModalAsync();

        void OK_OnClicked(object? sender, EventArgs e)
        {
            // Ordinal comparison, so any character difference, including case, counts as an edit.
            if (string.CompareOrdinal(originalText, MainEditor.Text) != 0)
            {
                if (string.IsNullOrWhiteSpace(MainEditor.Text))
                {
                    Device.BeginInvokeOnMainThread(async () =>
                        await AlertDeleteNote());
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (commitAction != null)
                            await commitAction(MainEditor.Text);

                        await Navigation.PopModalAsync();
                    });
                }
            }
            else
                Navigation.PopModalAsync();
        }

        async Task AlertDeleteNote()
        {
            // If the user declines, the page stays open with the blank text still in the editor.
            if (await DisplayAlert(AppResources.Confirmation, AppResources.ConfirmDeleteNote, AppResources.OK, AppResources.Cancel))
            {
                if (commitAction != null)
                    await commitAction(MainEditor.Text);

                await Navigation.PopModalAsync();
            }
        }
    }
}
