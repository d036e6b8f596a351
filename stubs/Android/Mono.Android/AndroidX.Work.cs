// Stand-in for AndroidX.Work (Xamarin.AndroidX.Work.Runtime): an enqueued one-time request runs its worker on a
// background thread at once, as the device does when the constraints are met (the device is online).
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace AndroidX.Work
{
    public enum NetworkType
    {
        Connected = 1
    }

    public class Constraints : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public Builder SetRequiredNetworkType(NetworkType networkType) => this;

            public Constraints Build() => new Constraints();
        }
    }

    public class WorkerParameters : Java.Lang.Object
    {
    }

    public abstract class ListenableWorker : Java.Lang.Object
    {
        protected ListenableWorker(Context context, WorkerParameters workerParams)
        {
        }

        public abstract class Result : Java.Lang.Object
        {
            public static Result InvokeSuccess() => new Success();

            public static Result InvokeFailure() => new Failure();

            class Success : Result
            {
            }

            class Failure : Result
            {
            }
        }
    }

    public abstract class Worker : ListenableWorker
    {
        protected Worker(Context context, WorkerParameters workerParams) : base(context, workerParams)
        {
        }

        public abstract Result DoWork();
    }

    public abstract class WorkRequest : Java.Lang.Object
    {
        internal Type WorkerType;
    }

    public class OneTimeWorkRequest : WorkRequest
    {
        public class Builder : Java.Lang.Object
        {
            Type workerType;

            public static Builder From<TWorker>() where TWorker : ListenableWorker => new Builder { workerType = typeof(TWorker) };

            public Builder SetConstraints(Constraints constraints) => this;

            public OneTimeWorkRequest Build() => new OneTimeWorkRequest { WorkerType = workerType };
        }
    }

    public class Operation : Java.Lang.Object
    {
    }

    public class WorkManager : Java.Lang.Object
    {
        public static WorkManager Instance { get; } = new WorkManager();

        public Operation Enqueue(WorkRequest workRequest)
        {
            // The worker gets empty WorkerParameters, the Result that DoWork returns is dropped,
            // and the Operation given back carries no state, unlike WorkManager, which records the
            // outcome.
            Task.Run(() => Android.OS.Looper.Run(() =>
                ((Worker)Activator.CreateInstance(workRequest.WorkerType, Application.Context, new WorkerParameters())).DoWork()));
            return new Operation();
        }
    }
}
