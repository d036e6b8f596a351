/*
 * Gathers the app's shared fixed values: message keys, UI limits, color palettes, store and
 * service links, stored-value keys, parameterised SQL update statements, serializer delimiters and
 * the database version. Everything is either a compile-time const or a static readonly value built
 * once, when the class is first used. Any code that sends or reads one of these strings must use
 * the same constant for the two sides to match.
 */
using System.Collections.Generic;
using FenbeVel.BaseFormsLibrary.Models.Purchase;
using FenbeVel.FitMate.Forms.Models;
using FenbeVel.FitMate.Forms.Resources;

namespace FenbeVel.FitMate.Forms.Utils
{
    public static class Constants
    {
        //used for message center
        public const string UPDATE_TENTH = "UpdateTenth";
        public const string UPDATE_SEC = "UpdateSec";
        public const string UPDATE_MIN = "UpdateMin";
        public const string UPDATE_HOUR = "UpdateHour";
        public const string UPDATE_STATE_DISPLAY = "UpdateStateDisplay";
        public const string UPDATE_SECONDARY_STATE_DISPLAY = "UpdateSecondaryStateDisplay";
        /// <summary>
        /// These two keys are internal, so only code in this assembly can use them.
        /// </summary>
        internal const string CONNECT_CHANGED_CONNECTED = "ConnectivityChangedConnected";
        internal const string CONNECT_CHANGED_DISCONNECTED = "ConnectivityChangedDisconnected";
        public const string SHOW_CONSENT_STATUS = "ShowConsentStatus";

        public const string STRAVA_AUTH_DONE = "StravaAuthDone";
        public const string STRAVA_CREATE = "StravaCreate";
        public const string SPOTIFY_AUTHORIZED = "SpotifyAuthorized";
        public const string SPOTIFY_ISPLAYING = "SpotifyIsPlaying";
        public const string SPOTIFY_METADATA = "SpotifyMetadata";
        public const string SPOTIFY_PREMIUM = "SpotifyPremium";
        public const string SPOTIFY_ERROR = "SpotifyError";

        //UI constants
        public const int ENTRY_MAX_LENGTH = 20;
        public const int COMPLETE_WORKOUT_RATE_PROMPT_THRESHOLD = 5;
        public const int MIN_PASSWORD_LENGTH = 8;

        //default constants
        public static readonly string[] DefaultColorCodes = new string[] {"BD3E37", "497FEB", "B77541", "8B3B34", "DA9133",
                "E91E63", "2196F3", "03A9F4", "8BC34A", "FF9800", "FF5722", "9C27B0", "673AB7", "00BCD4", "CDDC39"};
        /// <summary>
        /// Both palettes hold 15 hex codes with no leading '#', so an index that is valid in one is
        /// also valid in the other.
        /// </summary>
        public static readonly string[] DefaultRestColorCodes = new string[] {"F6BCBB", "A5E6FC", "F6BD78", "F6BCBB", "FBE8A4",
                "F48FB1", "90CAF9", "81D4FA", "C5E1A5", "FFCC80", "FFAB91", "CE93D8", "B39DDB", "80DEEA", "E6EE9C"};
        /// <summary>
        /// The entries come from AppResources when the class is first used. A later change of UI
        /// culture does not refresh them.
        /// </summary>
        public static readonly string[] ANNOUNCEOPTIONS = { AppResources.None, AppResources.Every30Secs, AppResources.Every1Min };

        //purchase & link
        public const string ITUNE_URL = "itms-apps://itunes.apple.com/us/app/fitmate-stopwatch/id975433024?ls=1&mt=8";
        public const string ITUNE_REVIEW_URL = "itms-apps://itunes.apple.com/us/app/fitmate-stopwatch/id975433024?mt=8&action=write-review";
        public const string PLAYSTORE_URL = "https://play.google.com/store/apps/details?id=com.fenbevel.fitmate";
        /// <summary>
        /// This maps six units to the QUANTITYBASEUNIT_ consts declared further down. Those consts
        /// are compile-time values, so declaring them after this field still works. The indexer
        /// throws KeyNotFoundException for any unit not listed here.
        /// </summary>
        public static readonly Dictionary<QuantityBaseUnit, string> QUANTITYBASE_DESCRIPTION = new Dictionary<QuantityBaseUnit, string> {
            { QuantityBaseUnit.Rep, QUANTITYBASEUNIT_REP }, { QuantityBaseUnit.Lb, QUANTITYBASEUNIT_LB }, { QuantityBaseUnit.Kg, QUANTITYBASEUNIT_KG },
            { QuantityBaseUnit.Km, QUANTITYBASEUNIT_KM }, { QuantityBaseUnit.Mile, QUANTITYBASEUNIT_MILE }, { QuantityBaseUnit.Lap, QUANTITYBASEUNIT_LAP} };
        /// <summary>
        /// This is one shared mutable instance, and its Description is read from AppResources once.
        /// Any change to its properties is seen by every caller.
        /// </summary>
        public static readonly InAppBillingProduct DefaultProduct = new InAppBillingProduct
        {
            Name = "FitMate Premium",
            Description = AppResources.ProductDescription,
        };

        //datetime formatting
        public const string DATETIME_FORMAT = "yyyy/M/d h:mm tt";

        //Spotify
        public const string SPOTIFY_CALLBACK_SCHEME = "sptffitmate";
        public const string SPOTIFY_CLIENT_ID = "YOUR_SPOTIFY_CLIENT_ID";
        /// <summary>
        /// The redirect URI's scheme is SPOTIFY_CALLBACK_SCHEME, so changing one of these requires
        /// changing the other.
        /// </summary>
        public const string SPOTIFY_REDIRECT_URI = "sptffitmate://fitmate/callback";

        //Keychain
        public const string KEYCHAIN_USERNAME = "Username";
        /// <summary>
        /// KEYCHAIN_ACCESSTOKEN has the same text as TOUCH_ACCESS_TOKEN_KEY. Changing any of these
        /// strings means a value saved under the old string is no longer found under the new one.
        /// </summary>
        public const string KEYCHAIN_ACCESSTOKEN = "AccessToken";
        public const string KEYCHAIN_AEXPIRY_TICK = "AExpiryTick";
        public const string KEYCHAIN_REFRESHTOKEN = "RefreshToken";
        public const string KEYCHAIN_REXPIRY_TICK = "RExpiryTick";
        public const string KEYCHAIN_IDTOKEN = "IdToken";
        public const string KEYCHAIN_LASTSYNC_TICK = "LastSyncTick";

        //settings
        public const int CURRENT_WELCOMEPAGE_VERSION = 1;
        /// <summary>
        /// The '?' markers are positional parameters, so the arguments must be the new _GroupId
        /// first and then the ExerciseId.
        /// </summary>
        public const string UPDATE_EXERCISE_WORKOUT_ID = "UPDATE Exercise SET _GroupId = ? WHERE ExerciseId = ?";
        /// <summary>
        /// Parameters in order: the new ExerciseOrder, the LastModifiedUTC value, then the
        /// ExerciseId.
        /// </summary>
        public const string UPDATE_EXERCISE_ORDER = "UPDATE Exercise SET ExerciseOrder = ?, LastModifiedUTC = ? WHERE ExerciseId = ?";
        /// <summary>
        /// Parameters in order: the new _HistoryId, then the RoundHistoryId.
        /// </summary>
        public const string UPDATE_EX_HISTORY_WORKOUT_ID = "Update ExerciseHistory SET _HistoryId = ? WHERE RoundHistoryId = ?";

        //exercise type
        public const string EXERCISETYPE_DURATION_STRING = "Duration-based";
        public const string EXERCISETYPE_QUANTITY_STRING = "Quantity-based (rep, lb, etc)";

        //quantity base
        public const string QUANTITYBASEUNIT_REP = "Rep(s)";
        public const string QUANTITYBASEUNIT_LB = "Lb";
        public const string QUANTITYBASEUNIT_KG = "Kg";
        public const string QUANTITYBASEUNIT_KM = "Km";
        public const string QUANTITYBASEUNIT_MILE = "Mile(s)";
        public const string QUANTITYBASEUNIT_LAP = "Lap(s)";

        //addfooter
        internal const string TnCUrl = "https://vendor.example/terms";
        internal const string PrivacyUrl = "https://vendor.example/privacy";

        // For adding a set
        internal const int SET_BUFFER_SECOND = 5;

        //server related constants
        public const string SERVER_HOST = "api.workout.example";

        #region TouchConntroller
        /// <summary>
        /// These keys are grouped under TouchConntroller.
        /// </summary>
        public const string TOUCH_CURRENT_WORKOUT_KEY = "CurrentWorkout";
        public const string TOUCH_CURRENT_EXERCISE_KEY = "CurrentExercises";
        public const string TOUCH_LAST_SENT_TIME_KEY = "LastSentTime";
        public const string TOUCH_LAST_ACK_TIME_KEY = "LastAckTime";
        public const string TOUCH_WORKOUT_HISTORIES_KEY = "WorkoutHistories";
        public const string TOUCH_EXERCISE_HISTORIES_KEY = "ExerciseHistories";
        public const string TOUCH_ACCESS_TOKEN_KEY = "AccessToken";
        public const string TOUCH_INMEM_COMPLETE_WO_HISTORIES_KEY = "InMemCompleteWorkoutHistories";
        public const string TOUCH_INMEM_ONGOING_WO_HISTORY_KEY = "InMemOngoingWorkoutHistory";
        #endregion

        #region Watch
        /// <summary>
        /// These observer names have the same text as TOUCH_CURRENT_WORKOUT_KEY and
        /// TOUCH_LAST_ACK_TIME_KEY.
        /// </summary>
        public const string TOUCH_CURRENT_WORKOUT_OBSERVER = "CurrentWorkout";
        public const string TOUCH_LAST_ACK_TIME_OBSERVER = "LastAckTime";
        /// <summary>
        /// This is a cap of 500 held as a compile-time const.
        /// </summary>
        public const int WATCH_MAX_SAVED_HISTORIES = 500;

        public const string WATCH_UI_UPDATE_CLOCK_OBSERVER = "WatchUpdateClock";
        public const string WATCH_UI_UPDATE_BUTTONS_OBSERVER = "WatchUpdateButtons";
        public const string WATCH_UI_UPDATE_TEXTS_OBSERVER = "WatchUpdateTexts";
        #endregion

        #region TouchSerializer
        internal const char OBJECT_BREAKER = 'æ';
        internal const char PAIR_BREAKER = '`';
        internal const char KV_BREAKER = '~';

        /// <summary>
        /// Each _STR value is its matching breaker character written twice.
        /// </summary>
        internal const string OBJECT_BREAKER_STR = "ææ";
        internal const string PAIR_BREAKER_STR = "``";
        internal const string KV_BREAKER_STR = "~~";

        #region SQLite
        /// <summary>
        /// Current database version, held as a compile-time const.
        /// </summary>
        public const int CURRENT_DATABASE_VERSION = 4;
        #endregion
        #endregion
    }
}
