using System;

namespace Seldania
{
    /// <summary>
    /// Takes care of the IDisposable interface implementation.
    /// 
    /// To implement only override <see cref="DisposableObject.DisposeInternal()"/>.
    /// </summary>
    public abstract class DisposableObject: IDisposable
    {
        /// <summary>
        /// Is set to true when the object is disposed.
        /// </summary>
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Disposes the object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Runs DisposeInternal at most once; later calls do nothing.
        /// </summary>
        protected void Dispose(bool disposing) {
            if (!this.IsDisposed) {
                if (disposing) {
                    // Only runs when disposing is true; IsDisposed is set either way.
                    DisposeInternal();
                }
                this.IsDisposed = true;
            }
        }

        /// <summary>
        /// Must be overridden to do the actual disposing.
        /// </summary>

        protected virtual void DisposeInternal()
        {
        }
    }
}
