/*
 * Wraps a native record store, opened by name, behind open, read and close calls that each first
 * check IsTorlerenConfigInitialised. The handle m_hRDB and the flag m_bReady are the shared state.
 * Open sets the flag only when the native open returns a handle other than -1, the record and
 * field calls act only while the flag is set, and Close clears it only when the native close
 * returns 0. Callers must Open before reading, then step through records with GetFirstRecord and
 * GetNextRecord and read fields with GetFieldValue.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using Torleren.PelnoVik.RuntimeConfiguration;


namespace Torleren.PelnoVik.RuntimeConfiguration
{
    public class RuntimeDatabaseWrapper : RuntimeConfigurationWrapper
    {
        short m_hRDB; // RDB handle
        string m_RDBName;
        bool m_bReady;

        public RuntimeDatabaseWrapper(string databaseName)
        {
            // -1 means no handle is held; Open and Close both test for it.
            m_hRDB = (short)-1;
            m_RDBName = databaseName;
            m_bReady = false;
        }

        void Finalize()
        {
            if (m_bReady)
            {
                this.Close();
            }
        }

        // returns false if runtime is not initialised
        unsafe public Boolean Open()
        {
            // A second Open while already ready makes no native call and just returns true.
            if (!m_bReady && 0 != NativeMethods.IsTorlerenConfigInitialised())
            {
                m_hRDB = NativeMethods._RdbOpen(managedStringToUnmanagedString(m_RDBName));
                if (m_hRDB != -1)
                    m_bReady = true;
            }
            return m_bReady;
        }
        // returns false if RDB is not open
        public Boolean Close()
        {
            if (0 != NativeMethods.IsTorlerenConfigInitialised() &&
                    m_bReady && m_hRDB != -1)
            {
                if (NativeMethods._RdbClose(m_hRDB) == 0)
                {
                    m_bReady = false;
                    return true;
                }
                else
                    return false;
            }
            return false;
        }
        public Boolean GetFirstRecord()
        {
            if (0 != NativeMethods.IsTorlerenConfigInitialised() && m_bReady)
            {
                // Only -1 counts as failure; any other native result is reported as true.
                Boolean bRetVal = NativeMethods._RdbFirstRec(m_hRDB) != -1 ? true : false;
                GC.KeepAlive(this);
                return bRetVal;
            }
            return false;
        }
        public System.Int32 GetNextRecord()
        {
            if (0 != NativeMethods.IsTorlerenConfigInitialised() && m_bReady)
            {
                // The native result is passed through unchanged, and -1 is also what this method
                // returns when not ready or not initialised.
                System.Int32 bRetVal = NativeMethods._RdbNextRec(m_hRDB);
                GC.KeepAlive(this);
                return bRetVal;
            }
            return -1;
        }

        public unsafe string GetFieldValue(string fieldName)
        {
            if (0 != NativeMethods.IsTorlerenConfigInitialised() && m_bReady)
            {
                // The field name is converted with managedStringToUnmanagedString, and the
                // returned ANSI pointer is copied into a managed string.
                SByte* value = NativeMethods._RdbGet(m_hRDB, managedStringToUnmanagedString(fieldName));
                IntPtr unmanagedString = new IntPtr(value);
                string retVal = Marshal.PtrToStringAnsi(unmanagedString);
                GC.KeepAlive(this);
                return retVal;
            }
            return string.Empty;
        }


        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(Boolean disposing)
        {
            // When disposing, an open store is closed first, and the finally still runs base
            // disposal if Close throws.
            if (disposing)
            {
                try
                {
                    if (m_bReady)
                        Close();
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }
}
