/*
 * Builds one mail message from the activity's properties, raises SendingEmail, sends the message
 * through an SmtpClient on SmtpHost and the given or default port, then raises SentEmail and
 * closes. Sender, recipients, body, host and port are dependency properties, while Subject, CC,
 * Bcc and ReplyTo are plain properties. The two events are also stored as dependency properties
 * through AddHandler and RemoveHandler. Both the message and the client are disposed when Execute
 * leaves, even if sending throws, and in that case SentEmail is not raised.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Net.Mail;
using System.Workflow.ComponentModel;
using Torleren.Vellelia.Workflow.Common.Activities;

namespace Torleren.Vellelia.MasterData.Activities
{
    /// <summary>Sends a mail through the SMTP server SmtpHost:Port to every address of EmailAddressCollection.</summary>
    public class SendEmailActivity : VelleliaActivity
    {
        public static DependencyProperty FromProperty = DependencyProperty.Register("From", typeof(string), typeof(SendEmailActivity));
        public static DependencyProperty EmailAddressCollectionProperty = DependencyProperty.Register("EmailAddressCollection", typeof(Collection<string>), typeof(SendEmailActivity));
        public static DependencyProperty BodyProperty = DependencyProperty.Register("Body", typeof(string), typeof(SendEmailActivity));
        public static DependencyProperty SmtpHostProperty = DependencyProperty.Register("SmtpHost", typeof(string), typeof(SendEmailActivity));
        public static DependencyProperty PortProperty = DependencyProperty.Register("Port", typeof(string), typeof(SendEmailActivity));
        public static DependencyProperty SendingEmailEvent = DependencyProperty.Register("SendingEmail", typeof(EventHandler), typeof(SendEmailActivity));
        public static DependencyProperty SentEmailEvent = DependencyProperty.Register("SentEmail", typeof(EventHandler), typeof(SendEmailActivity));

        public string From { get { return (string)GetValue(FromProperty); } set { SetValue(FromProperty, value); } }
        public Collection<string> EmailAddressCollection { get { return (Collection<string>)GetValue(EmailAddressCollectionProperty); } set { SetValue(EmailAddressCollectionProperty, value); } }
        public string Body { get { return (string)GetValue(BodyProperty); } set { SetValue(BodyProperty, value); } }
        public string SmtpHost { get { return (string)GetValue(SmtpHostProperty); } set { SetValue(SmtpHostProperty, value); } }
        public string Port { get { return (string)GetValue(PortProperty); } set { SetValue(PortProperty, value); } }
        /// <summary>
        /// Plain auto-properties, unlike the ones above, so they hold values set directly on the
        /// activity rather than dependency-property values.
        /// </summary>
        public string Subject { get; set; }
        public string CC { get; set; }
        public string Bcc { get; set; }
        public string ReplyTo { get; set; }

        public event EventHandler SendingEmail { add { AddHandler(SendingEmailEvent, value); } remove { RemoveHandler(SendingEmailEvent, value); } }
        public event EventHandler SentEmail { add { AddHandler(SentEmailEvent, value); } remove { RemoveHandler(SentEmailEvent, value); } }

        /// <summary>Writes a line to the activity's log.</summary>
        public new void Log(string message)
        {
            // This method hides the inherited Log member, so the base logger must be reached
            // through base. Passing the message as the single argument of "{0}" keeps it out of
            // the format string.
            base.Log.Information("{0}", message);
        }

        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            using (MailMessage mail = new MailMessage())
            {
                mail.From = new MailAddress(From);
                // Every address goes into To. A null collection throws here, before any event is
                // raised or anything is sent.
                foreach (string address in EmailAddressCollection) mail.To.Add(address);
                // CC, Bcc and ReplyTo are each one string handed to Add, which also accepts
                // several addresses separated by commas.
                if (!string.IsNullOrEmpty(CC)) mail.CC.Add(CC);
                if (!string.IsNullOrEmpty(Bcc)) mail.Bcc.Add(Bcc);
                if (!string.IsNullOrEmpty(ReplyTo)) mail.ReplyToList.Add(ReplyTo);
                mail.Subject = Subject;
                mail.Body = Body;
                // Raised before any connection is made. Handlers receive EventArgs.Empty, not the
                // message itself.
                RaiseEvent(SendingEmailEvent, this, EventArgs.Empty);
                // A null or empty Port falls back to 25, and "587" gives 587. A non-numeric value
                // makes int.Parse throw FormatException before any connection is attempted.
                using (SmtpClient client = new SmtpClient(SmtpHost, int.Parse(string.IsNullOrEmpty(Port) ? "25" : Port, CultureInfo.InvariantCulture)))
                {
                    client.Send(mail);
                }
                // Reached only when Send returned without throwing.
                RaiseEvent(SentEmailEvent, this, EventArgs.Empty);
            }
            return ActivityExecutionStatus.Closed;
        }
    }
}
