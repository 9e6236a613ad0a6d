// Stand-in for the CAD host's runtime namespace (Autodesk.AutoCAD.Runtime): errors and native-object wrappers.
using System;
using System.Runtime.InteropServices;

namespace Autodesk.AutoCAD.Runtime
{
    public enum ErrorStatus
    {
        OK = 0,
        NullExtents,
        WrongObjectType,
        ObjectIsLocked,
        KeyNotFound,
        InvalidInput,
        WasErased,
        NullObjectId,
        FileNotFound,
        NotApplicable,
        NotOpenForWrite,
        InvalidExtents,
        OnLockedLayer,
    }

    public class Exception : System.Exception
    {
        /// <summary>
        /// Message is the bare name, as WasErased; host messages add an e prefix, as eWasErased.
        /// </summary>
        public Exception(ErrorStatus status) : base(status.ToString()) { ErrorStatus = status; }
        public Exception(ErrorStatus status, string message) : base(message) { ErrorStatus = status; }
        public ErrorStatus ErrorStatus { get; }
    }

    /// <summary>A managed object that stands for a native one; the native pointer is a GC handle to the managed object.</summary>
    public abstract class DisposableWrapper : IDisposable
    {
        private GCHandle m_handle;

        public IntPtr UnmanagedObject
        {
            get
            {
                if (!m_handle.IsAllocated)
                    m_handle = GCHandle.Alloc(this, GCHandleType.Weak);
                return GCHandle.ToIntPtr(m_handle);
            }
        }

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// autoDelete is ignored; in the host it sets whether disposing deletes the native object.
        /// </summary>
        public static DisposableWrapper Create(Type type, IntPtr unmanagedPointer, bool autoDelete)
        {
            if (unmanagedPointer == IntPtr.Zero)
                return null;
            object target = GCHandle.FromIntPtr(unmanagedPointer).Target;
            if (target == null || !type.IsInstanceOfType(target))
                throw new Exception(ErrorStatus.WrongObjectType);
            return (DisposableWrapper)target;
        }

        public void Dispose()
        {
            if (IsDisposed)
                return;
            IsDisposed = true;
            DeleteUnmanagedObject();
        }

        protected virtual void DeleteUnmanagedObject() { }
    }
}
