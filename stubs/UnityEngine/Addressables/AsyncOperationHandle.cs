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
        internal string DebugName = "";
        internal Action<CompletedOperation> Destroyed;

        internal void Release()
        {
            if (!Valid)
                return;
            Valid = false;
            Action<CompletedOperation> d = Destroyed;
            Destroyed = null;
            if (d != null)
                d(this);
        }
    }

    public struct DownloadStatus
    {
        public long TotalBytes;
        public long DownloadedBytes;
        public bool IsDone;
        public float Percent { get { return TotalBytes > 0 ? (float)DownloadedBytes / TotalBytes : (IsDone ? 1.0f : 0f); } }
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
            remove { }
        }

        public event Action<AsyncOperationHandle> CompletedTypeless
        {
            add { var op = Op; if (op != null && value != null) value(this); }
            remove { }
        }

        public event Action<AsyncOperationHandle> Destroyed
        {
            add { AsyncOperationHandle self = this; Op.Destroyed += _ => value(self); }
            remove { }
        }

        public string DebugName { get { return IsValid() ? m_Op.DebugName : "InvalidHandle"; } }
        public bool IsDone { get { return !IsValid() || m_Op.Status != AsyncOperationStatus.None; } }
        public float PercentComplete { get { return 1f; } }
        public Exception OperationException { get { return Op.Exception; } }
        public TObject Result { get { return (TObject)Op.Result; } }
        public AsyncOperationStatus Status { get { return Op.Status; } }
        public Task<TObject> Task { get { return System.Threading.Tasks.Task.FromResult(Result); } }
        public int ReferenceCount { get { return IsValid() ? 1 : 0; } }

        public bool IsValid() { return m_Op != null && m_Op.Valid; }
        public TObject WaitForCompletion() { return Result; }
        public DownloadStatus GetDownloadStatus() { return new DownloadStatus { IsDone = true }; }
        public void Release() { if (m_Op != null) m_Op.Release(); }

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

        public event Action<AsyncOperationHandle> Completed
        {
            add { var op = Op; if (op != null && value != null) value(this); }
            remove { }
        }

        public event Action<AsyncOperationHandle> Destroyed
        {
            add { AsyncOperationHandle self = this; Op.Destroyed += _ => value(self); }
            remove { }
        }

        public string DebugName { get { return IsValid() ? m_Op.DebugName : "InvalidHandle"; } }
        public bool IsDone { get { return !IsValid() || m_Op.Status != AsyncOperationStatus.None; } }
        public float PercentComplete { get { return 1f; } }
        public Exception OperationException { get { return Op.Exception; } }
        public object Result { get { return Op.Result; } }
        public AsyncOperationStatus Status { get { return Op.Status; } }
        public Task<object> Task { get { return System.Threading.Tasks.Task.FromResult(Result); } }
        public int ReferenceCount { get { return IsValid() ? 1 : 0; } }

        public bool IsValid() { return m_Op != null && m_Op.Valid; }
        public object WaitForCompletion() { return Result; }
        public DownloadStatus GetDownloadStatus() { return new DownloadStatus { IsDone = true }; }
        public void Release() { if (m_Op != null) m_Op.Release(); }

        public AsyncOperationHandle<T> Convert<T>() { return new AsyncOperationHandle<T>(m_Op); }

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
        internal bool m_Activated;

        public Scene Scene { get { return m_Scene; } internal set { m_Scene = value; } }

        // The scene is already loaded and active; the operation is done at once.
        public AsyncOperation ActivateAsync()
        {
            var op = new AsyncOperation();
            op.SetDone();
            return op;
        }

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

        public InstantiationParameters(Vector3 position, Quaternion rotation, Transform parent)
        {
            Position = position; Rotation = rotation; Parent = parent;
            InstantiateInWorldPosition = false; SetPositionRotation = true;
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
