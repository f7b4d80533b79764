// Stand-in for the Windows Runtime (Microsoft.Windows.SDK.Contracts is not served here):
// Windows.Foundation.IAsyncOperation and the AsTask() extension that the callers reach through
// `using System`. An operation does its work when its result is asked for, on the task AsTask
// starts.
using System;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Foundation
{
    public interface IAsyncOperation<TResult>
    {
        TResult GetResults();
    }

    internal sealed class AsyncOperation<TResult> : IAsyncOperation<TResult>
    {
        private readonly Func<TResult> work;

        internal AsyncOperation(Func<TResult> work)
        {
            this.work = work;
        }

        public TResult GetResults()
        {
            return work();
        }
    }
}

namespace System
{
    public static class WindowsRuntimeSystemExtensions
    {
        public static Task<TResult> AsTask<TResult>(this IAsyncOperation<TResult> source)
        {
            return Task.Run(() => source.GetResults());
        }
    }
}
