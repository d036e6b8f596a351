// Stand-in for Xamarin.Forms.Platform.Android's renderers: the text screen draws no native views, so no element has one.
namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer : System.IDisposable
    {
        global::Android.Views.View View { get; }
    }

    public static class Platform
    {
        /// <summary>
        /// Always null here; Xamarin.Forms gives the element's renderer once one exists.
        /// </summary>
        public static IVisualElementRenderer GetRenderer(VisualElement bindable) => null;
    }
}
