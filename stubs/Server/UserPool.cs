// Stand-in for the Amazon Cognito user pool FitMate signs in to (e-mail as user name, passwords of 8 characters or more).
// Protocol, as the Cognito stand-in client sends it: POST / with the header X-Amz-Target: AWSCognitoIdentityProviderService.<Op>
// and a JSON body; an error answers 400 {"__type": "<Exception name>", "message": "..."}.
// Ops: SignUp, ConfirmSignUp, ResendConfirmationCode, InitiateAuth (USER_PASSWORD_AUTH, REFRESH_TOKEN_AUTH), ForgotPassword,
// ConfirmForgotPassword, ChangePassword. The code it "e-mails" is printed: "[mail] <e-mail> code <6 digits>".
// Tokens are HS256-signed JWTs (token_use id/access/refresh; the ID token names the user by sub and email).
using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace FitMate.Server
{
    public class PoolException : Exception
    {
        public PoolException(string type, string message) : base(message)
        {
            Type = type;
        }

        public string Type { get; }
    }

    public class UserPool
    {
        private const int TokenSeconds = 3600;
        private const int RefreshTokenDays = 60;

        private readonly ServerData data;
        private readonly int codeSeconds;

        public UserPool(ServerData data, int codeSeconds)
        {
            this.data = data;
            this.codeSeconds = codeSeconds;
        }

        /// <summary>
        /// The request's ClientId is never read, so any app client is accepted, while Cognito
        /// requires ClientId for every operation here except ChangePassword and rejects an unknown
        /// one.
        /// </summary>
        public JsonObject Handle(string operation, JsonObject body)
        {
            var user = ServerData.Str(body, "Username");
            switch (operation)
            {
                case "SignUp":
                    return SignUp(user, ServerData.Str(body, "Password"));
                case "ConfirmSignUp":
                    var confirmed = Find(user);
                    if (confirmed.Confirmed)
                    {
                        throw new PoolException("NotAuthorizedException", "User cannot be confirmed. Current status is CONFIRMED");
                    }
                    CheckCode(confirmed, "signup", ServerData.Str(body, "ConfirmationCode"));
                    confirmed.Confirmed = true;
                    confirmed.Code = null;
                    return new JsonObject();
                case "ResendConfirmationCode":
                    var unconfirmed = Find(user);
                    if (unconfirmed.Confirmed)
                    {
                        throw new PoolException("InvalidParameterException", "User is already confirmed.");
                    }
                    return SendCode(unconfirmed, "signup");
                case "InitiateAuth":
                    return InitiateAuth(ServerData.Str(body, "AuthFlow"), body["AuthParameters"]);
                case "ForgotPassword":
                    var forgetful = Find(user);
                    if (!forgetful.Confirmed)
                    {
                        throw new PoolException("UserNotConfirmedException", "User is not confirmed.");
                    }
                    return SendCode(forgetful, "reset");
                case "ConfirmForgotPassword":
                    var resetting = Find(user);
                    CheckCode(resetting, "reset", ServerData.Str(body, "ConfirmationCode"));
                    SetPassword(resetting, ServerData.Str(body, "Password"));
                    resetting.Code = null;
                    return new JsonObject();
                case "ChangePassword":
                    var changing = UserOf(ServerData.Str(body, "AccessToken"), "access")
                        ?? throw new PoolException("NotAuthorizedException", "Invalid Access Token");
                    if (!PasswordMatches(changing, ServerData.Str(body, "PreviousPassword")))
                    {
                        throw new PoolException("NotAuthorizedException", "Incorrect username or password.");
                    }
                    SetPassword(changing, ServerData.Str(body, "ProposedPassword"));
                    return new JsonObject();
                default:
                    throw new PoolException("UnknownOperationException", "Unknown operation " + operation);
            }
        }

        // The user an Authorization header's ID token names, or null when it is missing, forged, expired or of no user.
        public PoolUser Authenticate(string authorization)
        {
            if (authorization != null && authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                authorization = authorization.Substring(7);
            }
            return UserOf(authorization, "id");
        }

        private JsonObject SignUp(string userName, string password)
        {
            if (string.IsNullOrWhiteSpace(userName) || !userName.Contains('@') || string.IsNullOrEmpty(password))
            {
                throw new PoolException("InvalidParameterException", "Username should be an email and a password is required.");
            }
            var email = userName.Trim().ToLowerInvariant();
            if (data.Users.ContainsKey(email))
            {
                throw new PoolException("UsernameExistsException", "An account with the given email already exists.");
            }
            var user = new PoolUser { Email = email, Sub = Guid.NewGuid().ToString() };
            SetPassword(user, password);
            data.Users[email] = user;
            var result = SendCode(user, "signup");
            result["UserConfirmed"] = false;
            result["UserSub"] = user.Sub;
            return result;
        }

        private JsonObject InitiateAuth(string flow, JsonNode parameters)
        {
            if (flow == "USER_PASSWORD_AUTH")
            {
                var user = Find(ServerData.Str(parameters, "USERNAME"));
                if (!PasswordMatches(user, ServerData.Str(parameters, "PASSWORD")))
                {
                    throw new PoolException("NotAuthorizedException", "Incorrect username or password.");
                }
                if (!user.Confirmed)
                {
                    throw new PoolException("UserNotConfirmedException", "User is not confirmed.");
                }
                return Tokens(user, true);
            }
            if (flow == "REFRESH_TOKEN_AUTH" || flow == "REFRESH_TOKEN")
            {
                var user = UserOf(ServerData.Str(parameters, "REFRESH_TOKEN"), "refresh")
                    ?? throw new PoolException("NotAuthorizedException", "Invalid Refresh Token");
                return Tokens(user, false);
            }
            throw new PoolException("InvalidParameterException", "Unsupported AuthFlow " + flow);
        }

        private PoolUser Find(string userName)
        {
            if (userName != null && data.Users.TryGetValue(userName.Trim().ToLowerInvariant(), out var user))
            {
                return user;
            }
            throw new PoolException("UserNotFoundException", "User does not exist.");
        }

        private JsonObject SendCode(PoolUser user, string purpose)
        {
            user.Code = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
            user.CodePurpose = purpose;
            user.CodeExpiresTicks = DateTime.UtcNow.AddSeconds(codeSeconds).Ticks;
            Console.WriteLine($"[mail] {user.Email} code {user.Code}");
            return new JsonObject
            {
                ["CodeDeliveryDetails"] = new JsonObject
                {
                    ["AttributeName"] = "email",
                    ["DeliveryMedium"] = "EMAIL",
                    ["Destination"] = user.Email
                }
            };
        }

        private static void CheckCode(PoolUser user, string purpose, string code)
        {
            if (user.Code == null || user.CodePurpose != purpose || user.Code != code?.Trim())
            {
                throw new PoolException("CodeMismatchException", "Invalid verification code provided, please try again.");
            }
            if (user.CodeExpiresTicks < DateTime.UtcNow.Ticks)
            {
                throw new PoolException("ExpiredCodeException", "Invalid code provided, please request a code again.");
            }
        }

        private static void SetPassword(PoolUser user, string password)
        {
            // Only the length is checked, while a Cognito pool applies its configured password
            // policy, which by default also asks for upper- and lower-case letters, a digit and a
            // symbol.
            if (password == null || password.Length < 8)
            {
                throw new PoolException("InvalidPasswordException", "Password did not conform with policy: Password not long enough");
            }
            var salt = RandomNumberGenerator.GetBytes(16);
            user.Salt = Convert.ToBase64String(salt);
            user.PasswordHash = Convert.ToBase64String(Hash(password, salt));
        }

        private static bool PasswordMatches(PoolUser user, string password)
        {
            return password != null && CryptographicOperations.FixedTimeEquals(
                Hash(password, Convert.FromBase64String(user.Salt)),
                Convert.FromBase64String(user.PasswordHash));
        }

        private static byte[] Hash(string password, byte[] salt)
        {
            return Rfc2898DeriveBytes.Pbkdf2(password, salt, 10000, HashAlgorithmName.SHA256, 32);
        }

        private JsonObject Tokens(PoolUser user, bool withRefreshToken)
        {
            var now = DateTimeOffset.UtcNow;
            var result = new JsonObject
            {
                ["AccessToken"] = Sign(new JsonObject { ["sub"] = user.Sub, ["username"] = user.Email, ["token_use"] = "access", ["iat"] = now.ToUnixTimeSeconds(), ["exp"] = now.AddSeconds(TokenSeconds).ToUnixTimeSeconds() }),
                ["IdToken"] = Sign(new JsonObject { ["sub"] = user.Sub, ["email"] = user.Email, ["email_verified"] = true, ["token_use"] = "id", ["iat"] = now.ToUnixTimeSeconds(), ["exp"] = now.AddSeconds(TokenSeconds).ToUnixTimeSeconds() }),
                ["ExpiresIn"] = TokenSeconds,
                ["TokenType"] = "Bearer"
            };
            if (withRefreshToken)
            {
                // This refresh token is a readable signed JWT that UserOf checks like the others,
                // while Cognito's refresh token is encrypted and opaque to the client.
                result["RefreshToken"] = Sign(new JsonObject { ["sub"] = user.Sub, ["token_use"] = "refresh", ["iat"] = now.ToUnixTimeSeconds(), ["exp"] = now.AddDays(RefreshTokenDays).ToUnixTimeSeconds() });
            }
            return new JsonObject { ["AuthenticationResult"] = result, ["ChallengeParameters"] = new JsonObject() };
        }

        private string Sign(JsonObject payload)
        {
            // Tokens are signed with the shared secret from ServerData, while Cognito signs ID and
            // access tokens with RS256 and publishes the public keys as a JSON Web Key Set.
            var signed = Base64Url.EncodeToString("{\"alg\":\"HS256\",\"typ\":\"JWT\"}"u8) + "." + Base64Url.EncodeToString(Encoding.UTF8.GetBytes(payload.ToJsonString()));
            return signed + "." + Signature(signed);
        }

        private string Signature(string signed)
        {
            return Base64Url.EncodeToString(HMACSHA256.HashData(Convert.FromBase64String(data.Secret), Encoding.ASCII.GetBytes(signed)));
        }

        private PoolUser UserOf(string token, string use)
        {
            var parts = token?.Split('.');
            if (parts == null || parts.Length != 3 || !CryptographicOperations.FixedTimeEquals(
                    Encoding.ASCII.GetBytes(Signature(parts[0] + "." + parts[1])), Encoding.ASCII.GetBytes(parts[2])))
            {
                return null;
            }
            var payload = JsonNode.Parse(Base64Url.DecodeFromChars(parts[1]));
            if (ServerData.Str(payload, "token_use") != use || ServerData.Long(payload, "exp") < DateTimeOffset.UtcNow.ToUnixTimeSeconds())
            {
                return null;
            }
            var sub = ServerData.Str(payload, "sub");
            return data.Users.Values.FirstOrDefault(u => u.Sub == sub);
        }
    }
}
