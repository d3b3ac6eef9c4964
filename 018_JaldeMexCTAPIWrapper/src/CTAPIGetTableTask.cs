using Torleren.Platform.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace JaldeMex.CTAPIWrapper
{
    /// <summary>
    /// Reads every record of a configuration table through ctFindFirstEx/ctFindNext, keeping only
    /// the fields named in FieldsName, in that order.
    /// </summary>
    public class CTAPIGetTableTask : CTAPITask
    {
        #region PrivateMembers -------------------------------------------
        private IntPtr TableHandle { get; set; }
        private int ObjectHandle { get; set; }

        private string[] FieldsName { get; set; }
        private string TableName { get; set; }
        private string Filter { get; set; }
        private string Cluster { get; set; }
        private int MaxFieldWidth = 256;
        #endregion -------------------------------------------------------

        #region CTAPIGetTableTask ---------------------------------------
        public List<Record> Table { private set; get; }

        /// <summary>
        /// Fields fixes both which columns are read and their order inside each Record.
        /// </summary>
        public CTAPIGetTableTask(CTAPIBackgroundWorker backgroundWorker, ITaskQueue queue, string tableName, string filter, string cluster, string[] Fields, TaskMethod method)
            : base(backgroundWorker, queue, method)
        {
            FieldsName = Fields;
            TableName = tableName;
            Filter = filter;
            Cluster = cluster;
            Table = new List<Record>();
        }
        #endregion -------------------------------------------------------

        /// <summary>
        /// Function that fill up the Table field of the class
        /// </summary>
        public void FillUpTable(IntPtr ctapiInstance)
        {
            if (TableOpen(ctapiInstance))
            {
                // This flag is true while more records remain; FindNext clears
                // it after the last record.
                bool moreRecords = true;
                int fieldCount = FieldsName.Length;
                while (moreRecords)
                {
                    List<string> rec = new List<string>();
                    // One buffer is reused for every field; each value is copied out with ToString
                    // before the next read overwrites it.
                    StringBuilder retrievedProperty = new StringBuilder(MaxFieldWidth); ;
                    for(int i = 0; i < fieldCount; i++)
                    {
                        if (GetColumn(FieldsName[i], retrievedProperty))
                        {
                            rec.Add(retrievedProperty.ToString());
                        }
                        else
                        {
                            // A failed field read drops the partly built record and stops the
                            // scan, leaving earlier records in Table and the read error in Error.
                            TableClose();
                            return;
                        }
                    }
                    Table.Add(new Record(rec));
                    // Reaching the end of data returns false with Result still true, so the loop
                    // stops without reporting a failure.
                    moreRecords = FindNext();
                }
                TableClose();
            }
        }

        /// <summary>
        /// Open a new connection on a table
        /// </summary>
        private bool TableOpen(IntPtr ctapiInstance)
        {
            int objHandle = 0;
            // The found object's handle is returned through objHandle and is the one GetColumn
            // reads from.
            TableHandle = CTAPI.ctFindFirstEx(ctapiInstance, TableName, Filter, Cluster, ref objHandle, 0);
            ObjectHandle = objHandle;

            if (TableHandle == IntPtr.Zero)
            {
                Result = false;
                Error = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Close open table
        /// </summary>
        private void TableClose()
        {
            // When Error is 299 the close call is skipped entirely.
            if (Error != 299)
            {
                int ret = CTAPI.ctFindClose(TableHandle);

                // Only a close failure that follows a clean scan is reported, so an earlier error
                // code stays visible.
                if (Result) // don't override previous error with new error
                {
                    Result = (ret != 0);
                    if (!Result)
                    {
                        Error = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
                    }
                }
            }
        }

        /// <summary>
        /// Get the value of one field 'fieldName' of a record
        /// </summary>
        private bool GetColumn(string fieldName, StringBuilder retrievedProperty)
        {
            // Each value is requested as a string of at most MaxFieldWidth characters.
            Result = (CTAPI.ctGetProperty(ObjectHandle, fieldName, retrievedProperty, MaxFieldWidth, IntPtr.Zero, CTAPI.DataType.DBTYPE_STR) != 0);

            if (!Result)
            {
                Error = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Get the next record of the table
        /// </summary>
        private bool FindNext()
        {
            int objHandle = 0;
            Result = (CTAPI.ctFindNext(TableHandle, ref objHandle) != 0);
            ObjectHandle = objHandle;

            if (!Result)
            {
                Error = System.Runtime.InteropServices.Marshal.GetLastWin32Error();

                // Running out of records is reported as object-not-found, which is mapped back to
                // success with a cleared error.
                if (CTAPIErrors.Win32ToCtError(Error) == CTAPIErrors.CT_API_ERROR.CT_ERROR_OBJECT_NOT_FOUND)
                {
                    Error = 0;
                    Result = true;    /* end of data.  Not an error. */
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Convert the cicode result from string to int. The int is an out parameter.
        /// </summary>
        /// <param name="res">the string to convert</param>
        /// <returns>false if the string could not be converted and true if it's a success</returns>
        private bool ConvertIntegerCicodeResult(string res, out int intResult)
        {
            intResult = 0;

            try
            {
                // Empty text throws FormatException and values beyond the Int32 range throw
                // OverflowException, so both give false with intResult left at 0.
                intResult = Convert.ToInt32(res);
            }
            catch(FormatException)
            {
                return false;
            }
            catch (OverflowException)
            {
                return false;
            }

            return true;
        }
    }
}
