/*
 * Runs asynchronous work items one at a time, in the order they were queued, on one background
 * loop shared by the whole process. Enqueue wraps the caller's generator in a closure that
 * completes a TaskCompletionSource, queues it, and releases the semaphore once. The worker waits
 * on the semaphore, dequeues one item and awaits it before taking the next, so items never
 * overlap.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace RensaTix.Helpers
{
    public class MainTaskQueueHelper
    {
        private static readonly Lazy<MainTaskQueueHelper> instanceHolder =
            new Lazy<MainTaskQueueHelper>(() => new MainTaskQueueHelper());

        private readonly ConcurrentQueue<Func<Task>> _tasks = new ConcurrentQueue<Func<Task>>();
        private readonly SemaphoreSlim _signal = new SemaphoreSlim(0);
        private readonly Task _worker; // 백그라운드 처리 태스크
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();

        // 싱글톤 인스턴스
        public static MainTaskQueueHelper Instance => instanceHolder.Value;

        // Task를 생성해서 큐에 넣고, 호출자는 Task 결과를 await 가능
        // Func을 캡쳐하여 나중에 Task를 생성하게 하여, Task.Run 시점 조절 가능
        public Task<T> Enqueue<T>(Func<Task<T>> taskGenerator)
        {
            // Continuations run asynchronously, so a caller's code after await does not run inline
            // on the worker loop and hold up the next item.
            var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);

            _tasks.Enqueue(async () =>
            {
                try
                {
                    T result = await taskGenerator();
                    tcs.SetResult(result);
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                }
            });

            // One release per queued item keeps the semaphore count equal to the number of waiting
            // items.
            _signal.Release(); // 처리 알림
            return tcs.Task;
        }

        private async Task ProcessQueueAsync()
        {
            while (!_cts.Token.IsCancellationRequested)
            {
                await _signal.WaitAsync(_cts.Token);

                if (_tasks.TryDequeue(out var taskFunc))
                {
                    // Item exceptions are already passed to the caller's task, so this catch only
                    // keeps the loop alive.
                    try { await taskFunc(); }
                    catch (Exception) { }
                }
            }
        }

        private MainTaskQueueHelper()
        {
            // The loop starts on the first access to Instance.
            _worker = Task.Run(ProcessQueueAsync); // 백그라운드 처리 시작
        }

        /// <summary>
        /// Cancelling makes the pending WaitAsync throw, which ends the loop; items still queued
        /// are not run, and their tasks stay incomplete.
        /// </summary>
        public void Dispose()
        {
            _cts.Cancel();
            _signal.Dispose();
            _cts.Dispose();
        }
    }
}
