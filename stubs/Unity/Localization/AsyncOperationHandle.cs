// Stand-in for Unity Addressables' AsyncOperationHandle<T> and AsyncOperationStatus (UnityEngine.ResourceManagement.AsyncOperations).
using System;
using System.Collections;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    // A coroutine can yield it (it is an IEnumerator that keeps going until the operation is done).
    public class AsyncOperationHandle<T> : IEnumerator
    {
        private Action<AsyncOperationHandle<T>> _completed;

        public T Result { get; private set; }
        public AsyncOperationStatus Status { get; private set; }
        public bool IsDone { get; private set; }

        // As in Unity, a handler added after completion is called at once.
        public event Action<AsyncOperationHandle<T>> Completed
        {
            add { if (IsDone) value?.Invoke(this); else _completed += value; }
            remove { _completed -= value; }
        }

        internal void Complete(T result, AsyncOperationStatus status)
        {
            Result = result;
            Status = status;
            IsDone = true;
            var handlers = _completed;
            _completed = null;
            handlers?.Invoke(this);
        }

        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !IsDone;
        void IEnumerator.Reset() { }
    }
}
