// Stand-in for AWSSDK.CognitoIdentityProvider's client: the user-pool calls FitMate's AAWSService makes, sent as plain
// JSON (POST to the address in AWS_ENDPOINT_URL, header X-Amz-Target: AWSCognitoIdentityProviderService.<Operation>)
// to the FitMate server's user pool; an error answer {"__type", "message"} is thrown as the matching exception.
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CognitoIdentityProvider.Model;
using Amazon.Runtime;
using Amazon.Runtime.Endpoints;
using Amazon.Runtime.Internal;

namespace Amazon.CognitoIdentityProvider
{
    public interface IAmazonCognitoIdentityProvider : IDisposable
    {
    }

    public class AmazonCognitoIdentityProviderConfig : ClientConfig
    {
        public AmazonCognitoIdentityProviderConfig()
            : base(new DefaultConfigurationProvider(new[] { new DefaultConfiguration { Name = DefaultConfigurationMode.Standard } }))
        {
        }

        public override string ServiceVersion => "2016-04-18";
        public override string UserAgent => "FitMate-Cognito-stand-in";
        public override string RegionEndpointServiceName => "cognito-idp";

        public override Endpoint DetermineServiceOperationEndpoint(ServiceOperationEndpointParameters parameters)
        {
            return new Endpoint(Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL"));
        }
    }

    public class AuthFlowType : ConstantClass
    {
        public static readonly AuthFlowType REFRESH_TOKEN_AUTH = new AuthFlowType("REFRESH_TOKEN_AUTH");
        public static readonly AuthFlowType USER_PASSWORD_AUTH = new AuthFlowType("USER_PASSWORD_AUTH");

        public AuthFlowType(string value) : base(value)
        {
        }
    }

    public class AmazonCognitoIdentityProviderException : AmazonServiceException
    {
        public AmazonCognitoIdentityProviderException(string message) : base(message)
        {
        }
    }

    public class AmazonCognitoIdentityProviderClient : IAmazonCognitoIdentityProvider
    {
        private static readonly HttpClient http = new HttpClient();

        /// <summary>
        /// Both arguments are ignored in this stub: requests go unsigned to AWS_ENDPOINT_URL,
        /// whereas the SDK client uses the credentials to sign requests and resolves its endpoint
        /// from the config.
        /// </summary>
        public AmazonCognitoIdentityProviderClient(AWSCredentials credentials, AmazonCognitoIdentityProviderConfig clientConfig)
        {
        }

        public virtual Task<SignUpResponse> SignUpAsync(SignUpRequest request, CancellationToken cancellationToken = default)
        {
            return CallAsync<SignUpResponse>("SignUp", new JsonObject
            {
                ["ClientId"] = request.ClientId,
                ["Username"] = request.Username,
                ["Password"] = request.Password
            }, cancellationToken);
        }

        public virtual Task<ConfirmSignUpResponse> ConfirmSignUpAsync(ConfirmSignUpRequest request, CancellationToken cancellationToken = default)
        {
            return CallAsync<ConfirmSignUpResponse>("ConfirmSignUp", new JsonObject
            {
                ["ClientId"] = request.ClientId,
                ["Username"] = request.Username,
                ["ConfirmationCode"] = request.ConfirmationCode
            }, cancellationToken);
        }

        public virtual Task<ResendConfirmationCodeResponse> ResendConfirmationCodeAsync(ResendConfirmationCodeRequest request, CancellationToken cancellationToken = default)
        {
            return CallAsync<ResendConfirmationCodeResponse>("ResendConfirmationCode", new JsonObject
            {
                ["ClientId"] = request.ClientId,
                ["Username"] = request.Username
            }, cancellationToken);
        }

        public virtual Task<ForgotPasswordResponse> ForgotPasswordAsync(ForgotPasswordRequest request, CancellationToken cancellationToken = default)
        {
            return CallAsync<ForgotPasswordResponse>("ForgotPassword", new JsonObject
            {
                ["ClientId"] = request.ClientId,
                ["Username"] = request.Username
            }, cancellationToken);
        }

        public virtual Task<ConfirmForgotPasswordResponse> ConfirmForgotPasswordAsync(ConfirmForgotPasswordRequest request, CancellationToken cancellationToken = default)
        {
            return CallAsync<ConfirmForgotPasswordResponse>("ConfirmForgotPassword", new JsonObject
            {
                ["ClientId"] = request.ClientId,
                ["Username"] = request.Username,
                ["ConfirmationCode"] = request.ConfirmationCode,
                ["Password"] = request.Password
            }, cancellationToken);
        }

        public virtual Task<ChangePasswordResponse> ChangePasswordAsync(ChangePasswordRequest request, CancellationToken cancellationToken = default)
        {
            return CallAsync<ChangePasswordResponse>("ChangePassword", new JsonObject
            {
                ["AccessToken"] = request.AccessToken,
                ["PreviousPassword"] = request.PreviousPassword,
                ["ProposedPassword"] = request.ProposedPassword
            }, cancellationToken);
        }

        // InitiateAuth, for CognitoUser: USER_PASSWORD_AUTH {USERNAME, PASSWORD} or REFRESH_TOKEN_AUTH {REFRESH_TOKEN}.
        internal async Task<AuthenticationResultType> InitiateAuthAsync(string clientId, AuthFlowType flow, JsonObject parameters)
        {
            var response = await SendAsync("InitiateAuth", new JsonObject
            {
                ["ClientId"] = clientId,
                ["AuthFlow"] = flow.Value,
                ["AuthParameters"] = parameters
            }, CancellationToken.None);
            // A challenge answer (ChallengeName with no AuthenticationResult) is not told apart
            // here: the three tokens come back null and ExpiresIn 0, while the SDK's
            // InitiateAuthResponse exposes the challenge and its Session.
            var result = response.Body["AuthenticationResult"];
            return new AuthenticationResultType
            {
                AccessToken = (string)result?["AccessToken"],
                IdToken = (string)result?["IdToken"],
                RefreshToken = (string)result?["RefreshToken"],
                ExpiresIn = (int?)result?["ExpiresIn"] ?? 0
            };
        }

        private async Task<T> CallAsync<T>(string operation, JsonObject body, CancellationToken cancellationToken)
            where T : AmazonWebServiceResponse, new()
        {
            var response = await SendAsync(operation, body, cancellationToken);
            // The answer body is dropped: the response holds only the HTTP status and an empty
            // ResponseMetadata, whereas the SDK fills each response property from the body.
            return new T
            {
                HttpStatusCode = response.Status,
                ResponseMetadata = new ResponseMetadata()
            };
        }

        private async Task<(System.Net.HttpStatusCode Status, JsonNode Body)> SendAsync(string operation, JsonObject body, CancellationToken cancellationToken)
        {
            var endpoint = Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL");
            if (string.IsNullOrWhiteSpace(endpoint))
            {
                throw new AmazonClientException("AWS_ENDPOINT_URL is not set: it must name the FitMate server's user pool");
            }

            using (var request = new HttpRequestMessage(HttpMethod.Post, endpoint))
            {
                request.Headers.Add("X-Amz-Target", "AWSCognitoIdentityProviderService." + operation);
                request.Content = new StringContent(body.ToJsonString(), Encoding.UTF8);
                request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-amz-json-1.1");

                // Each request is sent once, while the SDK client retries throttling and transient
                // failures before throwing.
                using (var response = await http.SendAsync(request, cancellationToken))
                {
                    var text = await response.Content.ReadAsStringAsync(cancellationToken);
                    var json = string.IsNullOrWhiteSpace(text) ? new JsonObject() : JsonNode.Parse(text);

                    if (!response.IsSuccessStatusCode)
                    {
                        var type = (string)json?["__type"] ?? string.Empty;
                        var error = CreateException(type.Substring(type.IndexOf('#') + 1), (string)json?["message"] ?? response.ReasonPhrase);
                        error.ErrorCode = type;
                        error.ErrorType = ErrorType.Sender;
                        error.StatusCode = response.StatusCode;
                        throw error;
                    }

                    return (response.StatusCode, json);
                }
            }
        }

        private static AmazonCognitoIdentityProviderException CreateException(string type, string message)
        {
            switch (type)
            {
                case "NotAuthorizedException": return new NotAuthorizedException(message);
                case "UserNotConfirmedException": return new UserNotConfirmedException(message);
                case "UserNotFoundException": return new UserNotFoundException(message);
                case "UsernameExistsException": return new UsernameExistsException(message);
                case "CodeMismatchException": return new CodeMismatchException(message);
                case "ExpiredCodeException": return new ExpiredCodeException(message);
                case "InvalidPasswordException": return new InvalidPasswordException(message);
                case "InvalidParameterException": return new InvalidParameterException(message);
                case "LimitExceededException": return new LimitExceededException(message);
                case "TooManyRequestsException": return new TooManyRequestsException(message);
                case "TooManyFailedAttemptsException": return new TooManyFailedAttemptsException(message);
                // Only these eleven codes get their own type; other Cognito errors, such as
                // PasswordResetRequiredException, arrive here as the base exception, where the SDK
                // throws their specific types.
                default: return new AmazonCognitoIdentityProviderException(message);
            }
        }

        public void Dispose()
        {
        }
    }
}
