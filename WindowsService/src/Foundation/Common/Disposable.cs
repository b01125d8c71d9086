/*
 * Builds IDisposable objects from delegates, captured arguments or groups of other disposables, so
 * setup and teardown pairs can be used in a using statement. The Create overloads wrap a finalizer
 * in a private class whose Dispose runs it. The collection overloads pick the empty singleton, a
 * single wrapper or a multicast class by element count. The CreateFactory overloads return
 * functions that run an initializer and hand back the matching disposable on each call. No wrapper
 * records that it was disposed, so each Dispose call runs its finalizer again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WindowsService.Foundation.Common
{
    internal static class Disposable
    {
        /// <summary>
        /// Returns false and does nothing when obj doesn't implement IDisposable, which includes
        /// null. For a value type the cast boxes a copy, so Dispose runs on that copy.
        /// </summary>
        internal static bool TryDispose<T>(T obj)
        {
            var disposable = obj as IDisposable;
            if (disposable == null)
                return false;

            disposable.Dispose();

            return true;
        }

        internal static Func<IDisposable> CreateFactory(Func<Action> finalizerFactory)
        {
            return CreateFactory(null, finalizerFactory);
        }

        /// <summary>
        /// Both factories are called anew on each call of the returned function. The initializer
        /// factory's action runs first, then finalizerFactory is called to get the action that the
        /// returned disposable runs on Dispose. A null initializerFactory, or a null action from
        /// it, skips setup.
        /// </summary>
        internal static Func<IDisposable> CreateFactory(Func<Action> initializerFactory, Func<Action> finalizerFactory)
        {
            return () =>
            {
                initializerFactory?.Invoke()?.Invoke();
                return new ActionBasedDisposable(finalizerFactory());
            };
        }

        internal static Func<IDisposable> CreateFactory(Action initializer, Action finalizer)
        {
            return () =>
            {
                initializer?.Invoke();
                return new ActionBasedDisposable(finalizer);
            };
        }

        internal static IDisposable Empty { get; } = new DisposableEmpty();

        internal static IDisposable Create(Action finalizer)
        {
            return new ActionBasedDisposable(finalizer);
        }

        internal static IDisposable Create<T1>(Action<T1> finalizer, T1 arg1)
        {
            return new ActionBasedDisposable<T1>(finalizer, arg1);
        }

        internal static IDisposable Create<T1, T2>(Action<T1, T2> finalizer, T1 arg1, T2 arg2)
        {
            return new ActionBasedDisposable<T1, T2>(finalizer, arg1, arg2);
        }

        internal static IDisposable Create<T1, T2, T3>(Action<T1, T2, T3> finalizer, T1 arg1, T2 arg2, T3 arg3)
        {
            return new ActionBasedDisposable<T1, T2, T3>(finalizer, arg1, arg2, arg3);
        }

        internal static IDisposable Create(params IDisposable[] disposables)
        {
            return Create((ICollection<IDisposable>)disposables);
        }

        internal static IDisposable Create(ICollection<IDisposable> disposables)
        {
            // Example: an empty collection yields the shared Empty instance, one element wraps
            // that element's Dispose, and two or more go to MultiCastDisposable. That class keeps
            // the collection itself rather than a copy, so later changes to the collection are
            // seen at Dispose time.
            switch (disposables.Count)
            {
                case 0:
                    return Empty;
                case 1:
                    return new ActionBasedDisposable(disposables.First().Dispose);
                default:
                    return new MultiCastDisposable(disposables);
            }
        }

        internal static IDisposable Create(IEnumerable<IDisposable> disposables)
        {
            // Enumerables that aren't collections are kept unevaluated and are enumerated only
            // when Dispose runs, once per Dispose call.
            return disposables is ICollection<IDisposable> c ? Create(c) : new MultiCastDisposable(disposables);
        }

        internal static IDisposable ToDisposable(this IEnumerable<IDisposable> disposables)
        {
            return Create(disposables);
        }

        internal static IDisposable CreateEmpty()
        {
            return Empty;
        }

        #region DisposableUtils

        private sealed class DisposableEmpty : IDisposable
        {
            public void Dispose()
            {
            }
        }

        private sealed class ActionBasedDisposable : IDisposable
        {
            internal ActionBasedDisposable(Action finalizer)
            {
                Finalizer = finalizer;
            }

            private Action Finalizer { get; }

            public void Dispose()
            {
                Finalizer?.Invoke();
            }
        }

        private sealed class MultiCastDisposable : IDisposable
        {
            internal MultiCastDisposable(IEnumerable<IDisposable> disposables)
            {
                Disposables = disposables;
            }

            private IEnumerable<IDisposable> Disposables { get; }

            /// <summary>
            /// Disposes every element in order, skips null entries and collects failures, so one
            /// throwing element doesn't stop the rest. The failures are then rethrown together as
            /// one AggregateException. Example: for Create(a, null) only a is disposed.
            /// </summary>
            public void Dispose()
            {
                var exceptions = new List<Exception>();

                foreach (var disposable in Disposables)
                {
                    try
                    {
                        disposable?.Dispose();
                    }
                    catch (Exception ex)
                    {
                        exceptions.Add(ex);
                    }
                }

                if (exceptions.Count > 0)
                    throw new AggregateException(exceptions);
            }
        }

        private sealed class ActionBasedDisposable<T1> : IDisposable
        {
            internal ActionBasedDisposable(Action<T1> action, T1 arg1)
            {
                Action = action;
                Arg1 = arg1;
            }

            private Action<T1> Action { get; }
            private T1 Arg1 { get; }

            public void Dispose()
            {
                Action?.Invoke(Arg1);
            }
        }

        private sealed class ActionBasedDisposable<T1, T2> : IDisposable
        {
            internal ActionBasedDisposable(Action<T1, T2> action, T1 arg1, T2 arg2)
            {
                Action = action;
                Arg1 = arg1;
                Arg2 = arg2;
            }

            private Action<T1, T2> Action { get; }

            private T1 Arg1 { get; }
            private T2 Arg2 { get; }

            public void Dispose()
            {
                Action?.Invoke(Arg1, Arg2);
            }
        }
        
        private sealed class ActionBasedDisposable<T1, T2, T3> : IDisposable
        {
            internal ActionBasedDisposable(Action<T1, T2, T3> action, T1 arg1, T2 arg2, T3 arg3)
            {
                Action = action;
                Arg1 = arg1;
                Arg2 = arg2;
                Arg3 = arg3;
            }

            private Action<T1, T2, T3> Action { get; }

            private T1 Arg1 { get; }
            private T2 Arg2 { get; }
            private T3 Arg3 { get; }

            public void Dispose()
            {
                Action?.Invoke(Arg1, Arg2, Arg3);
            }
        }

        #endregion
    }
}
