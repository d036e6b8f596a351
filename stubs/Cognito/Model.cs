// Stand-in for AWSSDK.CognitoIdentityProvider's model types: the requests, responses and exceptions FitMate's
// AAWSService and pages use.
using Amazon.Runtime;

namespace Amazon.CognitoIdentityProvider.Model
{
    /// <summary>
    /// Only these three fields exist; the SDK's SignUpRequest also has UserAttributes, SecretHash,
    /// ValidationData and ClientMetadata.
    /// </summary>
    public class SignUpRequest : AmazonWebServiceRequest
    {
        public string ClientId { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public class ConfirmSignUpRequest : AmazonWebServiceRequest
    {
        public string ClientId { get; set; }
        public string Username { get; set; }
        public string ConfirmationCode { get; set; }
    }

    public class ResendConfirmationCodeRequest : AmazonWebServiceRequest
    {
        public string ClientId { get; set; }
        public string Username { get; set; }
    }

    public class ForgotPasswordRequest : AmazonWebServiceRequest
    {
        public string ClientId { get; set; }
        public string Username { get; set; }
    }

    public class ConfirmForgotPasswordRequest : AmazonWebServiceRequest
    {
        public string ClientId { get; set; }
        public string Username { get; set; }
        public string ConfirmationCode { get; set; }
        public string Password { get; set; }
    }

    public class ChangePasswordRequest : AmazonWebServiceRequest
    {
        public string AccessToken { get; set; }
        public string PreviousPassword { get; set; }
        public string ProposedPassword { get; set; }
    }

    /// <summary>
    /// Empty here, as are the other responses below; the SDK's SignUpResponse carries UserSub,
    /// UserConfirmed and CodeDeliveryDetails.
    /// </summary>
    public class SignUpResponse : AmazonWebServiceResponse
    {
    }

    public class ConfirmSignUpResponse : AmazonWebServiceResponse
    {
    }

    public class ResendConfirmationCodeResponse : AmazonWebServiceResponse
    {
    }

    public class ForgotPasswordResponse : AmazonWebServiceResponse
    {
    }

    public class ConfirmForgotPasswordResponse : AmazonWebServiceResponse
    {
    }

    public class ChangePasswordResponse : AmazonWebServiceResponse
    {
    }

    /// <summary>
    /// The SDK type's TokenType and NewDeviceMetadata are absent here.
    /// </summary>
    public class AuthenticationResultType
    {
        public string AccessToken { get; set; }
        public int ExpiresIn { get; set; }
        public string IdToken { get; set; }
        public string RefreshToken { get; set; }
    }

    public class NotAuthorizedException : AmazonCognitoIdentityProviderException
    {
        public NotAuthorizedException(string message) : base(message)
        {
        }
    }

    public class UserNotConfirmedException : AmazonCognitoIdentityProviderException
    {
        public UserNotConfirmedException(string message) : base(message)
        {
        }
    }

    public class UserNotFoundException : AmazonCognitoIdentityProviderException
    {
        public UserNotFoundException(string message) : base(message)
        {
        }
    }

    public class UsernameExistsException : AmazonCognitoIdentityProviderException
    {
        public UsernameExistsException(string message) : base(message)
        {
        }
    }

    public class CodeMismatchException : AmazonCognitoIdentityProviderException
    {
        public CodeMismatchException(string message) : base(message)
        {
        }
    }

    public class ExpiredCodeException : AmazonCognitoIdentityProviderException
    {
        public ExpiredCodeException(string message) : base(message)
        {
        }
    }

    public class InvalidPasswordException : AmazonCognitoIdentityProviderException
    {
        public InvalidPasswordException(string message) : base(message)
        {
        }
    }

    public class InvalidParameterException : AmazonCognitoIdentityProviderException
    {
        public InvalidParameterException(string message) : base(message)
        {
        }
    }

    public class LimitExceededException : AmazonCognitoIdentityProviderException
    {
        public LimitExceededException(string message) : base(message)
        {
        }
    }

    public class TooManyRequestsException : AmazonCognitoIdentityProviderException
    {
        public TooManyRequestsException(string message) : base(message)
        {
        }
    }

    public class TooManyFailedAttemptsException : AmazonCognitoIdentityProviderException
    {
        public TooManyFailedAttemptsException(string message) : base(message)
        {
        }
    }
}
