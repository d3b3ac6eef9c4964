/*
 * Fault handler activities that log a caught exception as an error and then close. The abstract
 * base's Execute gets the exception from Caught and a short description from What, and each
 * subclass supplies both from its own dependency properties. There is one subclass each for SMTP,
 * XSLT, XML and missing-file faults. A missing exception adds a warning before the error line, and
 * the handler still closes rather than failing.
 */
using System;
using System.IO;
using System.Net.Mail;
using System.Workflow.ComponentModel;
using System.Xml;
using System.Xml.Xsl;
using Torleren.Vellelia.Workflow.Common.Activities;

namespace Torleren.Vellelia.MasterData.Activities.FaultHandlingActivities
{
    /// <summary>Logs the exception that a fault handler caught, like the Plant2Business fault handlers.</summary>
    public abstract class LoggingFaultHandlerActivity : VelleliaActivity
    {
        /// <summary>
        /// Read once at the start of Execute. It may be null, and Execute handles that case.
        /// </summary>
        protected abstract Exception Caught { get; }
        /// <summary>
        /// A noun phrase that is placed into both log messages. For example, "mail" gives "The mail
        /// failed: ..." and "The mail exception is not set."
        /// </summary>
        protected abstract string What { get; }

        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            Exception exception = Caught;
            // A null exception only adds this warning. The error line below is still written, with
            // "(Unknown exception)" in place of the details.
            if (exception == null) Log.Warning("The {0} exception is not set.", What);
            // Exception.ToString gives the type, the message, any inner exceptions and the stack
            // trace, so the whole failure lands in one log entry.
            Log.Error("The {0} failed: {1}", What, exception != null ? exception.ToString() : "(Unknown exception)");
            // Closes whether or not an exception was set.
            return ActivityExecutionStatus.Closed;
        }
    }

    public class SmtpFaultHandlerActivity : LoggingFaultHandlerActivity
    {
        /// <summary>
        /// Registered so that a workflow can bind the caught SmtpException into this handler.
        /// Caught reads it back through the wrapper property below.
        /// </summary>
        public static DependencyProperty SmtpExceptionProperty = DependencyProperty.Register("SmtpException", typeof(SmtpException), typeof(SmtpFaultHandlerActivity));
        public SmtpException SmtpException { get { return (SmtpException)GetValue(SmtpExceptionProperty); } set { SetValue(SmtpExceptionProperty, value); } }
        protected override Exception Caught { get { return SmtpException; } }
        protected override string What { get { return "mail"; } }
    }

    public class XsltFaultHandlerActivity : LoggingFaultHandlerActivity
    {
        public static DependencyProperty XsltExceptionProperty = DependencyProperty.Register("XsltException", typeof(XsltException), typeof(XsltFaultHandlerActivity));
        public XsltException XsltException { get { return (XsltException)GetValue(XsltExceptionProperty); } set { SetValue(XsltExceptionProperty, value); } }
        protected override Exception Caught { get { return XsltException; } }
        protected override string What { get { return "style sheet transform"; } }
    }

    public class XmlFaultHandlerActivity : LoggingFaultHandlerActivity
    {
        public static DependencyProperty XmlExceptionProperty = DependencyProperty.Register("XmlException", typeof(XmlException), typeof(XmlFaultHandlerActivity));
        public XmlException XmlException { get { return (XmlException)GetValue(XmlExceptionProperty); } set { SetValue(XmlExceptionProperty, value); } }
        protected override Exception Caught { get { return XmlException; } }
        protected override string What { get { return "XML document"; } }
    }

    public class FileFaultHandlerActivity : LoggingFaultHandlerActivity
    {
        public static DependencyProperty FileNameProperty = DependencyProperty.Register("FileName", typeof(string), typeof(FileFaultHandlerActivity));
        public static DependencyProperty FileNotFoundExceptionProperty = DependencyProperty.Register("FileNotFoundException", typeof(FileNotFoundException), typeof(FileFaultHandlerActivity));
        public string FileName { get { return (string)GetValue(FileNameProperty); } set { SetValue(FileNameProperty, value); } }
        public FileNotFoundException FileNotFoundException { get { return (FileNotFoundException)GetValue(FileNotFoundExceptionProperty); } set { SetValue(FileNotFoundExceptionProperty, value); } }
        protected override Exception Caught { get { return FileNotFoundException; } }
        /// <summary>
        /// Built on each read. A null FileName gives "reading of file " with nothing after it,
        /// because string concatenation treats null as empty.
        /// </summary>
        protected override string What { get { return "reading of file " + FileName; } }
    }
}
