// Stand-in for UniRx (reactive extensions for Unity): MessageBroker, the in-process publish and
// subscribe hub, delivering synchronously by exact message type.
using System;
using System.Collections.Generic;

namespace UniRx
{
    public interface IMessageBroker
    {
        void Publish<T>(T message);

        IObservable<T> Receive<T>();
    }

    public class MessageBroker : IMessageBroker
    {
        public static readonly IMessageBroker Default = new MessageBroker();

        private readonly Dictionary<Type, object> subjects = new Dictionary<Type, object>();

        /// <summary>
        /// Delivers to every current subscriber of exactly type T, in subscription order, before
        /// returning. Subscribers added during the call wait for the next message; those disposed
        /// during it are skipped.
        /// </summary>
        public void Publish<T>(T message)
        {
            object subject;
            if (subjects.TryGetValue(typeof(T), out subject))
            {
                ((Subject<T>)subject).OnNext(message);
            }
        }

        public IObservable<T> Receive<T>()
        {
            object subject;
            if (!subjects.TryGetValue(typeof(T), out subject))
            {
                subject = new Subject<T>();
                subjects.Add(typeof(T), subject);
            }
            return (Subject<T>)subject;
        }

        private sealed class Subject<T> : IObservable<T>
        {
            private readonly List<Subscription> subscriptions = new List<Subscription>();

            public IDisposable Subscribe(IObserver<T> observer)
            {
                Subscription subscription = new Subscription { Observer = observer };
                subscriptions.Add(subscription);
                return new Disposable(() =>
                {
                    subscription.Observer = null;
                    subscriptions.Remove(subscription);
                });
            }

            public void OnNext(T message)
            {
                foreach (Subscription subscription in subscriptions.ToArray())
                {
                    IObserver<T> observer = subscription.Observer;
                    if (observer != null)
                    {
                        observer.OnNext(message);
                    }
                }
            }

            private sealed class Subscription
            {
                public IObserver<T> Observer;
            }
        }
    }
}
