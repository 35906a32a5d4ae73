// Stand-in for UniRx (reactive extensions for Unity): the observables made from Unity things
// (polled values, async operations, button clicks).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UniRx
{
    public static class ObserveExtensions
    {
        /// <summary>
        /// Emits the current value on subscribe, then polls it once per frame and emits on change.
        /// Completes when the source is a destroyed Unity object.
        /// </summary>
        public static IObservable<TProperty> ObserveEveryValueChanged<TSource, TProperty>(this TSource source, Func<TSource, TProperty> propertySelector, FrameCountType frameCountType = FrameCountType.Update, bool fastDestroyCheck = false) where TSource : class
        {
            // frameCountType and fastDestroyCheck are ignored in this stub, which polls in a
            // single frame loop. UniRx uses the first to pick the update phase, and the second to
            // complete earlier through an OnDestroy hook.
            return Observable.Create<TProperty>(observer =>
            {
                EqualityComparer<TProperty> comparer = EqualityComparer<TProperty>.Default;
                TProperty last = propertySelector(source);
                observer.OnNext(last);
                IDisposable ticker = null;
                ticker = FrameLoop.Add(() =>
                {
                    UnityEngine.Object unityObject = source as UnityEngine.Object;
                    if (!ReferenceEquals(unityObject, null) && unityObject == null)
                    {
                        ticker.Dispose();
                        observer.OnCompleted();
                        return;
                    }
                    TProperty current = propertySelector(source);
                    if (!comparer.Equals(current, last))
                    {
                        last = current;
                        observer.OnNext(current);
                    }
                });
                return ticker;
            });
        }
    }

    public static class AsyncOperationExtensions
    {
        public static IObservable<AsyncOperation> AsAsyncOperationObservable(this AsyncOperation asyncOperation, IProgress<float> progress = null)
        {
            return AsAsyncOperationObservable<AsyncOperation>(asyncOperation, progress);
        }

        /// <summary>Emits the operation once when it completes (at once if it is already done).</summary>
        public static IObservable<T> AsAsyncOperationObservable<T>(this T asyncOperation, IProgress<float> progress = null) where T : AsyncOperation
        {
            return Observable.Create<T>(observer =>
            {
                Action<AsyncOperation> onCompleted = null;
                Disposable subscription = new Disposable(() => asyncOperation.completed -= onCompleted);
                onCompleted = _ =>
                {
                    subscription.Dispose();
                    // This stub reports progress only once, at completion, while UniRx reports it
                    // every frame as the operation runs.
                    if (progress != null)
                    {
                        progress.Report(asyncOperation.progress);
                    }
                    observer.OnNext(asyncOperation);
                    observer.OnCompleted();
                };
                if (asyncOperation.isDone)
                {
                    onCompleted(asyncOperation);
                    return subscription;
                }
                asyncOperation.completed += onCompleted;
                return subscription;
            });
        }
    }

    public static class UnityUIComponentExtensions
    {
        public static IObservable<Unit> OnClickAsObservable(this Button button)
        {
            return Observable.Create<Unit>(observer =>
            {
                UnityAction onClick = () => observer.OnNext(Unit.Default);
                button.onClick.AddListener(onClick);
                return new Disposable(() => button.onClick.RemoveListener(onClick));
            });
        }
    }
}
