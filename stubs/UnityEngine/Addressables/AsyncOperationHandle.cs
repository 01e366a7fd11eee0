// Stand-in for the Addressables package: operation handles; every operation completes at once.
using System;
using System.Collections;
using System.Threading.Tasks;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    internal sealed class CompletedOperation
    {
        internal object Result;
        internal AsyncOperationStatus Status;
        internal Exception Exception;
        internal bool Valid = true;
    }

    public struct AsyncOperationHandle<TObject> : IEnumerator, IEquatable<AsyncOperationHandle<TObject>>
    {
        internal readonly CompletedOperation m_Op;

        internal AsyncOperationHandle(CompletedOperation op) { m_Op = op; }

        internal static AsyncOperationHandle<TObject> Done(TObject result, bool succeeded, string error = null)
        {
            var op = new CompletedOperation
            {
                Result = result,
                Status = succeeded ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed,
                Exception = succeeded ? null : new Exception(error ?? "The operation failed.")
            };
            return new AsyncOperationHandle<TObject>(op);
        }

        private CompletedOperation Op
        {
            get
            {
                if (m_Op == null || !m_Op.Valid)
                    throw new Exception("Attempting to use an invalid operation handle");
                return m_Op;
            }
        }

        // The operation is already done, so a handler added now is called at once.
        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add { var op = Op; if (op != null && value != null) value(this); }
            // Removing a handler does nothing here, because added handlers run at once and are
            // never stored. In the package, removal unsubscribes a handler that has not yet run.
            remove { }
        }

        public bool IsDone { get { return !IsValid() || m_Op.Status != AsyncOperationStatus.None; } }
        public TObject Result { get { return (TObject)Op.Result; } }
        public AsyncOperationStatus Status { get { return Op.Status; } }

        public bool IsValid() { return m_Op != null && m_Op.Valid; }

        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> obj) { return new AsyncOperationHandle(obj.m_Op); }

        public bool Equals(AsyncOperationHandle<TObject> other) { return m_Op == other.m_Op; }
        public override bool Equals(object obj) { return obj is AsyncOperationHandle<TObject> h && Equals(h); }
        public override int GetHashCode() { return m_Op != null ? m_Op.GetHashCode() : 0; }

        object IEnumerator.Current { get { return Result; } }
        bool IEnumerator.MoveNext() { return !IsDone; }
        void IEnumerator.Reset() { }
    }

    public struct AsyncOperationHandle : IEnumerator, IEquatable<AsyncOperationHandle>
    {
        internal readonly CompletedOperation m_Op;

        internal AsyncOperationHandle(CompletedOperation op) { m_Op = op; }

        private CompletedOperation Op
        {
            get
            {
                if (m_Op == null || !m_Op.Valid)
                    throw new Exception("Attempting to use an invalid operation handle");
                return m_Op;
            }
        }

        public bool IsDone { get { return !IsValid() || m_Op.Status != AsyncOperationStatus.None; } }
        public object Result { get { return Op.Result; } }

        public bool IsValid() { return m_Op != null && m_Op.Valid; }

        public bool Equals(AsyncOperationHandle other) { return m_Op == other.m_Op; }
        public override bool Equals(object obj) { return obj is AsyncOperationHandle h && Equals(h); }
        public override int GetHashCode() { return m_Op != null ? m_Op.GetHashCode() : 0; }

        object IEnumerator.Current { get { return Result; } }
        bool IEnumerator.MoveNext() { return !IsDone; }
        void IEnumerator.Reset() { }
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    using UnityEngine.SceneManagement;

    public struct SceneInstance
    {
        internal Scene m_Scene;

        public Scene Scene { get { return m_Scene; } internal set { m_Scene = value; } }

        public override int GetHashCode() { return Scene.GetHashCode(); }
        public override bool Equals(object obj) { return obj is SceneInstance s && s.Scene == Scene; }
    }

    public struct InstantiationParameters
    {
        public Vector3 Position { get; }
        public Quaternion Rotation { get; }
        public Transform Parent { get; }
        public bool InstantiateInWorldPosition { get; }
        public bool SetPositionRotation { get; }

        public InstantiationParameters(Transform parent, bool instantiateInWorldSpace)
        {
            Position = Vector3.zero; Rotation = Quaternion.identity; Parent = parent;
            InstantiateInWorldPosition = instantiateInWorldSpace; SetPositionRotation = false;
        }

        public TObject Instantiate<TObject>(TObject source) where TObject : Object
        {
            if (SetPositionRotation)
                return Object.Instantiate(source, Position, Rotation, Parent);
            if (Parent == null)
                return Object.Instantiate(source);
            return Object.Instantiate(source, Parent, InstantiateInWorldPosition);
        }
    }
}
