/*
 * Awaits a task inside an async void method so callers need not await it; any exception goes to
 * the optional handler or is dropped.
 */
using RensaTix.Services;

namespace RensaTix.Helpers
{
    public static class TaskUtilities
    {
        public async static void FireAndForgetSafeAsync(this Task task, IErrorHandler handler = null)
        {
            try
            {
                await task;
            }
            catch (Exception ex)
            {
                handler?.HandleError(ex);
            }
        }
    }
}
