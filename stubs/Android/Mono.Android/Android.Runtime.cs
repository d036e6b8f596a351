// Stand-in for Android.Runtime's ResourceDesignerAttribute (Mono.Android): names the app's generated Resource class.
using System;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName) => FullName = fullName;

        public string FullName { get; }
        public bool IsApplication { get; set; }
    }
}
