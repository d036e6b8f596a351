/*
 * Runs as a WorkManager worker that syncs workouts, exercises and their histories in the
 * background. The constructor takes the AWS service and each repository from the Xamarin.Forms
 * DependencyService. DoWork blocks on Sync, and Sync runs two SyncUtil passes one after the other:
 * first workouts and exercises, then workout and exercise histories. An exception from either pass
 * is logged and turned into a failure result, so a failed first pass also skips the second.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using AndroidX.Work;
using FenbeVel.BaseFormsLibrary.Utils;
using FenbeVel.FitMate.Forms.Repositories;
using FenbeVel.FitMate.Forms.Services;
using FenbeVel.FitMate.Forms.Utils;
using Xamarin.Forms;

namespace FenbeVel.FitMate.Forms.Droid.Services
{
    public class BackgroundSyncWorker : Worker
    {
        private readonly IAWSService awsService;
        private readonly IWorkoutRepository workoutRepo;
        private readonly ISettingsRepository settingsRepo;
        private readonly IShadowRepository shadowRepo;
        private readonly IWorkoutHistoryRepository workoutHistoryRepo;
        private readonly IExerciseRepository exerciseRepo;
        private readonly IExerciseHistoryRepository exerciseHistoryRepo;


        public BackgroundSyncWorker(Context context, WorkerParameters workerParams) : base(context, workerParams)
        {
            awsService = DependencyService.Get<IAWSService>();
            workoutRepo = DependencyService.Get<IWorkoutRepository>();
            settingsRepo = DependencyService.Get<ISettingsRepository>();
            shadowRepo = DependencyService.Get<IShadowRepository>();
            workoutHistoryRepo = DependencyService.Get<IWorkoutHistoryRepository>();
            exerciseRepo = DependencyService.Get<IExerciseRepository>();
            exerciseHistoryRepo = DependencyService.Get<IExerciseHistoryRepository>();
        }

        public override Result DoWork()
        {
            try {
                LogUtil.LogEvent("BackgroundSync");
                // WorkManager calls DoWork on a background thread, so blocking here lets the async
                // sync finish before a result is returned; a sync error arrives wrapped in an
                // AggregateException and is caught below.
                Sync().Wait();
                return Result.InvokeSuccess();
            } catch (Exception ex) {
                LogUtil.LogException("FailBackgroundSync", ex);
                return Result.InvokeFailure();
            }
        }

        private async Task Sync()
        {
            LogUtil.LogEvent("BeginBackgroundSync");

            // Workout and exercise definitions are synced before any history is sent.
            await SyncUtil.SyncWorkoutsAndExercises(settingsRepo, workoutRepo, exerciseRepo, workoutHistoryRepo, exerciseHistoryRepo, shadowRepo, awsService);
            await SyncUtil.SyncWorkoutAndExerciseHistories(settingsRepo, workoutHistoryRepo, exerciseHistoryRepo, shadowRepo, awsService);
        }
    }
}
