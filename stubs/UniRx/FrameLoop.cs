// Stand-in for UniRx (reactive extensions for Unity): the frame loop under the timers and streams,
// and the plain observer and observable classes the operators are built from.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using UnityEngine;

namespace UniRx
{
    /// <summary>
    /// Runs the UniRx tickers once per frame on the engine's Update event, in the order they were
    /// added. A ticker added while they run first runs in the next frame.
    /// </summary>
    internal static class FrameLoop
    {
        // Timers fire when their elapsed game time is within this of the due time. DOTween uses
        // the same margin, so a tween and a timer of one duration end in the same frame.
        internal const double Epsilon = 1e-4;

        private static readonly List<Ticker> tickers = new List<Ticker>();

        static FrameLoop()
        {
            PlayerLoop.Update += Tick;
        }

        /// <summary>Runs the action every frame until the returned handle is disposed.</summary>
        internal static IDisposable Add(Action action)
        {
            Ticker ticker = new Ticker { Action = action };
            tickers.Add(ticker);
            return ticker;
        }

        private static void Tick()
        {
            int count = tickers.Count;
            for (int i = 0; i < count; i++)
            {
                Ticker ticker = tickers[i];
                if (ticker.Action == null)
                {
                    continue;
                }
                try
                {
                    ticker.Action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            tickers.RemoveAll(ticker => ticker.Action == null);
        }

        private sealed class Ticker : IDisposable
        {
            public Action Action;

            public void Dispose() => Action = null;
        }
    }

    /// <summary>A disposable that runs an action once.</summary>
    internal sealed class Disposable : IDisposable
    {
        private Action onDispose;

        public Disposable(Action onDispose)
        {
            this.onDispose = onDispose;
        }

        public bool IsDisposed { get; private set; }

        public static IDisposable Combine(IDisposable first, IDisposable second) => new Disposable(() =>
        {
            first.Dispose();
            second.Dispose();
        });

        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            IsDisposed = true;
            Action action = onDispose;
            onDispose = null;
            action?.Invoke();
        }
    }

    internal sealed class AnonymousObservable<T> : IObservable<T>
    {
        private readonly Func<IObserver<T>, IDisposable> subscribe;

        public AnonymousObservable(Func<IObserver<T>, IDisposable> subscribe)
        {
            this.subscribe = subscribe;
        }

        public IDisposable Subscribe(IObserver<T> observer) => subscribe(observer);
    }

    /// <summary>Forwards to actions; stops after the first OnError or OnCompleted.</summary>
    internal sealed class AnonymousObserver<T> : IObserver<T>
    {
        private readonly Action<T> onNext;
        private readonly Action<Exception> onError;
        private readonly Action onCompleted;
        private bool stopped;

        public AnonymousObserver(Action<T> onNext, Action<Exception> onError, Action onCompleted)
        {
            this.onNext = onNext;
            this.onError = onError;
            this.onCompleted = onCompleted;
        }

        public void OnNext(T value)
        {
            if (!stopped && onNext != null)
            {
                onNext(value);
            }
        }

        public void OnError(Exception error)
        {
            if (stopped)
            {
                return;
            }
            stopped = true;
            if (onError == null)
            {
                // Like UniRx's default Subscribe: an unhandled error is thrown.
                ExceptionDispatchInfo.Capture(error).Throw();
            }
            onError(error);
        }

        public void OnCompleted()
        {
            if (stopped)
            {
                return;
            }
            stopped = true;
            onCompleted?.Invoke();
        }
    }
}
