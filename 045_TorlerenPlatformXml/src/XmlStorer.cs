/*
 * Reads and writes one object of type T as an XML file, doing the work inside tasks created for
 * the supplied task queue. Read and Persist only build a Task<T> holding the object and a private
 * method. When that task runs, LoadFile fills Prop1 from the schema-validated file, or Persist
 * writes Prop1 to a temp file and moves it over the target. The _invalidFile flag is shared
 * between the validation callback and LoadFile, which clears it after each rejected load.
 */
using System;
using System.IO;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Security.AccessControl;
using System.Security.Principal;

using Torleren.Platform.Tasks;
using Torleren.Platform.Logging;

namespace Torleren.Platform.Xml
{
    public class XmlStorer<T> where T : class
    {
        public XmlStorer(ITaskQueue taskQueue, XmlSchema schema, string filename)
        {
            _taskQueue = taskQueue;
            _schema = schema;
            _filename = filename;
            _serializer = new XmlSerializer(typeof(T));
            _invalidFile = false;
        }

        public string FileName
        {
            get
            {
                return _filename;
            }
        }

        public Task<T> Read(T obj)
        {
            // The object travels in Prop1; the caller gets the task back, and the file is touched
            // only when the task's method runs.
            Task<T> command = new Task<T>(obj, _taskQueue, new TaskMethod<T>(Read));
            return command;
        }

        public Task<T> Persist(T obj)
        {
            Task<T> command = new Task<T>(obj, _taskQueue, new TaskMethod<T>(Persist));
            return command;
        }

        public Task Stop()
        {
            Task command = new Task(_taskQueue, delegate(Task stopTask)
            {
            });

            return command;
        }

        #region Internals

        private void Read(Task<T> task)
        {
            LoadFile(task);
        }

        private void Persist(Task<T> task)
        {
            // GetTempFileName creates an empty file and returns its path, so the output never goes
            // straight to the target.
            String tmpFilename = Path.GetTempFileName();

            bool serialized = true;
            TextWriter writer = new StreamWriter(tmpFilename);
            try
            {
                _serializer.Serialize(writer, task.Prop1);
            }
            catch (InvalidOperationException e)
            {
                // XmlSerializer wraps the real cause in an InvalidOperationException, so the loop
                // walks to the innermost exception and logs that; on this path nothing is
                // rethrown.
                serialized = false;
                Exception inner = e;
                while(inner.InnerException != null)
                {
                    inner = inner.InnerException;
                }

                Logger.Write("XMLStorer", "Persist", 0, System.Diagnostics.TraceEventType.Error, XmlUtilsLoggingCategories.XmlUtils, inner.ToString());
                // Exception has already been logged. Fall through to normal reporting mech.
            }
            // Closed before the temp file is deleted or moved, since it is still open for writing.
            writer.Close();

            if (!serialized)
            {
                File.Delete(tmpFilename);
                return;
            }

            try
            {
                // File.Move throws IOException when the destination exists, which is why the old
                // file is removed first.
                if (File.Exists(_filename))
                {
                    // The destination file needs to be deleted first.
                    File.Delete(_filename);
                }

                // We copy only after the Persist has been done correctly to ensure any invaild 
                // data is not kept in the original file 
                File.Move(tmpFilename, _filename);

                FileSecurity fsec = File.GetAccessControl(_filename);

                // The world SID is translated to its account name, and a Read allow rule for that
                // account is added to the new file's ACL.
                SecurityIdentifier account = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                NTAccount user = account.Translate(typeof(NTAccount)) as NTAccount;

                fsec.AddAccessRule(new FileSystemAccessRule(user.ToString(), FileSystemRights.Read, AccessControlType.Allow));
                File.SetAccessControl(_filename, fsec);
            }
            catch (SystemException e)
            {
                // Any other SystemException, such as an IOException or UnauthorizedAccessException
                // from the file or ACL calls, is logged and not rethrown.
                if (e is OutOfMemoryException ||
                    e is StackOverflowException ||
                    e is ThreadAbortException ||
                    e is System.AccessViolationException)
                {
                    // catch System.SystemExceptions but rethrow those that we don't know how to handle
                    // We catch here to reduce down the Trace messages being reported on error
                    throw;
                }

                Logger.Write("XMLStorer", "Persist", 0, System.Diagnostics.TraceEventType.Error, XmlUtilsLoggingCategories.XmlUtils, e.ToString());
            }

        }

        private void SchemaValidationEventCallback(object obj, ValidationEventArgs e)
        {
            // Set for warnings as well as errors, since LoadFile turns on
            // ReportValidationWarnings; LoadFile reads and resets it.
            _invalidFile = true;

            if (Logger.ShouldLog(0, System.Diagnostics.TraceEventType.Error, XmlUtilsLoggingCategories.XmlUtils))
            {
                Logger.Write("XML ", "XML Schema Validation Failed", 0, System.Diagnostics.TraceEventType.Error, XmlUtilsLoggingCategories.XmlUtils, e.Exception.ToString());
            }
        }

        private void LoadFile(Task<T> task)
        {
            XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
            xmlReaderSettings.Schemas.Add(_schema);
            xmlReaderSettings.ValidationType = ValidationType.Schema;
            xmlReaderSettings.ValidationEventHandler += new ValidationEventHandler(SchemaValidationEventCallback);

            xmlReaderSettings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings |
                                                 XmlSchemaValidationFlags.ProcessIdentityConstraints;
            xmlReaderSettings.ProhibitDtd = false;
            // With a null resolver no external resources are fetched while reading.
            xmlReaderSettings.XmlResolver = null;
            xmlReaderSettings.IgnoreWhitespace = true;

            // With a null or empty file name nothing is read and Prop1 is left untouched.
            if (!String.IsNullOrEmpty(_filename))
            {
                XmlReader reader = null;
                try
                {
                    reader = XmlReader.Create(_filename, xmlReaderSettings);

                    // Advances past the declaration, comments and other non-element nodes to the
                    // first element, which is handed to the serializer.
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            try
                            {
                                // Validation happens as the serializer pulls nodes through the
                                // validating reader, so the callback can set _invalidFile during
                                // this call.
                                task.Prop1 = _serializer.Deserialize(reader) as T;
                            }
                            catch (InvalidOperationException e)
                            {
                                _invalidFile = true;
                                Exception inner = e;
                                while (inner.InnerException != null)
                                {
                                    inner = inner.InnerException;
                                }

                                Logger.Write("XMLStorer", "LoadFile", 0, System.Diagnostics.TraceEventType.Error, XmlUtilsLoggingCategories.XmlUtils, inner.ToString());
                                // Exception has already been logged. Fall through to normal reporting mech.
                            }

                            // Any validation problem or deserialization error nulls Prop1, so a
                            // partly valid file never reaches the caller, and the flag is reset
                            // for the next load.
                            if (_invalidFile == true)
                            {
                                // Reset the data we've just analyzed as its invalid
                                task.Prop1 = null;
                                _invalidFile = false;
                            }
                            // Only try and read the first element.
                            break;
                        }
                    }
                }
                catch (System.IO.FileNotFoundException)
                {
                    // Swallow as this can occur if the xml file doesnt exists
                }
                catch (System.Xml.XmlException)
                {
                    // Swallow as this can occur if the xml file is malformed
                }
                finally
                {
                    // Closed in finally so the file is released on every path, including the break
                    // out of the loop.
                    if (reader != null)
                    {
                        reader.Close();
                    }
                }
            }
        }
        #endregion

        private ITaskQueue _taskQueue;
        private XmlSchema _schema;
        private String _filename;
        private XmlSerializer _serializer;
        /// <summary>
        /// True once validation or deserialization has failed during the current load.
        /// </summary>
        private bool _invalidFile;
    }
}
