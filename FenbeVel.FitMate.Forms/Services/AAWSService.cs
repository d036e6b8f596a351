/*
 * Wraps Amazon Cognito user-pool account operations and the app server's REST endpoints behind one
 * base class, leaving only HTTP client creation and the app client id to subclasses. Sign-in and
 * token refresh both write the resulting tokens into the shared settings repository through
 * SaveSignInInformation. Every authenticated server call first runs EnsureAccessTokenIsValid and
 * then reads the id token back from settings for its Authorization header, so that order must be
 * kept. The cached pool and current user are shared between sign-in and refresh. Server failures
 * surface as NotAuthorizedException for 401 and as a plain Exception carrying status and body
 * otherwise.
 */
using Amazon;
using Amazon.CognitoIdentityProvider;
using Amazon.CognitoIdentityProvider.Model;
using Amazon.Extensions.CognitoAuthentication;
using FenbeVel.BaseFormsLibrary.Utils;
using FenbeVel.FitMate.Forms.Models;
using FenbeVel.FitMate.Forms.Repositories;
using FenbeVel.FitMate.Forms.ServerModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FenbeVel.FitMate.Forms.Services
{
    /// <summary>
    /// Derived classes supply the HttpClient and the Cognito app client id; every Cognito request
    /// below uses that id as its ClientId.
    /// </summary>
    public abstract class AAWSService : IAWSService
    {
        /// <summary>
        /// Created with anonymous credentials because the user-pool calls made here (sign-up,
        /// confirm, forgot password, SRP and refresh auth, change password with an access token)
        /// are authenticated by their own parameters, not by AWS credentials.
        /// </summary>
        private readonly AmazonCognitoIdentityProviderClient cognitoClient;
        private readonly ISettingsRepository settingsRepo;
        /// <summary>
        /// Used, together with CognitoAppID and cognitoClient, whenever the user pool is lazily
        /// built, by both SignIn and EnsureAccessTokenIsValid.
        /// </summary>
        private const string COGNITO_USERPOOL_ID = "YOUR_COGNITO_USERPOOL_ID";

        private const string AUTHORIZATION_HEADER = "Authorization";

        /// <summary>
        /// Read once when the type is first used; the endpoint strings below are built from it, so
        /// setting the variable later in a running process changes nothing.
        /// </summary>
        private static readonly string SERVER_URL = Environment.GetEnvironmentVariable("FITMATE_SERVER_URL") ?? "https://api.fitness.example";
        /// <summary>
        /// Format string whose placeholder takes the entity name; for example "workout" yields
        /// SERVER_URL followed by "/workout/sync", and the same URL serves both POST (download) and
        /// PUT (upload).
        /// </summary>
        private static readonly string SYNC_URL = SERVER_URL + "/{0}/sync";
        private static readonly string FEEDBACK_URL = SERVER_URL + "/feedback";
        private static readonly string HIGHSCORE_GET_URL = SERVER_URL + "/highscore/get";
        private static readonly string PREMIUM_VALIDATE_URL = SERVER_URL + "/premium/validate";
        private static readonly string HOME_URL = SERVER_URL + "/home";

        /// <summary>
        /// Built lazily on first sign-in or refresh and then reused for the life of this instance.
        /// </summary>
        private CognitoUserPool cognitoUserPool;
        /// <summary>
        /// Set by SignIn and reused by the refresh path, which only creates a new one from the
        /// stored email when none exists yet.
        /// </summary>
        private CognitoUser currentUser;
        
        public AAWSService()
        {
            // The region must match the pool named by COGNITO_USERPOOL_ID, since every Cognito
            // call goes through this client.
            cognitoClient = new AmazonCognitoIdentityProviderClient(
                new Amazon.Runtime.AnonymousAWSCredentials(),
                new AmazonCognitoIdentityProviderConfig()
                {
                    RegionEndpoint = RegionEndpoint.USWest2
                });

            // Resolved once at construction, so the settings repository must already be registered
            // with DependencyService before this service is created.
            settingsRepo = DependencyService.Get<ISettingsRepository>();
        }

        /// <summary>
        /// Each call site wraps the returned client in a using block and clears its default
        /// headers, so an implementation must hand out a client the caller may dispose and
        /// reconfigure.
        /// </summary>
        protected abstract HttpClient GetHttpClient();
        /// <summary>
        /// Get-only virtual property with no backing assignment here, so it yields null unless a
        /// derived class overrides it.
        /// </summary>
        protected virtual string CognitoAppID { get; }

        /// <summary>
        /// Returns null until SignIn or a token refresh has created a user.
        /// </summary>
        public CognitoUser CurrentUser()
        {
            return currentUser;
        }

        /// <summary>
        /// Only registers the account; the user must confirm it through VerifyAccount with the
        /// emailed code before SignIn can succeed.
        /// </summary>
        public async Task<SignUpResponse> SignUp(string userEmail, string password)
        {
            SignUpRequest signupRequest = new SignUpRequest{
                ClientId = CognitoAppID,
                Username = userEmail,
                Password = password
            };

            return await cognitoClient.SignUpAsync(signupRequest);
        }

        /// <summary>
        /// Performs SRP authentication, so the password itself is not sent, and then persists the
        /// tokens including the refresh token.
        /// </summary>
        public async Task SignIn(string userEmail, string password)
        {
            // The pool is shared with the refresh path, so whichever method runs first creates it.
            if (cognitoUserPool == null)
            {
                cognitoUserPool = new CognitoUserPool(
                    COGNITO_USERPOOL_ID,
                    CognitoAppID,
                    cognitoClient);
            }

            // A new user object replaces any earlier one, so signing in as a different email also
            // changes which user the refresh path later reuses.
            currentUser = new CognitoUser(
                userEmail, 
                CognitoAppID,
                cognitoUserPool, 
                cognitoClient);

            InitiateSrpAuthRequest authRequest = new InitiateSrpAuthRequest {
                Password = password
            };

            // Exceptions from Cognito, such as wrong credentials or an unconfirmed account,
            // propagate to the caller and nothing is saved.
            AuthFlowResponse response = await currentUser.StartWithSrpAuthAsync(authRequest);

            // Passing true stores the refresh token and starts its 59-day validity window;
            // refreshes later pass false and leave it untouched.
            await SaveSignInInformation(userEmail, response, true);
        }

        /// <summary>
        /// Confirms a pending sign-up with the code Cognito sent; no local state is changed.
        /// </summary>
        public async Task<ConfirmSignUpResponse> VerifyAccount(string userEmail, string verificationCode)
        {
            ConfirmSignUpRequest cfmRequest = new ConfirmSignUpRequest
            {
                Username = userEmail,
                ClientId = CognitoAppID,
                ConfirmationCode = verificationCode
            };

            return await cognitoClient.ConfirmSignUpAsync(cfmRequest);
        }

        /// <summary>
        /// Asks Cognito to send a new confirmation code for an account that is still unconfirmed;
        /// nothing is stored locally.
        /// </summary>
        public async Task<ResendConfirmationCodeResponse> ResendVerificationCode(string userEmail)
        {
            ResendConfirmationCodeRequest request = new ResendConfirmationCodeRequest
            {
                ClientId = CognitoAppID,
                Username = userEmail
            };

            return await cognitoClient.ResendConfirmationCodeAsync(request);
        }

        /// <summary>
        /// Starts the reset flow by having Cognito send a code; ConfirmForgotPassword completes it
        /// with that code and the new password.
        /// </summary>
        public async Task<ForgotPasswordResponse> ForgotPassword(string userEmail)
        {
            ForgotPasswordRequest request = new ForgotPasswordRequest
            {
                ClientId = CognitoAppID,
                Username = userEmail
            };

            return await cognitoClient.ForgotPasswordAsync(request);
        }

        /// <summary>
        /// Needs no signed-in session, because the confirmation code authorizes the password
        /// change.
        /// </summary>
        public async Task<ConfirmForgotPasswordResponse> ConfirmForgotPassword(string userEmail, string verificationCode, string password)
        {
            ConfirmForgotPasswordRequest request = new ConfirmForgotPasswordRequest
            {
                ClientId = CognitoAppID,
                Username = userEmail,
                ConfirmationCode = verificationCode,
                Password = password
            };

            return await cognitoClient.ConfirmForgotPasswordAsync(request);
        }

        /// <summary>
        /// Requires a stored account with a valid refresh token; otherwise EnsureAccessTokenIsValid
        /// throws NotAuthorizedException before Cognito is called.
        /// </summary>
        public async Task<ChangePasswordResponse> ChangePassword(string oldPassword, string newPassword)
        {
            var settings = await settingsRepo.GetAsync();

            await EnsureAccessTokenIsValid();

            var request = new ChangePasswordRequest
            {
                AccessToken = settings.AccessToken,
                PreviousPassword = oldPassword,
                ProposedPassword = newPassword
            };

            return await cognitoClient.ChangePasswordAsync(request);
        }

        /// <summary>
        /// Shared gate for every authenticated call: it throws when there is no usable refresh
        /// token and otherwise refreshes the access and id tokens once they are no longer valid,
        /// saving them back to settings.
        /// </summary>
        private async Task EnsureAccessTokenIsValid()
        {
            var settings = await settingsRepo.GetAsync();

            // Both the missing-account case and an expired refresh token end here, so callers see
            // the same exception type as for a 401 from the server and can send the user back to
            // sign-in.
            if (settings.UserAccount == null || !settings.UserAccount.IsRefreshTokenValid())
            {
                throw new NotAuthorizedException("Refresh token is invalid");
            }

            // When the stored access token is still valid the method returns without any network
            // call.
            if (!settings.UserAccount.IsAccessTokenValid())
            {
                // Same lazy creation as in SignIn, needed when the app restarts with stored tokens
                // and no sign-in has happened in this process.
                if (cognitoUserPool == null)
                {
                    cognitoUserPool = new CognitoUserPool(
                        COGNITO_USERPOOL_ID,
                        CognitoAppID,
                        cognitoClient);
                }

                // An existing user object is reused even if it was created for the current email
                // by SignIn; only a missing one is rebuilt from the stored email.
                if (currentUser == null)
                {
                    currentUser = new CognitoUser(
                        settings.UserAccount.UserEmail,
                        CognitoAppID,
                        cognitoUserPool,
                        cognitoClient);
                }

                // The stored tokens are attached as the user's session so the refresh flow has a
                // refresh token to send; the issue and expiry times given here only fill the
                // session object.
                var now = DateTime.Now;
                var exp = DateTime.Now.AddHours(1);

                currentUser.SessionTokens = new CognitoUserSession(
                    settings.UserAccount.IdToken,
                    settings.UserAccount.AccessToken,
                    settings.UserAccount.RefreshToken,
                    now,
                    exp);

                var request = new InitiateRefreshTokenAuthRequest
                {
                    AuthFlowType = AuthFlowType.REFRESH_TOKEN_AUTH
                };

                // Sends the stored refresh token and receives new access and id tokens; a rejected
                // refresh token makes this call throw.
                var response = await currentUser.StartWithRefreshTokenAuthAsync(request);

                // Passing false keeps the stored refresh token and its RExpiryUTC, so refreshing
                // never extends the 59-day window set at sign-in.
                await SaveSignInInformation(settings.UserAccount.UserEmail, response, false);
            }
        }

        /// <summary>
        /// Copies the token result into the stored user account, forwards the id token to the wear
        /// service and commits the account; both sign-in and refresh funnel through here.
        /// </summary>
        private async Task SaveSignInInformation(string userEmail, AuthFlowResponse response, bool includeRefreshToken)
        {
            // One minute is taken off the lifetime as a margin; for ExpiresIn of 3600 seconds the
            // stored expiry is 3540 seconds, that is 59 minutes, after now in UTC.
            var expireDateTime = DateTime.UtcNow.AddSeconds(response.AuthenticationResult.ExpiresIn - 60);

            var settings = await settingsRepo.GetAsync();

            // The account object is modified in place on the settings instance and only persisted
            // by the commit at the end.
            var ua = settings.UserAccount;

            ua.UserEmail = userEmail;
            ua.AccessToken = response.AuthenticationResult.AccessToken;
            ua.AExpiryUTC = expireDateTime;
            ua.IdToken = response.AuthenticationResult.IdToken;

            // Runs on every save, including after a refresh, so the wear service always receives
            // the id token that the HTTP calls below also send.
            DependencyService.Get<IWearService>().SendAccessToken(ua.IdToken);

            // A refresh response is saved with this flag off, so the refresh token obtained at
            // sign-in stays in place.
            if (includeRefreshToken)
            {
                ua.RefreshToken = response.AuthenticationResult.RefreshToken;
                // Fixed to 59 days from now in UTC, independent of anything in the Cognito
                // response.
                ua.RExpiryUTC = DateTime.UtcNow.AddDays(59);
            }

            // Persisting the account is what lets EnsureAccessTokenIsValid and the HTTP calls read
            // these tokens back from settings.
            await settings.CommitUserAccountAsync();
        }

        /// <summary>
        /// Sends one feedback object as JSON with PUT and returns nothing on success.
        /// </summary>
        public async Task Feedback(FeedbackRequest request)
        {
            await EnsureAccessTokenIsValid();

            var settings = await settingsRepo.GetAsync();

            using (var client = GetHttpClient())
            {
                // Headers are cleared first so that Add does not append a second Authorization
                // value to a client that already carried one.
                client.DefaultRequestHeaders.Clear();
                client.DefaultRequestHeaders.Add(AUTHORIZATION_HEADER, settings.UserAccount.IdToken);

                var response = await client.PutAsync(
                    FEEDBACK_URL,
                    new StringContent(
                        Newtonsoft.Json.JsonConvert.SerializeObject(request),
                        Encoding.UTF8,
                        "application/json"));

                // 401 is checked before the general success test so it maps to
                // NotAuthorizedException rather than the generic exception.
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new NotAuthorizedException("Feedback not authorized");
                }
                else if(!response.IsSuccessStatusCode)
                {
                    // The thrown message is the status name and the response body joined by a
                    // colon, for example "BadRequest:" followed by the body.
                    var statusCode = response.StatusCode.ToString();
                    var resContent = await response.Content.ReadAsStringAsync();
                    throw new Exception($"{statusCode}:{resContent}");
                }
            }
        }

        /// <summary>
        /// Downloads every page for each request in turn and returns all pages as one flat list, in
        /// request order and page order; an empty array still checks the token and returns an empty
        /// list.
        /// </summary>
        public async Task<IEnumerable<WorkoutSyncDownResponse>> SyncDownWorkouts(WorkoutSyncDownRequest[] requests)
        {
            // Collects raw response pages, not individual workouts, so a request that needs three
            // pages adds three entries.
            var result = new List<WorkoutSyncDownResponse>();

            await EnsureAccessTokenIsValid();

            var settings = await settingsRepo.GetAsync();

            // One client and one Authorization header serve every page of every request.
            using (var client = GetHttpClient())
            {
                client.DefaultRequestHeaders.Clear();
                client.DefaultRequestHeaders.Add("Authorization", settings.UserAccount.IdToken);

                // The entity name selects the server path; the exercise and history methods below
                // differ from this one mainly in this name and in their request and response
                // types.
                var url = string.Format(SYNC_URL, "workout");

                foreach (var request in requests)
                {
                    // Reset per request so each request starts from its first page.
                    Dictionary<string, object> lastKey = null;

                    do
                    {
                        // The request object itself is modified and reserialized each round; the
                        // first round sends a null key, later rounds send the key the previous
                        // page returned.
                        request.LastKey = lastKey;

                        var response = await client.PostAsync(
                            url,
                            new StringContent(
                                Newtonsoft.Json.JsonConvert.SerializeObject(request),
                            Encoding.UTF8,
                            "application/json"));

                        if (response.IsSuccessStatusCode)
                        {
                            var resContent = await response.Content.ReadAsStringAsync();
                            var responseObject = Newtonsoft.Json.JsonConvert.DeserializeObject<WorkoutSyncDownResponse>(resContent);

                            // A non-null key means more pages exist and the loop posts again; a
                            // null key from the server ends paging for this request.
                            lastKey = responseObject.LastKey;
                            result.Add(responseObject);
                        }
                        else
                        {
                            // Any failure aborts the whole download and discards pages already
                            // collected, since the result is only returned after every loop
                            // completes.
                            if (response.StatusCode == HttpStatusCode.Unauthorized)
                            {
                                throw new NotAuthorizedException("SyncDownWorkouts not authorized");
                            }
                            else
                            {
                                var statusCode = response.StatusCode.ToString();
                                var resContent = await response.Content.ReadAsStringAsync();
                                throw new Exception($"{statusCode}:{resContent}");
                            }
                        }
                    }
                    while (lastKey != null);
                }
            }

            return result;
        }

        /// <summary>
        /// Uploads each request with its own PUT, in order; an empty sequence sends nothing but
        /// still needs a valid token.
        /// </summary>
        public async Task SyncUpWorkouts(IEnumerable<WorkoutSyncUpRequest> requests)
        {
            await EnsureAccessTokenIsValid();

            var settings = await settingsRepo.GetAsync();

            using (var client = GetHttpClient())
            {
                client.DefaultRequestHeaders.Clear();
                client.DefaultRequestHeaders.Add("Authorization", settings.UserAccount.IdToken);

                var url = string.Format(SYNC_URL, "workout");

                foreach (var request in requests)
                {
                    // Requests are sent one at a time, so when one fails and throws, the earlier
                    // ones have already reached the server and later ones are never sent.
                    var response = await client.PutAsync(
                        url,
                        new StringContent(
                            Newtonsoft.Json.JsonConvert.SerializeObject(request),
                            Encoding.UTF8,
                            "application/json"));

                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        throw new NotAuthorizedException("SyncUpWorkouts not authorized");
                    }
                    else if(!response.IsSuccessStatusCode)
                    {
                        var statusCode = response.StatusCode.ToString();
                        var resContent = await response.Content.ReadAsStringAsync();
                        throw new Exception($"{statusCode}:{resContent}");
                    }
                }
            }
        }

        /// <summary>
        /// Same paging scheme as SyncDownWorkouts, posting to the exercise sync path and collecting
        /// ExerciseSyncDownResponse pages.
        /// </summary>
        public async Task<IEnumerable<ExerciseSyncDownResponse>> SyncDownExercises(ExerciseSyncDownRequest[] requests)
        {
            var result = new List<ExerciseSyncDownResponse>();

            await EnsureAccessTokenIsValid();

            var settings = await settingsRepo.GetAsync();

            using (var client = GetHttpClient())
            {
                client.DefaultRequestHeaders.Clear();
                client.DefaultRequestHeaders.Add("Authorization", settings.UserAccount.IdToken);

                var url = string.Format(SYNC_URL, "exercise");

                foreach (var request in requests)
                {
                    Dictionary<string, object> lastKey = null;

                    do
                    {
                        request.LastKey = lastKey;

                        var response = await client.PostAsync(
                            url,
                            new StringContent(
                                Newtonsoft.Json.JsonConvert.SerializeObject(request),
                            Encoding.UTF8,
                            "application/json"));

                        if (response.IsSuccessStatusCode)
                        {
                            var resContent = await response.Content.ReadAsStringAsync();
                            var responseObject = Newtonsoft.Json.JsonConvert.DeserializeObject<ExerciseSyncDownResponse>(resContent);

                            // As with workouts, a non-null key triggers another POST for the same
                            // request and a null key moves on to the next request.
                            lastKey = responseObject.LastKey;
                            result.Add(responseObject);
                        }
                        else
                        {
                            if (response.StatusCode == HttpStatusCode.Unauthorized)
                            {
                                throw new NotAuthorizedException("SyncDownExercises not authorized");
                            }
                            else
                            {
                                var statusCode = response.StatusCode.ToString();
                                var resContent = await response.Content.ReadAsStringAsync();
                                throw new Exception($"{statusCode}:{resContent}");
                            }
                        }
                    }
                    while (lastKey != null);
                }
            }

            return result;
        }

        /// <summary>
        /// Same one-PUT-per-request upload as SyncUpWorkouts, sent to the exercise sync path; the
        /// first failure stops the rest.
        /// </summary>
        public async Task SyncUpExercises(IEnumerable<ExerciseSyncUpRequest> requests)
        {
            await EnsureAccessTokenIsValid();

            var settings = await settingsRepo.GetAsync();

            using (var client = GetHttpClient())
            {
                client.DefaultRequestHeaders.Clear();
                client.DefaultRequestHeaders.Add("Authorization", settings.UserAccount.IdToken);

                var url = string.Format(SYNC_URL, "exercise");

                foreach (var request in requests)
                {
                    var response = await client.PutAsync(
                        url,
                        new StringContent(
                            Newtonsoft.Json.JsonConvert.SerializeObject(request),
                            Encoding.UTF8,
                            "application/json"));

                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        throw new NotAuthorizedException("SyncUpExercises not authorized");
                    }
                    else if(!response.IsSuccessStatusCode)
                    {
                        var statusCode = response.StatusCode.ToString();
                        var resContent = await response.Content.ReadAsStringAsync();
                        throw new Exception($"{statusCode}:{resContent}");
                    }
                }
            }
        }

        /// <summary>
        /// Same paging scheme as the other download methods, for workout history pages.
        /// </summary>
        public async Task<IEnumerable<WorkoutHistorySyncDownResponse>> SyncDownWorkoutHistories(WorkoutHistorySyncDownRequest[] requests)
        {
            var result = new List<WorkoutHistorySyncDownResponse>();

            await EnsureAccessTokenIsValid();

            var settings = await settingsRepo.GetAsync();

            using (var client = GetHttpClient())
            {
                client.DefaultRequestHeaders.Clear();
                client.DefaultRequestHeaders.Add("Authorization", settings.UserAccount.IdToken);

                // The path name for workout history is "wohistory", shared with
                // SyncUpWorkoutHistories.
                var url = string.Format(SYNC_URL, "wohistory");

                foreach (var request in requests)
                {
                    Dictionary<string, object> lastKey = null;

                    do
                    {
                        request.LastKey = lastKey;

                        var response = await client.PostAsync(
                            url,
                            new StringContent(
                                Newtonsoft.Json.JsonConvert.SerializeObject(request),
                                Encoding.UTF8,
                                "application/json"));

                        if (response.IsSuccessStatusCode)
                        {
                            var resContent = await response.Content.ReadAsStringAsync();
                            var responseObject = Newtonsoft.Json.JsonConvert.DeserializeObject<WorkoutHistorySyncDownResponse>(resContent);

                            lastKey = responseObject.LastKey;
                            result.Add(responseObject);
                        }
                        else
                        {
                            if (response.StatusCode == HttpStatusCode.Unauthorized)
                            {
                                throw new NotAuthorizedException("SyncDownWorkoutHistories not authorized");
                            }
                            else
                            {
                                var statusCode = response.StatusCode.ToString();
                                var resContent = await response.Content.ReadAsStringAsync();
                                throw new Exception($"{statusCode}:{resContent}");
                            }
                        }
                    }
                    while (lastKey != null);
                }
            }

            return result;
        }

        /// <summary>
        /// Uploads workout history entries one PUT at a time to the "wohistory" path, stopping at
        /// the first failure.
        /// </summary>
        public async Task SyncUpWorkoutHistories(IEnumerable<WorkoutHistorySyncUpRequest> requests)
        {
            await EnsureAccessTokenIsValid();

            var settings = await settingsRepo.GetAsync();

            using (var client = GetHttpClient())
            {
                client.DefaultRequestHeaders.Clear();
                client.DefaultRequestHeaders.Add("Authorization", settings.UserAccount.IdToken);

                var url = string.Format(SYNC_URL, "wohistory");

                foreach (var request in requests)
                {
                    var response = await client.PutAsync(
                        url,
                        new StringContent(
                            Newtonsoft.Json.JsonConvert.SerializeObject(request),
                            Encoding.UTF8,
                            "application/json"));

                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        throw new NotAuthorizedException("SyncUpWorkoutHistories not authorized");
                    }
                    else if(!response.IsSuccessStatusCode)
                    {
                        var statusCode = response.StatusCode.ToString();
                        var resContent = await response.Content.ReadAsStringAsync();
                        throw new Exception($"{statusCode}:{resContent}");
                    }
                }
            }
        }

        /// <summary>
        /// Same paging scheme as the other download methods, for exercise history pages.
        /// </summary>
        public async Task<IEnumerable<ExerciseHistorySyncDownResponse>> SyncDownExerciseHistories(ExerciseHistorySyncDownRequest[] requests)
        {
            var result = new List<ExerciseHistorySyncDownResponse>();

            await EnsureAccessTokenIsValid();

            var settings = await settingsRepo.GetAsync();

            using (var client = GetHttpClient())
            {
                client.DefaultRequestHeaders.Clear();
                client.DefaultRequestHeaders.Add("Authorization", settings.UserAccount.IdToken);

                // Exercise history uses the "exhistory" path, shared with SyncUpExerciseHistories.
                var url = string.Format(SYNC_URL, "exhistory");

                foreach (var request in requests)
                {
                    Dictionary<string, object> lastKey = null;

                    do
                    {
                        request.LastKey = lastKey;

                        var response = await client.PostAsync(
                            url,
                            new StringContent(
                                Newtonsoft.Json.JsonConvert.SerializeObject(request),
                                Encoding.UTF8,
                                "application/json"));

                        if (response.IsSuccessStatusCode)
                        {
                            var resContent = await response.Content.ReadAsStringAsync();
                            var responseObject = Newtonsoft.Json.JsonConvert.DeserializeObject<ExerciseHistorySyncDownResponse>(resContent);

                            lastKey = responseObject.LastKey;
                            result.Add(responseObject);
                        }
                        else
                        {
                            if (response.StatusCode == HttpStatusCode.Unauthorized)
                            {
                                throw new NotAuthorizedException("SyncDownExerciseHistories not authorized");
                            }
                            else
                            {
                                var statusCode = response.StatusCode.ToString();
                                var resContent = await response.Content.ReadAsStringAsync();
                                throw new Exception($"{statusCode}:{resContent}");
                            }
                        }
                    }
                    while (lastKey != null);
                }
            }

            return result;
        }

        /// <summary>
        /// Uploads exercise history entries one PUT at a time to the "exhistory" path; entries
        /// before a failing one have already been sent.
        /// </summary>
        public async Task SyncUpExerciseHistories(IEnumerable<ExerciseHistorySyncUpRequest> requests)
        {
            await EnsureAccessTokenIsValid();

            var settings = await settingsRepo.GetAsync();

            using (var client = GetHttpClient())
            {
                client.DefaultRequestHeaders.Clear();
                client.DefaultRequestHeaders.Add("Authorization", settings.UserAccount.IdToken);

                var url = string.Format(SYNC_URL, "exhistory");

                foreach (var request in requests)
                {
                    var response = await client.PutAsync(
                        url,
                        new StringContent(
                            Newtonsoft.Json.JsonConvert.SerializeObject(request),
                            Encoding.UTF8,
                            "application/json"));

                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        throw new NotAuthorizedException("SyncUpExerciseHistories not authorized");
                    }
                    else if (!response.IsSuccessStatusCode)
                    {
                        var statusCode = response.StatusCode.ToString();
                        var resContent = await response.Content.ReadAsStringAsync();
                        throw new Exception($"{statusCode}:{resContent}");
                    }
                }
            }
        }

        /// <summary>
        /// Returns the deserialized high score on success; 401 and other failures throw as in the
        /// sync methods.
        /// </summary>
        public async Task<HighScoreGetResponse> GetHighScore()
        {
            await EnsureAccessTokenIsValid();

            var settings = await settingsRepo.GetAsync();

            using (var client = GetHttpClient())
            {
                client.DefaultRequestHeaders.Clear();
                client.DefaultRequestHeaders.Add("Authorization", settings.UserAccount.IdToken);

                // A plain GET with only the Authorization header; no request body or query values
                // are sent.
                var response = await client.GetAsync(HIGHSCORE_GET_URL);

                if (response.IsSuccessStatusCode)
                {
                    var resContent = await response.Content.ReadAsStringAsync();
                    var result = Newtonsoft.Json.JsonConvert.DeserializeObject<HighScoreGetResponse>(resContent);
                    return result;
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new NotAuthorizedException("GetHighScore not authorized");
                }
                else 
                {
                    var statusCode = response.StatusCode.ToString();
                    var resContent = await response.Content.ReadAsStringAsync();
                    throw new Exception($"{statusCode}:{resContent}");
                }
            }
        }

        /// <summary>
        /// Posts the caller's JSON unchanged to the premium validation endpoint and returns whether
        /// the server accepted it, recording the outcome in settings.
        /// </summary>
        public async Task<bool> Validate(string requestJson)
        {
            try
            {
                // No token check is done here and no Authorization header is added, so validation
                // works without a signed-in user.
                var settings = await settingsRepo.GetAsync();
                
                using (var client = GetHttpClient())
                {
                    // Clearing removes any headers a reused client might carry, so the request
                    // goes out with no Authorization header.
                    client.DefaultRequestHeaders.Clear();

                    var response = await client.PostAsync(
                        PREMIUM_VALIDATE_URL,
                        new StringContent(
                            requestJson,
                            Encoding.UTF8,
                            "application/json"));

                    if(response.IsSuccessStatusCode)
                    {
                        // Stored as UTC ticks at the moment of success and committed together with
                        // the premium information.
                        settings.LastReceiptValidateTick = DateTime.UtcNow.Ticks;
                        await settings.CommitPremiumInfo();

                        LogUtil.LogEvent("PremiumValidateSuccess");
                    }
                    else
                    {
                        // Only a non-success response clears premium info; an exception thrown
                        // before a response arrives leaves it as it was.
                        settings.ClearPremiumInfo();

                        LogUtil.LogEvent("PremiumValidateFail");
                    }

                    // The result mirrors the HTTP status, whatever the response body contains.
                    return response.IsSuccessStatusCode;
                }
            }
            catch(Exception e)
            {
                // Any exception, including network errors and failures while committing settings,
                // is logged and swallowed so the method ends with false instead of throwing.
                LogUtil.LogException("FailValidatePremium", e);
            }

            // Reached only through the catch block, since every path inside the try returns.
            return false;
        }

        /// <summary>
        /// Fetches a version number from the home endpoint without any token check or Authorization
        /// header.
        /// </summary>
        public async Task<int> Home()
        {
            using (var client = GetHttpClient())
            {
                // Nothing is added after clearing, so the request is sent with no Authorization
                // header.
                client.DefaultRequestHeaders.Clear();
                var response = await client.GetAsync(HOME_URL);
                if (!response.IsSuccessStatusCode)
                {
                    // A non-success status is reported as version 0 instead of an exception,
                    // although exceptions thrown by GetAsync itself still propagate.
                    return 0;
                }

                var content = await response.Content.ReadAsStringAsync();
                var result = JsonConvert.DeserializeObject<HomeResponse>(content);
                // A body that deserializes to null also yields 0, so callers cannot tell an error
                // apart from a server that reports version 0.
                return result?.Version ?? 0;
            }
        }
    }
}
