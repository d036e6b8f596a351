// Stands in for the Resource.designer.cs that the Android build generates from Resources/: the ids of the
// app's raw sounds and drawables that its code names (the files beside this one are blank placeholders).
[assembly: Android.Runtime.ResourceDesigner("FenbeVel.FitMate.Forms.Droid.Resource", IsApplication = true)]

namespace FenbeVel.FitMate.Forms.Droid
{
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int ic_notification = 0x7f020000;
        }

        public partial class Raw
        {
            public const int Complete = 0x7f030000;
            public const int Ready = 0x7f030001;
            public const int Rest = 0x7f030002;
            public const int Set = 0x7f030003;
        }
    }
}
