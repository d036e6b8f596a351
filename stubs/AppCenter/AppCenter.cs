// Stand-in for Microsoft.AppCenter (with Analytics and Crashes): nothing is sent; an event is one line on stderr.
// No Device type here: the app names Xamarin.Forms.Device next to these namespaces.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null) => Console.Error.WriteLine($"[analytics] {name}");
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class ErrorReport
    {
    }

    public class ErrorAttachmentLog
    {
        public static ErrorAttachmentLog AttachmentWithBinary(byte[] data, string fileName, string contentType) => new ErrorAttachmentLog();
    }

    public class FailedToSendErrorReportEventArgs : EventArgs
    {
    }

    public delegate void FailedToSendErrorReportEventHandler(object sender, FailedToSendErrorReportEventArgs e);

    public delegate IEnumerable<ErrorAttachmentLog> GetErrorAttachmentsCallback(ErrorReport report);

    // No crash is ever reported, so no report fails and no attachment is asked for.
    public static class Crashes
    {
        public static GetErrorAttachmentsCallback GetErrorAttachments { get; set; }

        public static event FailedToSendErrorReportEventHandler FailedToSendErrorReport
        {
            add { }
            remove { }
        }

        public static Task<bool> HasCrashedInLastSessionAsync() => Task.FromResult(false);
    }
}
