// Stands in for the Firebase Unity SDK (the game's server), written for this project: the app object,
// the editor URL setting (nothing to point at: the server is in the process) and the frame-loop delivery
// that every task of the Database and Storage stand-ins goes through; Firebase.Extensions' continuation on
// the main thread.
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase
{
    public class FirebaseApp
    {
        public static FirebaseApp DefaultInstance { get; } = new FirebaseApp();
    }

    static class Later
    {
        /// <summary>Runs the work on the engine's frame loop, after the caller returns, and completes the task there.</summary>
        internal static Task<T> Run<T>(Func<T> work)
        {
            var done = new TaskCompletionSource<T>();
            EngineHost.Post(() => {
                T result;
                try { result = work(); } catch (Exception e) { done.SetException(e); return; }
                done.SetResult(result);
            });
            return done.Task;
        }
    }
}

namespace Firebase.Unity.Editor
{
    public static class FirebaseEditorExtensions
    {
        public static void SetEditorDatabaseUrl(this FirebaseApp app, string url) { }
    }
}

namespace Firebase.Extensions
{
    public static class TaskExtension
    {
        /// <summary>Runs the continuation on the engine's main thread (the frame loop).</summary>
        public static Task ContinueWithOnMainThread(this Task task, Action<Task> continuation)
        {
            return task.ContinueWith(continuation, System.Threading.CancellationToken.None, TaskContinuationOptions.None, EngineHost.MainThread);
        }

        public static Task ContinueWithOnMainThread<T>(this Task<T> task, Action<Task<T>> continuation)
        {
            return task.ContinueWith(continuation, System.Threading.CancellationToken.None, TaskContinuationOptions.None, EngineHost.MainThread);
        }
    }
}
