// Stand-in for Syncfusion.Licensing: the key is taken and nothing is checked. Also the two namespaces FitMate only
// names in using directives (Syncfusion.Data.Extensions, Syncfusion.SfListView.XForms): a namespace needs a type.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey)
        {
        }
    }
}

namespace Syncfusion.Data.Extensions
{
    static class NamespaceHolder
    {
    }
}

namespace Syncfusion.SfListView.XForms
{
    static class NamespaceHolder
    {
    }
}
