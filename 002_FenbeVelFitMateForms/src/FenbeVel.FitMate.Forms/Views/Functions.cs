namespace FenbeVel.FitMate.Forms.Views
{
    // imported with `using static` by MainPage; nothing of it is called
    public static class Functions
    {
    }
}
