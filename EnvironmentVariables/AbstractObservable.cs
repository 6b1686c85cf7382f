using System;
using System.Collections.Generic;

namespace EnvironmentVariables
{
    /// <summary>
    /// Base of long-running jobs that report progress to observers. Safe to notify from several
    /// threads at once (e.g. from Parallel.ForEach); each observer receives one call at a time.
    /// </summary>
    public abstract class AbstractObservable<T> : IObservable<T>
    {
        private readonly List<IObserver<T>> observers = new List<IObserver<T>>();
        private readonly object observerLock = new object();

        public IDisposable Subscribe(IObserver<T> observer)
        {
            lock (observerLock)
            {
                if (!observers.Contains(observer))
                {
                    observers.Add(observer);
                }
            }
            onSubscribe();
            return new Unsubscriber(this, observer);
        }

        /// <summary>
        /// Called after each new subscription.
        /// </summary>
        protected abstract void onSubscribe();

        public abstract void Dispose();

        protected void NotifyObservers(T value)
        {
            lock (observerLock)
            {
                foreach (IObserver<T> observer in observers.ToArray())
                {
                    observer.OnNext(value);
                }
            }
        }

        protected void NotifyObserversComplete()
        {
            lock (observerLock)
            {
                foreach (IObserver<T> observer in observers.ToArray())
                {
                    observer.OnCompleted();
                }
            }
        }

        protected void NotifyObserversError(Exception error)
        {
            lock (observerLock)
            {
                foreach (IObserver<T> observer in observers.ToArray())
                {
                    observer.OnError(error);
                }
            }
        }

        private sealed class Unsubscriber : IDisposable
        {
            private readonly AbstractObservable<T> observable;
            private readonly IObserver<T> observer;

            public Unsubscriber(AbstractObservable<T> observable, IObserver<T> observer)
            {
                this.observable = observable;
                this.observer = observer;
            }

            public void Dispose()
            {
                lock (observable.observerLock)
                {
                    observable.observers.Remove(observer);
                }
            }
        }
    }
}
