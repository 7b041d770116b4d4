using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace APP_MivaRia.UserControls.PopUpDialog
{
    /// <summary>
    /// Popup that shows the given view and hands its answer back through PageClosedTask. The
    /// view's buttons complete PageClosedTaskCompletionSource; if the popup leaves the screen with
    /// no answer, the task completes with default(T), which every caller reads as dismissed.
    /// </summary>
    public class InputAlertDialog<T> : PopupPage
    {
        public TaskCompletionSource<T> PageClosedTaskCompletionSource { get; } = new TaskCompletionSource<T>();

        public Task<T> PageClosedTask => PageClosedTaskCompletionSource.Task;

        public InputAlertDialog(View contentBody)
        {
            Content = contentBody;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            PageClosedTaskCompletionSource.TrySetResult(default(T));
        }
    }
}
