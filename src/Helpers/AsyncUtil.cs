using System;
using System.Threading;
using System.Threading.Tasks;

namespace BrivoTra.Episerver.AdaptiveImages.Helpers
{
    /// <summary>
    /// Starting the work through a factory bound to TaskScheduler.Default runs the async body on
    /// the thread pool rather than on the caller's context, so blocking on it does not wait on a
    /// context the caller holds.
    /// </summary>
    public static class AsyncUtil
    {
        private static readonly TaskFactory _taskFactory = new TaskFactory(
            CancellationToken.None,
            TaskCreationOptions.None,
            TaskContinuationOptions.None,
            TaskScheduler.Default);

        /// <summary>
		/// Executes a Task on the default task scheduler and blocks the calling thread until it completes
		///  </summary> 
		public static void RunSync(Func<Task> task)
        {
            // Unwrap turns the Task<Task> returned by StartNew into the inner task. GetResult
            // rethrows the original exception instead of an AggregateException.
            _taskFactory.StartNew(task)
                .Unwrap()
                .GetAwaiter()
                .GetResult();
        }

        /// <summary>
        /// Executes a Task on the default task scheduler and blocks the calling thread until it completes
        /// </summary> 
        public static TResult RunSync<TResult>(Func<Task<TResult>> task)
        {
            return _taskFactory.StartNew(task)
                .Unwrap()
                .GetAwaiter()
                .GetResult();
        }
    }
}
