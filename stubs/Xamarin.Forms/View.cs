// Stand-in for Xamarin.Forms' View (placeholder until the element tree lands)
namespace Xamarin.Forms
{
    public class View
    {
    }
}
