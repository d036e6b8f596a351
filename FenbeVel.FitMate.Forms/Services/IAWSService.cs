/*
 * Client contract for the app's AWS backend. Account calls go through Amazon Cognito: sign-up,
 * sign-in, verification and resending of codes, forgotten and changed passwords, and the current
 * CognitoUser. The Cognito response models come back to the caller. Each synced entity type has a
 * down call, which takes an array of requests and returns responses, and an up call, which takes a
 * sequence of requests and returns nothing. Feedback, high score, request validation and Home
 * complete the surface.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Amazon.CognitoIdentityProvider.Model;
using Amazon.Extensions.CognitoAuthentication;
using FenbeVel.FitMate.Forms.ServerModels;

namespace FenbeVel.FitMate.Forms.Services
{
    public interface IAWSService
    {
        CognitoUser CurrentUser();
        Task<SignUpResponse> SignUp(string userEmail, string password);
        Task SignIn(string userEmail, string password);
        Task<ConfirmSignUpResponse> VerifyAccount(string userEmail, string verificationCode);
        Task<ResendConfirmationCodeResponse> ResendVerificationCode(string userEmail);
        Task<ForgotPasswordResponse> ForgotPassword(string userEmail);
        Task<ConfirmForgotPasswordResponse> ConfirmForgotPassword(string userEmail, string verificationCode, string password);
        Task<ChangePasswordResponse> ChangePassword(string oldPassword, string newPassword);
        Task Feedback(FeedbackRequest request);
        Task<IEnumerable<WorkoutSyncDownResponse>> SyncDownWorkouts(WorkoutSyncDownRequest[] requests);
        Task SyncUpWorkouts(IEnumerable<WorkoutSyncUpRequest> requests);
        Task<IEnumerable<ExerciseSyncDownResponse>> SyncDownExercises(ExerciseSyncDownRequest[] requests);
        Task SyncUpExercises(IEnumerable<ExerciseSyncUpRequest> requests);
        Task<IEnumerable<WorkoutHistorySyncDownResponse>> SyncDownWorkoutHistories(WorkoutHistorySyncDownRequest[] requests);
        Task SyncUpWorkoutHistories(IEnumerable<WorkoutHistorySyncUpRequest> requests);
        Task<IEnumerable<ExerciseHistorySyncDownResponse>> SyncDownExerciseHistories(ExerciseHistorySyncDownRequest[] requests);
        Task SyncUpExerciseHistories(IEnumerable<ExerciseHistorySyncUpRequest> requests);
        Task<HighScoreGetResponse> GetHighScore();
        Task<bool> Validate(string requestJson);
        Task<int> Home();
    }
}
