// Stand-in for Cysharp UniTask (Cysharp.Threading.Tasks), which NuGet here does not serve.
// Only what the project awaits: UniTask / UniTask<T> values (here backed by a Task) and
// IUniTaskAsyncDisposable; AsUniTask turns a Task into one, as in UniTask.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Cysharp.Threading.Tasks
{
	/// <summary>
	/// Because it wraps a Task, a value here can be awaited more than once, while the library
	/// allows a UniTask to be awaited only once.
	/// </summary>
	public readonly struct UniTask
	{
		readonly Task task;

		internal UniTask(Task task) { this.task = task; }

		public Awaiter GetAwaiter() => new Awaiter((task ?? Task.CompletedTask).GetAwaiter());

		public readonly struct Awaiter : ICriticalNotifyCompletion
		{
			readonly TaskAwaiter awaiter;
			internal Awaiter(TaskAwaiter awaiter) { this.awaiter = awaiter; }
			public bool IsCompleted => awaiter.IsCompleted;
			public void GetResult() => awaiter.GetResult();
			public void OnCompleted(Action continuation) => awaiter.OnCompleted(continuation);
			public void UnsafeOnCompleted(Action continuation) => awaiter.UnsafeOnCompleted(continuation);
		}
	}

	public readonly struct UniTask<T>
	{
		readonly Task<T> task;

		internal UniTask(Task<T> task) { this.task = task; }

		public Awaiter GetAwaiter() => new Awaiter((task ?? Task.FromResult(default(T))).GetAwaiter());

		public readonly struct Awaiter : ICriticalNotifyCompletion
		{
			readonly TaskAwaiter<T> awaiter;
			internal Awaiter(TaskAwaiter<T> awaiter) { this.awaiter = awaiter; }
			public bool IsCompleted => awaiter.IsCompleted;
			public T GetResult() => awaiter.GetResult();
			public void OnCompleted(Action continuation) => awaiter.OnCompleted(continuation);
			public void UnsafeOnCompleted(Action continuation) => awaiter.UnsafeOnCompleted(continuation);
		}
	}

	public interface IUniTaskAsyncDisposable
	{
		UniTask DisposeAsync();
	}

	public static class UniTaskExtensions
	{
		public static UniTask AsUniTask(this Task task) => new UniTask(task);
		public static UniTask<T> AsUniTask<T>(this Task<T> task) => new UniTask<T>(task);
	}
}
