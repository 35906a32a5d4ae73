// Stand-in for UniRx (reactive extensions for Unity): the observable sources and operators the game
// uses, run on the engine frame loop with scaled game time.
using System;
using System.Collections;
using UnityEngine;

namespace UniRx
{
    public struct Unit
    {
        public static readonly Unit Default = new Unit();
    }

    public enum FrameCountType
    {
        Update,
        FixedUpdate,
        EndOfFrame
    }

    /// <summary>Tells a coroutine started by FromCoroutine that its subscription was disposed.</summary>
    public struct CancellationToken
    {
        private readonly Disposable source;

        internal CancellationToken(Disposable source)
        {
            this.source = source;
        }

        public bool IsCancellationRequested => source != null && source.IsDisposed;
    }

    public static class Observable
    {
        internal static IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe) => new AnonymousObservable<T>(subscribe);

        /// <summary>
        /// Emits 0 and completes once dueTime of scaled game time has passed, counted from the frame
        /// after subscription. A zero or negative due time fires on the next Update.
        /// </summary>
        public static IObservable<long> Timer(TimeSpan dueTime)
        {
            return Create<long>(observer =>
            {
                double due = dueTime.TotalSeconds;
                double elapsed = 0;
                int startFrame = Time.frameCount;
                IDisposable ticker = null;
                ticker = FrameLoop.Add(() =>
                {
                    if (Time.frameCount != startFrame)
                    {
                        elapsed += Time.deltaTime;
                    }
                    if (elapsed < due - FrameLoop.Epsilon)
                    {
                        return;
                    }
                    ticker.Dispose();
                    observer.OnNext(0);
                    observer.OnCompleted();
                });
                return ticker;
            });
        }

        /// <summary>Emits every frame a count that starts at 0.</summary>
        public static IObservable<long> EveryUpdate()
        {
            return Create<long>(observer =>
            {
                long count = 0;
                return FrameLoop.Add(() => observer.OnNext(count++));
            });
        }

        /// <summary>Runs the coroutine on the engine; emits Unit when it ends (or at every yield).</summary>
        public static IObservable<Unit> FromCoroutine(Func<IEnumerator> coroutine, bool publishEveryYield = false)
        {
            return Create<Unit>(observer => StartCoroutine(token => coroutine(), observer, publishEveryYield, true));
        }

        /// <summary>Runs the coroutine on the engine; the coroutine itself feeds the observer.</summary>
        public static IObservable<T> FromCoroutine<T>(Func<IObserver<T>, CancellationToken, IEnumerator> coroutine)
        {
            return Create<T>(observer => StartCoroutine(token => coroutine(observer, token), observer, false, false));
        }

        private static IDisposable StartCoroutine<T>(Func<CancellationToken, IEnumerator> factory, IObserver<T> observer, bool publishEveryYield, bool publishAtEnd)
        {
            Disposable cancel = new Disposable(null);
            Coroutine running = PlayerLoop.StartCoroutine(Drive(factory(new CancellationToken(cancel)), observer, cancel, publishEveryYield, publishAtEnd), null);
            return new Disposable(() =>
            {
                cancel.Dispose();
                if (running != null)
                {
                    PlayerLoop.StopCoroutine(running);
                }
            });
        }

        // Steps the game's coroutine by hand, so that its end reaches the observer and a disposed
        // subscription stops it at once. An exception goes up to the engine, which logs it.
        private static IEnumerator Drive<T>(IEnumerator routine, IObserver<T> observer, Disposable cancel, bool publishEveryYield, bool publishAtEnd)
        {
            while (!cancel.IsDisposed && routine.MoveNext())
            {
                if (cancel.IsDisposed)
                {
                    yield break;
                }
                if (publishEveryYield)
                {
                    observer.OnNext(default(T));
                }
                yield return routine.Current;
            }
            if (cancel.IsDisposed)
            {
                yield break;
            }
            if (publishAtEnd)
            {
                observer.OnNext(default(T));
            }
            observer.OnCompleted();
        }
    }

    public static class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source) => source.Subscribe(new AnonymousObserver<T>(null, null, null));

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext) => source.Subscribe(new AnonymousObserver<T>(onNext, null, null));

        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate)
        {
            return Observable.Create<T>(observer => source.Subscribe(new AnonymousObserver<T>(x =>
            {
                if (predicate(x))
                {
                    observer.OnNext(x);
                }
            }, observer.OnError, observer.OnCompleted)));
        }

        public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext)
        {
            return Observable.Create<T>(observer => source.Subscribe(new AnonymousObserver<T>(x =>
            {
                onNext(x);
                observer.OnNext(x);
            }, observer.OnError, observer.OnCompleted)));
        }

        public static IObservable<T> DoOnCompleted<T>(this IObservable<T> source, Action onCompleted)
        {
            return Observable.Create<T>(observer => source.Subscribe(new AnonymousObserver<T>(observer.OnNext, observer.OnError, () =>
            {
                onCompleted();
                observer.OnCompleted();
            })));
        }

        /// <summary>
        /// Subscribes again each time the source completes, so a one-shot Timer becomes a period.
        /// Stops when the source completes without emitting anything in between.
        /// </summary>
        public static IObservable<T> RepeatSafe<T>(this IObservable<T> source)
        {
            return Observable.Create<T>(observer =>
            {
                bool disposed = false;
                IDisposable current = null;
                Action subscribe = null;
                subscribe = () =>
                {
                    bool gotValue = false;
                    current = source.Subscribe(new AnonymousObserver<T>(x =>
                    {
                        gotValue = true;
                        observer.OnNext(x);
                    }, observer.OnError, () =>
                    {
                        if (disposed)
                        {
                            return;
                        }
                        if (gotValue)
                        {
                            subscribe();
                        }
                        else
                        {
                            observer.OnCompleted();
                        }
                    }));
                };
                subscribe();
                return new Disposable(() =>
                {
                    disposed = true;
                    current.Dispose();
                });
            });
        }

        /// <summary>Passes values on until the given scaled game time has passed, then completes.</summary>
        public static IObservable<T> Take<T>(this IObservable<T> source, TimeSpan duration)
        {
            return Observable.Create<T>(observer =>
            {
                IDisposable subscription = null;
                IDisposable timer = Observable.Timer(duration).Subscribe(new AnonymousObserver<long>(null, observer.OnError, () =>
                {
                    subscription.Dispose();
                    observer.OnCompleted();
                }));
                subscription = source.Subscribe(new AnonymousObserver<T>(observer.OnNext, observer.OnError, () =>
                {
                    timer.Dispose();
                    observer.OnCompleted();
                }));
                return Disposable.Combine(subscription, timer);
            });
        }

        /// <summary>Every frameCount frames, emits the latest value if one arrived since the last sample.</summary>
        public static IObservable<T> SampleFrame<T>(this IObservable<T> source, int frameCount, FrameCountType frameCountType = FrameCountType.Update)
        {
            return Observable.Create<T>(observer =>
            {
                T latest = default(T);
                bool hasValue = false;
                int frames = 0;
                IDisposable ticker = null;
                IDisposable subscription = source.Subscribe(new AnonymousObserver<T>(x =>
                {
                    latest = x;
                    hasValue = true;
                }, observer.OnError, () =>
                {
                    if (ticker != null)
                    {
                        ticker.Dispose();
                    }
                    observer.OnCompleted();
                }));
                ticker = FrameLoop.Add(() =>
                {
                    if (++frames < frameCount)
                    {
                        return;
                    }
                    frames = 0;
                    if (hasValue)
                    {
                        hasValue = false;
                        observer.OnNext(latest);
                    }
                });
                return Disposable.Combine(subscription, ticker);
            });
        }
    }
}
