// Stand-in for hadashiA VContainer (the DI container), which NuGet here does not serve.
// Only what the project calls: new ContainerBuilder(), Build(), IObjectResolver.Resolve and Dispose.
// Registrations come from the MessagePipe glue (internal Register); singletons and scoped
// instances live in the one root container, which disposes what it created.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("MessagePipe")]

namespace VContainer
{
	/// <summary>
	/// Resolves types from a copy of the builder's registrations. Singleton and scoped results are
	/// cached, and transient ones are built on each call. Dispose disposes each IDisposable it
	/// built, last first.
	/// </summary>
	internal enum Lifetime { Transient, Singleton, Scoped }

	public interface IContainerBuilder
	{
	}

	public interface IObjectResolver : IDisposable
	{
		object Resolve(Type type);
	}

	public static class IObjectResolverExtensions
	{
		public static T Resolve<T>(this IObjectResolver resolver) => (T)resolver.Resolve(typeof(T));
	}

	public sealed class ContainerBuilder : IContainerBuilder
	{
		readonly Dictionary<Type, (Func<IObjectResolver, object> factory, Lifetime lifetime)> registrations = new Dictionary<Type, (Func<IObjectResolver, object>, Lifetime)>();

		internal void Register(Type serviceType, Func<IObjectResolver, object> factory, Lifetime lifetime)
		{
			registrations[serviceType] = (factory, lifetime);
		}

		public IObjectResolver Build() => new Container(new Dictionary<Type, (Func<IObjectResolver, object>, Lifetime)>(registrations));

		sealed class Container : IObjectResolver
		{
			readonly Dictionary<Type, (Func<IObjectResolver, object> factory, Lifetime lifetime)> registrations;
			readonly Dictionary<Type, object> shared = new Dictionary<Type, object>();
			readonly List<IDisposable> created = new List<IDisposable>();
			bool disposed;

			public Container(Dictionary<Type, (Func<IObjectResolver, object>, Lifetime)> registrations)
			{
				this.registrations = registrations;
			}

			public object Resolve(Type type)
			{
				lock (shared)
				{
					if (disposed) throw new ObjectDisposedException(nameof(IObjectResolver));
					// In this stub an unregistered type throws InvalidOperationException, where
					// VContainer throws its own VContainerException.
					if (!registrations.TryGetValue(type, out var registration))
						throw new InvalidOperationException($"No such registration of type: {type}");
					if (registration.lifetime != Lifetime.Transient && shared.TryGetValue(type, out var instance))
						return instance;
					instance = registration.factory(this);
					if (registration.lifetime != Lifetime.Transient) shared[type] = instance;
					if (instance is IDisposable disposable) created.Add(disposable);
					return instance;
				}
			}

			public void Dispose()
			{
				IDisposable[] toDispose;
				lock (shared)
				{
					if (disposed) return;
					disposed = true;
					toDispose = created.ToArray();
					created.Clear();
					shared.Clear();
				}
				for (int i = toDispose.Length - 1; i >= 0; i--) toDispose[i].Dispose();
			}
		}
	}
}
