// Stand-in for UniRx (reactive extensions for Unity): CompositeDisposable and the AddTo helpers
// that tie subscriptions to a collection or to a GameObject's life.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UniRx
{
    /// <summary>
    /// Holds disposables. Dispose disposes them all, and anything added later at once; Clear
    /// disposes them all and stays usable.
    /// </summary>
    public sealed class CompositeDisposable : ICollection<IDisposable>, IDisposable
    {
        private readonly List<IDisposable> items = new List<IDisposable>();
        private bool isDisposed;

        public int Count => items.Count;

        public bool IsReadOnly => false;

        public void Add(IDisposable item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            if (isDisposed)
            {
                item.Dispose();
                return;
            }
            items.Add(item);
        }

        public bool Remove(IDisposable item)
        {
            bool removed = items.Remove(item);
            if (removed)
            {
                item.Dispose();
            }
            return removed;
        }

        public void Clear()
        {
            IDisposable[] old = items.ToArray();
            items.Clear();
            foreach (IDisposable item in old)
            {
                item.Dispose();
            }
        }

        public void Dispose()
        {
            if (isDisposed)
            {
                return;
            }
            isDisposed = true;
            Clear();
        }

        public bool Contains(IDisposable item) => items.Contains(item);

        public void CopyTo(IDisposable[] array, int arrayIndex) => items.CopyTo(array, arrayIndex);

        public IEnumerator<IDisposable> GetEnumerator() => ((IEnumerable<IDisposable>)items.ToArray()).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class DisposableExtensions
    {
        public static T AddTo<T>(this T disposable, ICollection<IDisposable> container) where T : IDisposable
        {
            container.Add(disposable);
            return disposable;
        }

        /// <summary>Disposes when the component's GameObject is destroyed (not when it is disabled).</summary>
        public static T AddTo<T>(this T disposable, Component gameObjectComponent) where T : IDisposable
        {
            if (gameObjectComponent == null)
            {
                disposable.Dispose();
                return disposable;
            }
            GameObject owner = gameObjectComponent.gameObject;
            Action onDestroyed = null;
            onDestroyed = () =>
            {
                owner.Destroyed -= onDestroyed;
                disposable.Dispose();
            };
            owner.Destroyed += onDestroyed;
            return disposable;
        }
    }
}
