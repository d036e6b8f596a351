/*
 * Two-string request whose snake_case names, code and grant_type, match OAuth 2.0 token request
 * fields.
 */
namespace FenbeVel.FitMate.Forms.ServerModels
{
    public class PartnerRequest
    {
        public string code { get; set; }
        public string grant_type { get; set; }
    }
}
