// Stand-in for FFImageLoading's ImageService, Configuration and IMiniLogger: the app initialises the service with
// its own logger; no image is loaded on this device, so nothing is logged.
using System;

namespace FFImageLoading.Helpers
{
    public interface IMiniLogger
    {
        void Debug(string message);
        void Error(string errorMessage);
        void Error(string errorMessage, Exception ex);
    }
}

namespace FFImageLoading.Config
{
    public class Configuration
    {
        public FFImageLoading.Helpers.IMiniLogger Logger { get; set; }
    }
}

namespace FFImageLoading
{
    public class ImageService
    {
        public static ImageService Instance { get; } = new ImageService();

        public void Initialize(Config.Configuration configuration)
        {
        }
    }
}
