/*
 * Platform checks whether privacy consent is required and shows its form.
 */
using System.Threading.Tasks;

namespace FenbeVel.BaseFormsLibrary.Services
{
    public interface IBasePlatformSpecificService
    {
        Task PresentPrivacyConsentForm();
        bool IsPrivacyConsentRequired();
    }
}
