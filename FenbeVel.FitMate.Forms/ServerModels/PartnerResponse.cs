/*
 * Token reply whose access_token, refresh_token and 64-bit expires_in are named like OAuth 2.0
 * token response fields.
 */
namespace FenbeVel.FitMate.Forms.ServerModels
{
    public class PartnerResponse
    {
        public string access_token { get; set; }
        public string refresh_token { get; set; }
        public long expires_in { get; set; }
    }
}
