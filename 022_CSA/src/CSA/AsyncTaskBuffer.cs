/*
 * Holds the state of one asynchronous tag operation: instance pointer, callback, tag reference,
 * element name, operation kind and an optional tag handle. Disposal destroys the handle only when
 * bValueCreated is set and tagValue is not -1, then resets it. Equality and hashing are keyed on
 * callback, instance pointer and tag reference.
 */
using Torleren.Platform.Logging;
using Torleren.Platform.PSI.Client;
using Torleren.Platform.PSI;
using CSA;
using System.Diagnostics;

namespace CSA
{
    /// <summary>
    /// Helper class used for internal AsyncTasks to keep a record of the
    /// state data and dispose correctly.
    /// </summary>
    ///
    internal partial class AsyncTaskBuffer: System.IDisposable, System.IEquatable<AsyncTaskBuffer>
    {
        unsafe public AsyncTaskBuffer()
        {
            this.fnCallBack = null;
            this.pInst = null;
            // -1 means no tag handle is held, and dispose skips destruction while it stays -1.
            this.tagValue = -1;    
            // While false, dispose releases nothing, even if tagValue holds a handle.
            this.bValueCreated = false;
            this.AsyncOp = AsyncTaskBuffer.Operation.Read;
            this.tagRef = null;
            this.sElementName = "";
        }
       
        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// true comes from Dispose(); false is the finalizer path, which reports the missed
        /// explicit disposal before releasing the handle the same way.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            if (bDisposing)
                dispose();
            else
                onFinalizerCalled();
        }

        private void dispose()
        {
            if (this.bValueCreated)
            {
                int hTag = tagValue;
                if(hTag != -1)
                {
                    Module1.ctDestroyObject(Module1.getTorlerenHandler(),hTag);
                    // Resetting to -1 turns a second dispose into a no-op for the handle, so it is
                    // not destroyed twice.
                    tagValue = -1;
                }
            }
        }

        private void onFinalizerCalled()
        {
            string stringMessage = "An AsyncTaskBuffer was disposed in it's finalizer. Your code should explicitly delete the AsyncTaskBuffer object to shut it down correctly";
            // Debug.Fail only acts in DEBUG builds, while Logger.Write records the error under
            // "CSAToPSI" in every build.
            Debug.Fail(stringMessage);
            Logger.Write(stringMessage,0,System.Diagnostics.TraceEventType.Error,"CSAToPSI");
            dispose();
        }

        public override bool Equals(object other)
        {
            return (other != null) && (this.GetType() == other.GetType())
                    && Equals((AsyncTaskBuffer)other);
        }

        unsafe public virtual bool Equals(AsyncTaskBuffer other)
        {
            // tagValue, bValueCreated, AsyncOp and sElementName are not compared, so two buffers
            // for the same callback, instance and tag are equal whatever operation they carry.
            return (other != null) &&
                (this.fnCallBack == other.fnCallBack) &&
                (this.pInst == other.pInst) &&
                (this.tagRef == other.tagRef);
        }

        unsafe public override int GetHashCode()
        {
            // XORs the hashes of the cluster and tag names with the pointer and the callback, each
            // cast to int.
            return (int) (this.tagRef.ClusterName.GetHashCode() ^ this.tagRef.TagName.GetHashCode() ^ (int) this.pInst ^ (int) this.fnCallBack);
        }        

        public enum Operation
        {
            Read = 0,
            ReadProperty,
            Write,
        }

        unsafe public void* pInst;
        public int tagValue;
        public bool bValueCreated;
        public Operation AsyncOp;      
        public TagReference tagRef;
        public string sElementName;
        
    }
}
