/*
 * An account's tokens, their UTC expiries and the last sync time, loaded and saved by Settings.
 */
using System;

namespace FenbeVel.FitMate.Forms.Models
{
    public class InMemoryUserAccount
    {
        public string UserEmail { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public string IdToken { get; set; }
        public DateTime? AExpiryUTC { get; set; }
        public DateTime? RExpiryUTC { get; set; }
        public DateTime? LastSyncUTC { get; set; }

        /// <summary>
        /// Needs non-blank text and an expiry later than now. A null expiry compares false, so the
        /// token is invalid.
        /// </summary>
        public bool IsAccessTokenValid() => !string.IsNullOrWhiteSpace(AccessToken) && AExpiryUTC > DateTime.UtcNow;

        public bool IsRefreshTokenValid() => !string.IsNullOrWhiteSpace(RefreshToken) && RExpiryUTC > DateTime.UtcNow;
    }
}
