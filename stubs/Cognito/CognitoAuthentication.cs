// Stand-in for Amazon.Extensions.CognitoAuthentication: the user pool, user and session types FitMate's AAWSService uses.
// Sign-in ("SRP") sends the password to the stand-in user pool as InitiateAuth USER_PASSWORD_AUTH; refresh sends
// REFRESH_TOKEN_AUTH with the session's refresh token.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Amazon.CognitoIdentityProvider;
using Amazon.CognitoIdentityProvider.Model;

namespace Amazon.Extensions.CognitoAuthentication
{
    public class CognitoUserPool
    {
        /// <summary>
        /// provider and clientSecret are dropped, so no SECRET_HASH is ever sent; the library
        /// computes one for app clients that have a secret.
        /// </summary>
        public CognitoUserPool(string poolID, string clientID, IAmazonCognitoIdentityProvider provider, string clientSecret = null)
        {
            PoolID = poolID;
            ClientID = clientID;
        }

        public string PoolID { get; }
        public string ClientID { get; }
    }

    public class CognitoUserSession
    {
        public CognitoUserSession(string idToken, string accessToken, string refreshToken, DateTime issuedTime, DateTime expirationTime)
        {
            IdToken = idToken;
            AccessToken = accessToken;
            RefreshToken = refreshToken;
            IssuedTime = issuedTime;
            ExpirationTime = expirationTime;
        }

        public string IdToken { get; }
        public string AccessToken { get; }
        public string RefreshToken { get; }
        public DateTime IssuedTime { get; }
        public DateTime ExpirationTime { get; }
    }

    public class AuthFlowResponse
    {
        public AuthFlowResponse(AuthenticationResultType authenticationResult)
        {
            AuthenticationResult = authenticationResult;
        }

        public AuthenticationResultType AuthenticationResult { get; }
    }

    public class InitiateSrpAuthRequest
    {
        public string Password { get; set; }
    }

    public class InitiateRefreshTokenAuthRequest
    {
        public AuthFlowType AuthFlowType { get; set; }
    }

    public class CognitoUser
    {
        private readonly AmazonCognitoIdentityProviderClient provider;

        public CognitoUser(string userID, string clientID, CognitoUserPool pool, IAmazonCognitoIdentityProvider provider,
                           string clientSecret = null, string status = null, string username = null, Dictionary<string, string> attributes = null)
        {
            UserID = userID;
            ClientID = clientID;
            // The cast throws InvalidCastException for any other IAmazonCognitoIdentityProvider,
            // where the library accepts any implementation.
            this.provider = (AmazonCognitoIdentityProviderClient)provider;
        }

        public string UserID { get; }
        public string ClientID { get; }
        public CognitoUserSession SessionTokens { get; set; }

        public async Task<AuthFlowResponse> StartWithSrpAuthAsync(InitiateSrpAuthRequest srpRequest)
        {
            var result = await provider.InitiateAuthAsync(ClientID, AuthFlowType.USER_PASSWORD_AUTH, new JsonObject
            {
                ["USERNAME"] = UserID,
                ["PASSWORD"] = srpRequest.Password
            });
            SessionTokens = new CognitoUserSession(result.IdToken, result.AccessToken, result.RefreshToken, DateTime.UtcNow, DateTime.UtcNow.AddSeconds(result.ExpiresIn));
            return new AuthFlowResponse(result);
        }

        public async Task<AuthFlowResponse> StartWithRefreshTokenAuthAsync(InitiateRefreshTokenAuthRequest refreshTokenRequest)
        {
            if (string.IsNullOrEmpty(SessionTokens?.RefreshToken))
            {
                throw new NotAuthorizedException("User is not authenticated.");
            }

            var result = await provider.InitiateAuthAsync(ClientID, refreshTokenRequest.AuthFlowType ?? AuthFlowType.REFRESH_TOKEN_AUTH, new JsonObject
            {
                ["REFRESH_TOKEN"] = SessionTokens.RefreshToken
            });
            SessionTokens = new CognitoUserSession(result.IdToken, result.AccessToken, SessionTokens.RefreshToken, DateTime.UtcNow, DateTime.UtcNow.AddSeconds(result.ExpiresIn));
            return new AuthFlowResponse(result);
        }
    }
}
