using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Design;
using System.Workflow.Runtime;
using System.Workflow.Activities;
using System.Workflow.Activities.Rules;
using Torleren.Vellelia.MasterData.Activities;
using Torleren.Vellelia.MasterData.Activities.FaultHandlingActivities;
using Torleren.Vellelia.MasterData.Common;
using Torleren.Vellelia.Plant2Business.Activities.FaultHandlingActivities;


namespace Torleren.Vellelia.MasterData.Workflows
{
	/// <summary>
	/// The workflow for P2B message flow.
	/// </summary>
    public class B2MMLFile2VelleliaWorkflow : SequentialWorkflowActivity
    {
        #region Activities

        private ThrowActivity RethrowSmtpException;
        private SmtpFaultHandlerActivity smtpFaultHandlerActivitySendMail;
        private FaultHandlerActivity faultHandlerSmtp;
        private ThrowActivity RethrowRunTimeExceptionVelleliaActivity;
        private Torleren.Vellelia.Plant2Business.Activities.FaultHandlingActivities.RuntimeFaultHandlerActivity runtimeFaultHandlerVelleliaActivity;
        private ThrowActivity RethrowXsltExceptionVelleliaActivity;
        private XsltFaultHandlerActivity xsltFaultHandlerVelleliaActivity;
        private ThrowActivity RethrowSoapExceptionP2Bwebservice;
        private SoapFaultHandlerActivity soapFaultHandlerSoap;
        private ThrowActivity RethrowSoapHeaderExceptionP2BWebService;
        private SoapFaultHandlerActivity soapFaultHandlerSoapHeader;
        private ThrowActivity RethrowHttpException;
        private HttpFaultHandlerActivity httpFaultHandlerVelleliaB2MML;
        private ThrowActivity RethrowRunTimeExceptionHostActivity;
        private Torleren.Vellelia.Plant2Business.Activities.FaultHandlingActivities.RuntimeFaultHandlerActivity runtimeFaultHandlerHostActivity;
        private ThrowActivity RethrowXsltExceptionHostActivity;
        private XsltFaultHandlerActivity xsltFaultHandlerHostActivity;
        private ThrowActivity RethrowXmlExceptionG2MMLFile;
        private XmlFaultHandlerActivity xmlFaultHandlerHostFile;
        private ThrowActivity RethrowFilenotFoundException;
        /// <summary>
        /// Gets HostFilePath as well as the exception, so the logged fault names the host file.
        /// </summary>
        private FileFaultHandlerActivity fileFaultHandlerHostFile;
        private ThrowActivity RethrowGeneralException;
        private Torleren.Vellelia.Plant2Business.Activities.FaultHandlingActivities.RuntimeFaultHandlerActivity runtimeFaultHandlerGeneral;
        private Torleren.Vellelia.Plant2Business.Activities.FaultHandlingActivities.RuntimeFaultHandlerActivity runtimeValidationFaultHandler;
        private ThrowActivity RethrowSoapExceptionMasterDataWebService;
        private SoapFaultHandlerActivity soapFaultHandlerMasterDataWebService;
        private ThrowActivity RethrowHttpExceptionMasterDataWebService;
        private HttpFaultHandlerActivity httpFaultHandlerMasterDataWebService;
        private ThrowActivity RethrowSoapHeaderExceptionMasterDataWebService;
        private SoapFaultHandlerActivity soapHeaderFaultHandlerMasterDataWebService;
        private ThrowActivity RethrowComparisionXmlException;
        private XmlFaultHandlerActivity xmlFaultHandlerCompareConfiguration;
        private FaultHandlersActivity faultHandlerSendMail;
        /// <summary>
        /// The mail goes out only when the "EmailPreconditions" rule condition holds. Body binds to
        /// EmailBody, which is computed when read, not stored.
        /// </summary>
        private SendEmailActivity NotifyAdminActivity;
        private FaultHandlerActivity faultHandlerRunTimeVelleliaActivity;
        private FaultHandlerActivity faultHandlerXsltExceptionVelleliaActivity;
        private FaultHandlerActivity faultHandlerSoap;
        private FaultHandlerActivity faultHandlerSoapHeader;
        private FaultHandlerActivity faultHandlerHttp;
        private FaultHandlerActivity faultHandlerRunTimeHostActivity;
        private FaultHandlerActivity faultHandlerXsltExceptionHostActivity;
        private FaultHandlerActivity faultHandlerXmlDocument;
        private FaultHandlerActivity faultHandlerFileNotFound;
        private FaultHandlerActivity faultHandlerGeneral;
        /// <summary>
        /// Unlike the other handlers, this one only logs and has no ThrowActivity, so a
        /// RuntimeValidationException in CompareAndNotify ends that scope without reaching the
        /// workflow level.
        /// </summary>
        private FaultHandlerActivity faultHandlerRuntimeValidation;
        private FaultHandlerActivity faultHandlerMasterDataWebServiceSoap;
        private FaultHandlerActivity faultHandlerMasterDataWebServiceHttp;
        private FaultHandlerActivity faultHandlerMasterDataWebServiceSoapHeader;
        private FaultHandlerActivity faultHandlerCompareXml;
        private IfElseBranchActivity ConditionalRuleActivity;
        /// <summary>
        /// Handlers in a FaultHandlersActivity are tried in order and the first whose FaultType
        /// matches takes the fault, so derived types must come before their bases. Here
        /// HttpException, SoapHeaderException, SoapException, XsltException, then System.Exception
        /// last; SoapHeaderException derives from SoapException and must stay ahead of it.
        /// </summary>
        private FaultHandlersActivity faultHandlerVelleliaB2MML;
        private XslTransformActivity VelleliaB2MMLTransformActivity;
        /// <summary>
        /// Model is bound into this activity, the host file activity and the comparison, so all
        /// three work from the same site model.
        /// </summary>
        private VelleliaB2MMLActivity VelleliaB2MMLFileActivity;
        /// <summary>
        /// Host branch handler order is FileNotFoundException, XmlException, XsltException, then
        /// System.Exception as the catch-all; moving the System.Exception handler up would hide the
        /// specific ones.
        /// </summary>
        private FaultHandlersActivity faultHandlerHostFileActivity;
        private XslTransformActivity HostB2MMLTransformActivity;
        /// <summary>
        /// Reads the file at HostFilePath with FileCulture set to "en-US". The same path is bound
        /// into the file-not-found handler so the log can name the file.
        /// </summary>
        private FileB2MMLActivity HostB2MMLFileActivity;
        /// <summary>
        /// Compare branch order is XmlException, SoapHeaderException, HttpException, SoapException,
        /// RuntimeValidationException, then System.Exception. RuntimeValidationException has to
        /// stay before System.Exception or the general handler would take it.
        /// </summary>
        private FaultHandlersActivity FaultHandlerCompareAndNotify;
        private IfElseActivity ConditionalActivity;
        private MasterDataWebServiceActivity MasterDataServiceActivity;
        /// <summary>
        /// ConfigurationConflicts from this activity is the input of MasterDataServiceActivity. Its
        /// two documents come from the XMLDocument outputs of the two transform activities.
        /// </summary>
        private ChangeComparsionActivity ComparsionActivity;
        /// <summary>
        /// This FaultHandlersActivity holds no handlers, so a fault rethrown by either input branch
        /// passes out of the parallel activity to the workflow.
        /// </summary>
        private FaultHandlersActivity faultHandlersInputActivity;
        private SequenceActivity VelleliaActivity;
        private SequenceActivity HostActivity;
        /// <summary>
        /// Children run in sequence: comparison, then the master data service call that fills the
        /// eight conflict counts, then the conditional mail. The mail body is read from those
        /// counts, so the mail must stay after the service call or it reports zeros.
        /// </summary>
        private CompareAndNotifyActivity CompareAndNotify;
        /// <summary>
        /// The host and Vellelia branches run side by side here. CompareAndNotify is added after this,
        /// so it starts only when both branches have finished and both transformed documents are
        /// set.
        /// </summary>
        private ParallelActivity InputActivity;

        #endregion

        #region Dependency Properties definition

        /// <summary>
        /// The collection of email addresses that the message will be sent to.
        /// </summary>
        public static DependencyProperty EmailAddressCollectionProperty = DependencyProperty.Register("EmailAddressCollection", typeof(System.Collections.ObjectModel.Collection<string>), typeof(B2MMLFile2VelleliaWorkflow));

        /// <summary>
        /// The address of the SMTP server used for sending email.
        /// </summary>
        public static DependencyProperty ServerAddressProperty = DependencyProperty.Register("ServerAddress", typeof(string), typeof(B2MMLFile2VelleliaWorkflow));

        /// <summary>
        /// The port used for sending email.
        /// </summary>
        public static DependencyProperty PortProperty = DependencyProperty.Register("Port", typeof(string), typeof(B2MMLFile2VelleliaWorkflow));

        /// <summary>
        /// Stores the Model of the current Site.
        /// </summary>
        public static DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(Torleren.Vellelia.MasterData.Common.Model), typeof(B2MMLFile2VelleliaWorkflow));

        /// <summary>
        /// Stores the complete local file path of the files to be compared.
        /// </summary>
        public static DependencyProperty HostFilePathProperty = DependencyProperty.Register("HostFilePath", typeof(string), typeof(B2MMLFile2VelleliaWorkflow));

        /// <summary>
        /// Stores the default from address for emails sent by vellelia.
        /// </summary>
        public static DependencyProperty FromAddressProperty = DependencyProperty.Register("FromAddress", typeof(string), typeof(B2MMLFile2VelleliaWorkflow));

        /// <summary>
        /// Stores the user name credential for email.
        /// </summary>
        public static DependencyProperty EmailCredentialUserNameProperty = DependencyProperty.Register("EmailCredentialUserName", typeof(string), typeof(B2MMLFile2VelleliaWorkflow));

        /// <summary>
        /// Stores the password for email.
        /// </summary>
        public static DependencyProperty EmailCredentialPasswordProperty = DependencyProperty.Register("EmailCredentialPassword", typeof(string), typeof(B2MMLFile2VelleliaWorkflow));

        /// <summary>
        /// Stores the domain for email.
        /// </summary>
        public static DependencyProperty EmailCredentialDomainProperty = DependencyProperty.Register("EmailCredentialDomain", typeof(string), typeof(B2MMLFile2VelleliaWorkflow));

        /// <summary>
        /// Gets or sets the NewConflictsCount property.
        /// </summary>
        public static DependencyProperty NewConflictsCountProperty = DependencyProperty.Register("NewConflictsCount", typeof(int), typeof(B2MMLFile2VelleliaWorkflow));

        /// <summary>
        /// Stores the name of the Scenario to be matched.
        /// </summary>
        public static DependencyProperty ScenarioNameProperty = DependencyProperty.Register("ScenarioName", typeof(string), typeof(B2MMLFile2VelleliaWorkflow));

        /// <summary>
        /// Stores the description of the Scenario to be matched.
        /// </summary>
        public static DependencyProperty ScenarioDescriptionProperty = DependencyProperty.Register("ScenarioDescription", typeof(string), typeof(B2MMLFile2VelleliaWorkflow));

        /// <summary>
        /// Stores the ID of the Scenario to be matched.
        /// </summary>
        public static DependencyProperty ScenarioIDProperty = DependencyProperty.Register("ScenarioID", typeof(string), typeof(B2MMLFile2VelleliaWorkflow));

        /// <summary>
        /// Stores the External ID of the Scenario to be matched.
        /// </summary>
        public static DependencyProperty ExternalIDProperty = DependencyProperty.Register("ExternalID", typeof(string), typeof(B2MMLFile2VelleliaWorkflow));

        /// <summary>
        /// Optional: A list of URIs to XSLT.
        /// </summary>
        public static DependencyProperty VelleliaB2MMLStyleSheetUriProperty = DependencyProperty.Register("VelleliaB2MMLStyleSheetUri", typeof(String), typeof(B2MMLFile2VelleliaWorkflow));

        /// <summary>
        /// Optional: A list of URIs to XSLT.
        /// </summary>
        public static DependencyProperty HostB2MMLStyleSheetUriProperty = DependencyProperty.Register("HostB2MMLStyleSheetUri", typeof(String), typeof(B2MMLFile2VelleliaWorkflow));

        /// <summary>
        /// Gets or sets the EmailBody property.
        /// </summary>
        public static DependencyProperty EmailBodyProperty = DependencyProperty.Register("EmailBody", typeof(string), typeof(B2MMLFile2VelleliaWorkflow));

        /// <summary>
        /// Stores the count for the number of Class related Add Conflicts found by the workflow.
        /// </summary>
        public static DependencyProperty ClassRelatedAddConflictCountProperty = DependencyProperty.Register("ClassRelatedAddConflictCount", typeof(int), typeof(B2MMLFile2VelleliaWorkflow));

        /// <summary>
        /// Stores the count for the number of Class related Rename Conflicts found by the workflow.
        /// </summary>
        public static DependencyProperty ClassRelatedRenameConflictCountProperty = DependencyProperty.Register("ClassRelatedRenameConflictCount", typeof(int), typeof(B2MMLFile2VelleliaWorkflow));

        /// <summary>
        /// Stores the count for the number of Class related Update Conflicts found by the workflow.
        /// </summary>
        public static DependencyProperty ClassRelatedUpdateConflictCountProperty = DependencyProperty.Register("ClassRelatedUpdateConflictCount", typeof(int), typeof(B2MMLFile2VelleliaWorkflow));

        /// <summary>
        /// Stores the count for the number of Class related Delete Conflicts found by the workflow.
        /// </summary>
        public static DependencyProperty ClassRelatedDeleteConflictCountProperty = DependencyProperty.Register("ClassRelatedDeleteConflictCount", typeof(int), typeof(B2MMLFile2VelleliaWorkflow));

        /// <summary>
        /// Stores the count for the number of Instance related Add Conflicts found by the workflow.
        /// </summary>
        public static DependencyProperty InstanceRelatedAddConflictCountProperty = DependencyProperty.Register("InstanceRelatedAddConflictCount", typeof(int), typeof(B2MMLFile2VelleliaWorkflow));

        /// <summary>
        /// Stores the count for the number of Instance related Rename Conflicts found by the workflow.
        /// </summary>
        public static DependencyProperty InstanceRelatedRenameConflictCountProperty = DependencyProperty.Register("InstanceRelatedRenameConflictCount", typeof(int), typeof(B2MMLFile2VelleliaWorkflow));

        /// <summary>
        /// Stores the count for the number of Instance related Update Conflicts found by the workflow.
        /// </summary>
        public static DependencyProperty InstanceRelatedUpdateConflictCountProperty = DependencyProperty.Register("InstanceRelatedUpdateConflictCount", typeof(int), typeof(B2MMLFile2VelleliaWorkflow));

        /// <summary>
        /// Stores the count for the number of Instance related Delete Conflicts found by the workflow.
        /// </summary>
        public static DependencyProperty InstanceRelatedDeleteConflictCountProperty = DependencyProperty.Register("InstanceRelatedDeleteConflictCount", typeof(int), typeof(B2MMLFile2VelleliaWorkflow));

        /// <summary>
        /// Stores the name of the Server which is part of the scenario.
        /// </summary>
        public static DependencyProperty ServerNameProperty = DependencyProperty.Register("ServerName", typeof(string), typeof(B2MMLFile2VelleliaWorkflow));

        #endregion

        /// <summary>
        /// Creates the workflow and builds its activity tree.
        /// </summary>
        public B2MMLFile2VelleliaWorkflow()
        {
            // Builds the tree in two stages: InputActivity reads and transforms both sides, then
            // CompareAndNotify compares, records through the master data service and mails. Each
            // typed fault handler logs the fault and rethrows it, so a failure stops the run
            // instead of being swallowed.
            InitializeComponent();
        }

        #region Custom Bindable Properties

        /// <summary>
        /// Gets or sets the collection of email addresses that the message will be sent to.
        /// </summary>
        /// <value>
        /// An instance of <see cref="System.Collections.ObjectModel.Collection&lt; string&gt;"/> that will be used as the toAddress collection.
        /// </value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true), ValidationOption(ValidationOption.Required)]
        public System.Collections.ObjectModel.Collection<string> EmailAddressCollection
        {
            get
            {
                return (System.Collections.ObjectModel.Collection<string>)GetValue(B2MMLFile2VelleliaWorkflow.EmailAddressCollectionProperty);
            }
            set
            {
                SetValue(B2MMLFile2VelleliaWorkflow.EmailAddressCollectionProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the address of the SMTP server used for sending email.
        /// </summary>
        /// <value>
        /// A <see cref="string"/> whose value is the name of the SMTP server to use for sending email.
        /// </value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true), ValidationOption(ValidationOption.Required)]
        [DefaultValue("")] 
        public string ServerAddress
        {
            get
            {
                return (string)GetValue(B2MMLFile2VelleliaWorkflow.ServerAddressProperty);
            }
            set
            {
                SetValue(B2MMLFile2VelleliaWorkflow.ServerAddressProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the port to be used when sending email.
        /// </summary>
        /// <value>
        /// A <see cref="string"/> whose value is the port number to use (eg "25").
        /// </value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true), ValidationOption(ValidationOption.Required)]
        [DefaultValue("")] 
        public string Port
        {
            get
            {
                return (string)GetValue(B2MMLFile2VelleliaWorkflow.PortProperty);
            }
            set
            {
                SetValue(B2MMLFile2VelleliaWorkflow.PortProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the complete local file path of the files to be compared.
        /// </summary>
        /// <value>
        /// A <see cref="System.String"/> whose value is the complete local file path of the files to be compared.
        /// </value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true), ValidationOption(ValidationOption.Required)]
        [DefaultValue("")] 
        public string HostFilePath
        {
            get
            {
                return (string)GetValue(B2MMLFile2VelleliaWorkflow.HostFilePathProperty);
            }
            set
            {
                SetValue(B2MMLFile2VelleliaWorkflow.HostFilePathProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the Model of the current Site.
        /// </summary>
        /// <value>
        /// A <see cref="Torleren.Vellelia.MasterData.Common.Model"/> containing the details of the Vellelia Model of the current Site.
        /// </value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true), ValidationOption(ValidationOption.Required)]
        public Torleren.Vellelia.MasterData.Common.Model Model
        {
            get
            {
                // The same Model instance is read by the Vellelia, host and comparison activities
                // through their bindings.
                return ((Torleren.Vellelia.MasterData.Common.Model)(base.GetValue(B2MMLFile2VelleliaWorkflow.ModelProperty)));
            }
            set
            {
                base.SetValue(B2MMLFile2VelleliaWorkflow.ModelProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the default from address for emails sent by vellelia.
        /// </summary>
        /// <value>
        /// A <see cref="string"/> whose value is sender of the email.
        /// </value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true), ValidationOption(ValidationOption.Required)]
        [DefaultValue("")] 
        public string FromAddress
        {
            get
            {
                return (string)GetValue(B2MMLFile2VelleliaWorkflow.FromAddressProperty);
            }
            set
            {
                SetValue(B2MMLFile2VelleliaWorkflow.FromAddressProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the user name credential for email.
        /// </summary>
        /// <value>
        /// A <see cref="string"/> whose value is user credential for email.
        /// </value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true), ValidationOption(ValidationOption.Required)]
        [DefaultValue("")]
        public string EmailCredentialUserName
        {
            get
            {
                return (string)GetValue(B2MMLFile2VelleliaWorkflow.EmailCredentialUserNameProperty);
            }
            set
            {
                SetValue(B2MMLFile2VelleliaWorkflow.EmailCredentialUserNameProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the password for email.
        /// </summary>
        /// <value>
        /// A <see cref="string"/> whose value is password for email.
        /// </value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true), ValidationOption(ValidationOption.Required)]
        [DefaultValue("")] 
        public string EmailCredentialPassword
        {
            get
            {
                return (string)GetValue(B2MMLFile2VelleliaWorkflow.EmailCredentialPasswordProperty);
            }
            set
            {
                SetValue(B2MMLFile2VelleliaWorkflow.EmailCredentialPasswordProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the domain for email.
        /// </summary>
        /// <value>
        /// A <see cref="string"/> whose value is domain for email.
        /// </value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true), ValidationOption(ValidationOption.Required)]
        [DefaultValue("")] 
        public string EmailCredentialDomain
        {
            get
            {
                return (string)GetValue(B2MMLFile2VelleliaWorkflow.EmailCredentialDomainProperty);
            }
            set
            {
                SetValue(B2MMLFile2VelleliaWorkflow.EmailCredentialDomainProperty, value);
            }
        }

        /// <summary>
        /// Gets the NewConflictsCount property.
        /// </summary>
        /// <value>
        /// The total number of class and instance related conflicts found by the workflow.
        /// </value>
        [ValidationOption(ValidationOption.Required), Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int NewConflictsCount
        {
            // This is read-only: it is derived on every read, not taken from
            // NewConflictsCountProperty. Example: class counts 2+1+0+3 and instance counts 4+0+1+0
            // give 11.
            get
            {
                return this.ClassRelatedAddConflictCount + this.ClassRelatedRenameConflictCount + this.ClassRelatedUpdateConflictCount + this.ClassRelatedDeleteConflictCount +
                       this.InstanceRelatedAddConflictCount + this.InstanceRelatedRenameConflictCount + this.InstanceRelatedUpdateConflictCount + this.InstanceRelatedDeleteConflictCount;
            }
        }

        /// <summary>
        /// Gets or sets the ID of the Scenario to be matched.
        /// </summary>
        /// <value>
        /// A <see cref="string"/> whose value is the ID of the Scenario to be matched.
        /// </value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true), ValidationOption(ValidationOption.Required)]
        public string ScenarioID
        {
            get
            {
                return (string)GetValue(B2MMLFile2VelleliaWorkflow.ScenarioIDProperty);
            }
            set
            {
                SetValue(B2MMLFile2VelleliaWorkflow.ScenarioIDProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the name of the Scenario to be matched.
        /// </summary>
        /// <value>
        /// A <see cref="string"/> whose value is the name of the Scenario to be matched.
        /// </value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true), ValidationOption(ValidationOption.Required)]
        public string ScenarioName
        {
            get
            {
                return (string)GetValue(B2MMLFile2VelleliaWorkflow.ScenarioNameProperty);
            }
            set
            {
                SetValue(B2MMLFile2VelleliaWorkflow.ScenarioNameProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the description of the Scenario to be matched.
        /// </summary>
        /// <value>
        /// A <see cref="string"/> whose value is the description of the Scenario to be matched.
        /// </value>
        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), ValidationOption(ValidationOption.Required)]
        public string ScenarioDescription
        {
            get
            {
                return (string)GetValue(B2MMLFile2VelleliaWorkflow.ScenarioDescriptionProperty);
            }
            set
            {
                SetValue(B2MMLFile2VelleliaWorkflow.ScenarioDescriptionProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the External ID of the Scenario to be matched.
        /// </summary>
        /// <value>
        /// A <see cref="string"/> whose value is the External ID of the Scenario to be matched.
        /// </value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true), ValidationOption(ValidationOption.Required), DefaultValue("")]
        public string ExternalID
        {
            get
            {
                return (string)GetValue(B2MMLFile2VelleliaWorkflow.ExternalIDProperty);
            }
            set
            {
                SetValue(B2MMLFile2VelleliaWorkflow.ExternalIDProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a the list of URI's to B2MML style sheets.
        /// </summary>
        /// <value>
        /// A <see cref="String"/> containing a list of URI's to B2MML style sheets.
        /// </value>
        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), ValidationOption(ValidationOption.Required), DefaultValue("")]
        public string VelleliaB2MMLStyleSheetUri
        {
            get
            {
                // The value is passed as one string to the transform's XMLStyleSheetUri, so
                // whatever list format it carries is left to that activity.
                return ((string)(base.GetValue(Torleren.Vellelia.MasterData.Workflows.B2MMLFile2VelleliaWorkflow.VelleliaB2MMLStyleSheetUriProperty)));
            }
            set
            {
                base.SetValue(Torleren.Vellelia.MasterData.Workflows.B2MMLFile2VelleliaWorkflow.VelleliaB2MMLStyleSheetUriProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a the list of URI's to B2MML style sheets.
        /// </summary>
        /// <value>
        /// A <see cref="String"/> containing a list of URI's to B2MML style sheets.
        /// </value>
        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), ValidationOption(ValidationOption.Required), DefaultValue("")]
        public string HostB2MMLStyleSheetUri
        {
            get
            {
                return ((string)(base.GetValue(Torleren.Vellelia.MasterData.Workflows.B2MMLFile2VelleliaWorkflow.HostB2MMLStyleSheetUriProperty)));
            }
            set
            {
                base.SetValue(Torleren.Vellelia.MasterData.Workflows.B2MMLFile2VelleliaWorkflow.HostB2MMLStyleSheetUriProperty, value);
            }
        }
        /// <summary>
        /// Gets the EmailBody property.
        /// </summary>
        /// <value>
        /// A <see cref="string"/> that represents the EmailBody.
        /// </value>
        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), ValidationOption(ValidationOption.Required), DefaultValue("")]
        public string EmailBody
        {
            // Rebuilt on each read from the current counts, so its value depends on when the mail
            // activity reads it.
            get
            {
                return this.getEmailSummary();
            }
        }

        /// <summary>
        /// This is a one-line total for output. The full breakdown is in EmailBody.
        /// </summary>
        public string Summary
        {
            get
            {
                return this.getOutputSummary();
            }
        }

        /// <summary>
        /// Gets or sets the count for the number of Class related Add Conflicts found by the workflow.
        /// </summary>
        /// <value>
        /// A <see cref="int"/> containing the Class related Add Conflict count.
        /// </value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true), ValidationOption(ValidationOption.Required), DefaultValue(0)]
        public int ClassRelatedAddConflictCount
        {
            get
            {
                return ((int)(base.GetValue(B2MMLFile2VelleliaWorkflow.ClassRelatedAddConflictCountProperty)));
            }
            // Set through the binding from MasterDataServiceActivity. It keeps its default of 0
            // until that activity has run.
            set
            {
                base.SetValue(B2MMLFile2VelleliaWorkflow.ClassRelatedAddConflictCountProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the count for the number of Class related Rename Conflicts found by the workflow.
        /// </summary>
        /// <value>
        /// A <see cref="int"/> containing the Class related Rename Conflict count.
        /// </value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true), ValidationOption(ValidationOption.Required), DefaultValue(0)]
        public int ClassRelatedRenameConflictCount
        {
            get
            {
                return ((int)(base.GetValue(B2MMLFile2VelleliaWorkflow.ClassRelatedRenameConflictCountProperty)));
            }
            set
            {
                base.SetValue(B2MMLFile2VelleliaWorkflow.ClassRelatedRenameConflictCountProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the count for the number of Class related Update Conflicts found by the workflow.
        /// </summary>
        /// <value>
        /// A <see cref="int"/> containing the Class related Update Conflict count.
        /// </value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true), ValidationOption(ValidationOption.Required), DefaultValue(0)]
        public int ClassRelatedUpdateConflictCount
        {
            get
            {
                return ((int)(base.GetValue(B2MMLFile2VelleliaWorkflow.ClassRelatedUpdateConflictCountProperty)));
            }
            set
            {
                base.SetValue(B2MMLFile2VelleliaWorkflow.ClassRelatedUpdateConflictCountProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the count for the number of Class related Delete Conflicts found by the workflow.
        /// </summary>
        /// <value>
        /// A <see cref="int"/> containing the Class related Delete Conflict count.
        /// </value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true), ValidationOption(ValidationOption.Required), DefaultValue(0)]
        public int ClassRelatedDeleteConflictCount
        {
            get
            {
                return ((int)(base.GetValue(B2MMLFile2VelleliaWorkflow.ClassRelatedDeleteConflictCountProperty)));
            }
            set
            {
                base.SetValue(B2MMLFile2VelleliaWorkflow.ClassRelatedDeleteConflictCountProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the count for the number of Instance related Add Conflicts found by the workflow.
        /// </summary>
        /// <value>
        /// A <see cref="int"/> containing the Instance related Add Conflict count.
        /// </value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true), ValidationOption(ValidationOption.Required), DefaultValue(0)]
        public int InstanceRelatedAddConflictCount
        {
            get
            {
                return ((int)(base.GetValue(B2MMLFile2VelleliaWorkflow.InstanceRelatedAddConflictCountProperty)));
            }
            set
            {
                base.SetValue(B2MMLFile2VelleliaWorkflow.InstanceRelatedAddConflictCountProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the count for the number of Instance related Rename Conflicts found by the workflow.
        /// </summary>
        /// <value>
        /// A <see cref="int"/> containing the Instance related Rename Conflict count.
        /// </value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true), ValidationOption(ValidationOption.Required), DefaultValue(0)]
        public int InstanceRelatedRenameConflictCount
        {
            get
            {
                return ((int)(base.GetValue(B2MMLFile2VelleliaWorkflow.InstanceRelatedRenameConflictCountProperty)));
            }
            set
            {
                base.SetValue(B2MMLFile2VelleliaWorkflow.InstanceRelatedRenameConflictCountProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the count for the number of Instance related Update Conflicts found by the workflow.
        /// </summary>
        /// <value>
        /// A <see cref="int"/> containing the Instance related Update Conflict count.
        /// </value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true), ValidationOption(ValidationOption.Required), DefaultValue(0)]
        public int InstanceRelatedUpdateConflictCount
        {
            get
            {
                return ((int)(base.GetValue(B2MMLFile2VelleliaWorkflow.InstanceRelatedUpdateConflictCountProperty)));
            }
            set
            {
                base.SetValue(B2MMLFile2VelleliaWorkflow.InstanceRelatedUpdateConflictCountProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the count for the number of Instance related Delete Conflicts found by the workflow.
        /// </summary>
        /// <value>
        /// A <see cref="int"/> containing the Instance related Delete Conflict count.
        /// </value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true), ValidationOption(ValidationOption.Required), DefaultValue(0)]
        public int InstanceRelatedDeleteConflictCount
        {
            get
            {
                return ((int)(base.GetValue(B2MMLFile2VelleliaWorkflow.InstanceRelatedDeleteConflictCountProperty)));
            }
            set
            {
                base.SetValue(B2MMLFile2VelleliaWorkflow.InstanceRelatedDeleteConflictCountProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the name of the Server which is part of the scenario.
        /// </summary>
        /// <value>
        /// A <see cref="string"/> containing the name of the Server.
        /// </value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true), ValidationOption(ValidationOption.Required), DefaultValue("")]
        public string ServerName
        {
            get
            {
                return ((string)(base.GetValue(B2MMLFile2VelleliaWorkflow.ServerNameProperty)));
            }
            set
            {
                base.SetValue(B2MMLFile2VelleliaWorkflow.ServerNameProperty, value);
            }
        }
        #endregion

        /// <summary>
        /// The SendingEmail event executed when sending email.
        /// </summary>
        /// <param name="sender">The current activity.</param>
        /// <param name="e">No arguments passed.</param>
        private void B2MMLFile2VelleliaWorkflow_SendingEmail(object sender, EventArgs e)
        {
            ((SendEmailActivity)sender).Log("Sending new conflicts information mail.");
        }

        /// <summary>
        /// The SentEmail event executed after sending email.
        /// </summary>
        /// <param name="sender">The current activity.</param>
        /// <param name="e">No arguments passed.</param>
        private void B2MMLFile2VelleliaWorkflow_SentEmail(object sender, EventArgs e)
        {
            ((SendEmailActivity)sender).Log("Mail sent sucessfully.");
        }

        /// <summary>
        /// Example: class counts Add 2, Rename 1, Update 0, Delete 0 and instance counts Add 4,
        /// Rename 0, Update 1, Delete 0 give "3 Class Conflict(s) and 5 Instance Conflict(s) were
        /// found."
        /// </summary>
        private string getOutputSummary()
        {
            int classTotal = this.ClassRelatedAddConflictCount + this.ClassRelatedDeleteConflictCount + this.ClassRelatedUpdateConflictCount + this.ClassRelatedRenameConflictCount;
            int instanceTotal = this.InstanceRelatedAddConflictCount + this.InstanceRelatedDeleteConflictCount + this.InstanceRelatedUpdateConflictCount + this.InstanceRelatedRenameConflictCount;
            string body = string.Format("{0} Class Conflict(s) and {1} Instance Conflict(s) were found.", classTotal, instanceTotal);
            return body;
        }

        private string getEmailSummary()
        {
            int classTotal = this.ClassRelatedAddConflictCount + this.ClassRelatedDeleteConflictCount + this.ClassRelatedUpdateConflictCount + this.ClassRelatedRenameConflictCount;
            // Placeholders are filled in the order total, Add, Rename, Delete, Update to match the
            // labels. The total sums the same four in another order, which changes nothing. Keep
            // the argument list aligned with the labels when editing either.
            string classBody = string.Format("{0} class items were found: " + "\n\n " + "\tAdded Items: {1}"+ "\n " + "\tRenamed Items: {2}" + "\n " + "\tDeleted Items: {3}" + "\n " + "\tUpdated Items: {4}",
                classTotal, this.ClassRelatedAddConflictCount, this.ClassRelatedRenameConflictCount, this.ClassRelatedDeleteConflictCount, this.ClassRelatedUpdateConflictCount);


            int instanceTotal = this.InstanceRelatedAddConflictCount + this.InstanceRelatedDeleteConflictCount + this.InstanceRelatedUpdateConflictCount + this.InstanceRelatedRenameConflictCount;

            // Same layout as the class part, using the instance counts. With Add 4 and Update 1 it
            // reads "5 instance items were found:", then Added 4, Renamed 0, Deleted 0 and Updated
            // 1, each on its own tab-indented line.
            string instanceBody = string.Format("{0} instance items were found: " + "\n " + "\n " + "\tAdded Items: {1}" + "\n " + "\tRenamed Items: {2}"+ "\n " + "\tDeleted Items: {3}" + "\n " + "\tUpdated Items: {4}",
                instanceTotal, this.InstanceRelatedAddConflictCount, this.InstanceRelatedRenameConflictCount, this.InstanceRelatedDeleteConflictCount, this.InstanceRelatedUpdateConflictCount);


            // The header names ServerName and ScenarioDescription. A null value in either is
            // formatted as empty text rather than throwing.
            string wholeBody = string.Format("The Master Data matching between Vellelia Server {0} & {1} has returned the following unhandled mismatches:" + "\n " + "\n {2} " +"\n " + "\n {3}",
                this.ServerName, this.ScenarioDescription, classBody, instanceBody);

            return wholeBody;
        }

        /// <summary>
        /// Builds the activity tree of the workflow with its bindings and fault handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.CanModifyActivities = true;
            RuleConditionReference emailPreconditionsCondition = new RuleConditionReference();

            this.RethrowSmtpException = new ThrowActivity();
            this.smtpFaultHandlerActivitySendMail = new SmtpFaultHandlerActivity();
            this.faultHandlerSmtp = new FaultHandlerActivity();
            this.RethrowRunTimeExceptionVelleliaActivity = new ThrowActivity();
            this.runtimeFaultHandlerVelleliaActivity = new Torleren.Vellelia.Plant2Business.Activities.FaultHandlingActivities.RuntimeFaultHandlerActivity();
            this.RethrowXsltExceptionVelleliaActivity = new ThrowActivity();
            this.xsltFaultHandlerVelleliaActivity = new XsltFaultHandlerActivity();
            this.RethrowSoapExceptionP2Bwebservice = new ThrowActivity();
            this.soapFaultHandlerSoap = new SoapFaultHandlerActivity();
            this.RethrowSoapHeaderExceptionP2BWebService = new ThrowActivity();
            this.soapFaultHandlerSoapHeader = new SoapFaultHandlerActivity();
            this.RethrowHttpException = new ThrowActivity();
            this.httpFaultHandlerVelleliaB2MML = new HttpFaultHandlerActivity();
            this.RethrowRunTimeExceptionHostActivity = new ThrowActivity();
            this.runtimeFaultHandlerHostActivity = new Torleren.Vellelia.Plant2Business.Activities.FaultHandlingActivities.RuntimeFaultHandlerActivity();
            this.RethrowXsltExceptionHostActivity = new ThrowActivity();
            this.xsltFaultHandlerHostActivity = new XsltFaultHandlerActivity();
            this.RethrowXmlExceptionG2MMLFile = new ThrowActivity();
            this.xmlFaultHandlerHostFile = new XmlFaultHandlerActivity();
            this.RethrowFilenotFoundException = new ThrowActivity();
            this.fileFaultHandlerHostFile = new FileFaultHandlerActivity();
            this.RethrowGeneralException = new ThrowActivity();
            this.runtimeFaultHandlerGeneral = new Torleren.Vellelia.Plant2Business.Activities.FaultHandlingActivities.RuntimeFaultHandlerActivity();
            this.runtimeValidationFaultHandler = new Torleren.Vellelia.Plant2Business.Activities.FaultHandlingActivities.RuntimeFaultHandlerActivity();
            this.RethrowSoapExceptionMasterDataWebService = new ThrowActivity();
            this.soapFaultHandlerMasterDataWebService = new SoapFaultHandlerActivity();
            this.RethrowHttpExceptionMasterDataWebService = new ThrowActivity();
            this.httpFaultHandlerMasterDataWebService = new HttpFaultHandlerActivity();
            this.RethrowSoapHeaderExceptionMasterDataWebService = new ThrowActivity();
            this.soapHeaderFaultHandlerMasterDataWebService = new SoapFaultHandlerActivity();
            this.RethrowComparisionXmlException = new ThrowActivity();
            this.xmlFaultHandlerCompareConfiguration = new XmlFaultHandlerActivity();
            this.faultHandlerSendMail = new FaultHandlersActivity();
            this.NotifyAdminActivity = new SendEmailActivity();
            this.faultHandlerRunTimeVelleliaActivity = new FaultHandlerActivity();
            this.faultHandlerXsltExceptionVelleliaActivity = new FaultHandlerActivity();
            this.faultHandlerSoap = new FaultHandlerActivity();
            this.faultHandlerSoapHeader = new FaultHandlerActivity();
            this.faultHandlerHttp = new FaultHandlerActivity();
            this.faultHandlerRunTimeHostActivity = new FaultHandlerActivity();
            this.faultHandlerXsltExceptionHostActivity = new FaultHandlerActivity();
            this.faultHandlerXmlDocument = new FaultHandlerActivity();
            this.faultHandlerFileNotFound = new FaultHandlerActivity();
            this.faultHandlerGeneral = new FaultHandlerActivity();
            this.faultHandlerRuntimeValidation = new FaultHandlerActivity();
            this.faultHandlerMasterDataWebServiceSoap = new FaultHandlerActivity();
            this.faultHandlerMasterDataWebServiceHttp = new FaultHandlerActivity();
            this.faultHandlerMasterDataWebServiceSoapHeader = new FaultHandlerActivity();
            this.faultHandlerCompareXml = new FaultHandlerActivity();
            this.ConditionalRuleActivity = new IfElseBranchActivity();
            this.faultHandlerVelleliaB2MML = new FaultHandlersActivity();
            this.VelleliaB2MMLTransformActivity = new XslTransformActivity();
            this.VelleliaB2MMLFileActivity = new VelleliaB2MMLActivity();
            this.faultHandlerHostFileActivity = new FaultHandlersActivity();
            this.HostB2MMLTransformActivity = new XslTransformActivity();
            this.HostB2MMLFileActivity = new FileB2MMLActivity();
            this.FaultHandlerCompareAndNotify = new FaultHandlersActivity();
            this.ConditionalActivity = new IfElseActivity();
            this.MasterDataServiceActivity = new MasterDataWebServiceActivity();
            this.ComparsionActivity = new ChangeComparsionActivity();
            this.faultHandlersInputActivity = new FaultHandlersActivity();
            this.VelleliaActivity = new SequenceActivity();
            this.HostActivity = new SequenceActivity();
            this.CompareAndNotify = new CompareAndNotifyActivity();
            this.InputActivity = new ParallelActivity();

            // SMTP fault while sending the notification mail
            this.RethrowSmtpException.Name = "RethrowSmtpException";
            this.RethrowSmtpException.SetBinding(ThrowActivity.FaultProperty, new ActivityBind("faultHandlerSmtp", "Fault"));
            this.RethrowSmtpException.SetBinding(ThrowActivity.FaultTypeProperty, new ActivityBind("faultHandlerSmtp", "FaultType"));
            this.smtpFaultHandlerActivitySendMail.Name = "smtpFaultHandlerActivitySendMail";
            this.smtpFaultHandlerActivitySendMail.SetBinding(SmtpFaultHandlerActivity.SmtpExceptionProperty, new ActivityBind("faultHandlerSmtp", "Fault"));
            this.faultHandlerSmtp.Activities.Add(this.smtpFaultHandlerActivitySendMail);
            this.faultHandlerSmtp.Activities.Add(this.RethrowSmtpException);
            this.faultHandlerSmtp.FaultType = typeof(System.Net.Mail.SmtpException);
            this.faultHandlerSmtp.Name = "faultHandlerSmtp";

            // Runtime fault of the Vellelia branch
            this.RethrowRunTimeExceptionVelleliaActivity.Name = "RethrowRunTimeExceptionVelleliaActivity";
            this.RethrowRunTimeExceptionVelleliaActivity.SetBinding(ThrowActivity.FaultProperty, new ActivityBind("faultHandlerRunTimeVelleliaActivity", "Fault"));
            this.RethrowRunTimeExceptionVelleliaActivity.SetBinding(ThrowActivity.FaultTypeProperty, new ActivityBind("faultHandlerRunTimeVelleliaActivity", "FaultType"));
            this.runtimeFaultHandlerVelleliaActivity.Name = "runtimeFaultHandlerVelleliaActivity";
            this.runtimeFaultHandlerVelleliaActivity.SetBinding(Torleren.Vellelia.Plant2Business.Activities.FaultHandlingActivities.RuntimeFaultHandlerActivity.RuntimeExceptionProperty, new ActivityBind("faultHandlerRunTimeVelleliaActivity", "Fault"));

            // XSLT fault of the Vellelia branch
            this.RethrowXsltExceptionVelleliaActivity.Name = "RethrowXsltExceptionVelleliaActivity";
            this.RethrowXsltExceptionVelleliaActivity.SetBinding(ThrowActivity.FaultProperty, new ActivityBind("faultHandlerXsltExceptionVelleliaActivity", "Fault"));
            this.RethrowXsltExceptionVelleliaActivity.SetBinding(ThrowActivity.FaultTypeProperty, new ActivityBind("faultHandlerXsltExceptionVelleliaActivity", "FaultType"));
            this.xsltFaultHandlerVelleliaActivity.Name = "xsltFaultHandlerVelleliaActivity";
            this.xsltFaultHandlerVelleliaActivity.SetBinding(XsltFaultHandlerActivity.XsltExceptionProperty, new ActivityBind("faultHandlerXsltExceptionVelleliaActivity", "Fault"));

            // SOAP fault of the Vellelia web service
            this.RethrowSoapExceptionP2Bwebservice.Name = "RethrowSoapExceptionP2Bwebservice";
            this.RethrowSoapExceptionP2Bwebservice.SetBinding(ThrowActivity.FaultProperty, new ActivityBind("faultHandlerSoap", "Fault"));
            this.RethrowSoapExceptionP2Bwebservice.SetBinding(ThrowActivity.FaultTypeProperty, new ActivityBind("faultHandlerSoap", "FaultType"));
            this.soapFaultHandlerSoap.Name = "soapFaultHandlerSoap";
            this.soapFaultHandlerSoap.WebServiceName = "VelleliaWebService";
            this.soapFaultHandlerSoap.SetBinding(SoapFaultHandlerActivity.SoapExceptionProperty, new ActivityBind("faultHandlerSoap", "Fault"));

            // SOAP header fault of the Vellelia web service
            this.RethrowSoapHeaderExceptionP2BWebService.Name = "RethrowSoapHeaderExceptionP2BWebService";
            this.RethrowSoapHeaderExceptionP2BWebService.SetBinding(ThrowActivity.FaultProperty, new ActivityBind("faultHandlerSoapHeader", "Fault"));
            this.RethrowSoapHeaderExceptionP2BWebService.SetBinding(ThrowActivity.FaultTypeProperty, new ActivityBind("faultHandlerSoapHeader", "FaultType"));
            this.soapFaultHandlerSoapHeader.Name = "soapFaultHandlerSoapHeader";
            this.soapFaultHandlerSoapHeader.WebServiceName = "VelleliaWebService";
            this.soapFaultHandlerSoapHeader.SetBinding(SoapFaultHandlerActivity.SoapExceptionProperty, new ActivityBind("faultHandlerSoapHeader", "Fault"));

            // HTTP fault of the Vellelia web service
            this.RethrowHttpException.Name = "RethrowHttpException";
            this.RethrowHttpException.SetBinding(ThrowActivity.FaultProperty, new ActivityBind("faultHandlerHttp", "Fault"));
            this.RethrowHttpException.SetBinding(ThrowActivity.FaultTypeProperty, new ActivityBind("faultHandlerHttp", "FaultType"));
            this.httpFaultHandlerVelleliaB2MML.Name = "httpFaultHandlerVelleliaB2MML";
            this.httpFaultHandlerVelleliaB2MML.WebServiceName = "VelleliaWebService";
            this.httpFaultHandlerVelleliaB2MML.SetBinding(HttpFaultHandlerActivity.HttpExceptionProperty, new ActivityBind("faultHandlerHttp", "Fault"));

            // Runtime fault of the host branch
            this.RethrowRunTimeExceptionHostActivity.Name = "RethrowRunTimeExceptionHostActivity";
            this.RethrowRunTimeExceptionHostActivity.SetBinding(ThrowActivity.FaultProperty, new ActivityBind("faultHandlerRunTimeHostActivity", "Fault"));
            this.RethrowRunTimeExceptionHostActivity.SetBinding(ThrowActivity.FaultTypeProperty, new ActivityBind("faultHandlerRunTimeHostActivity", "FaultType"));
            this.runtimeFaultHandlerHostActivity.Name = "runtimeFaultHandlerHostActivity";
            this.runtimeFaultHandlerHostActivity.SetBinding(Torleren.Vellelia.Plant2Business.Activities.FaultHandlingActivities.RuntimeFaultHandlerActivity.RuntimeExceptionProperty, new ActivityBind("faultHandlerRunTimeHostActivity", "Fault"));

            // XSLT fault of the host branch
            this.RethrowXsltExceptionHostActivity.Name = "RethrowXsltExceptionHostActivity";
            this.RethrowXsltExceptionHostActivity.SetBinding(ThrowActivity.FaultProperty, new ActivityBind("faultHandlerXsltExceptionHostActivity", "Fault"));
            this.RethrowXsltExceptionHostActivity.SetBinding(ThrowActivity.FaultTypeProperty, new ActivityBind("faultHandlerXsltExceptionHostActivity", "FaultType"));
            this.xsltFaultHandlerHostActivity.Name = "xsltFaultHandlerHostActivity";
            this.xsltFaultHandlerHostActivity.SetBinding(XsltFaultHandlerActivity.XsltExceptionProperty, new ActivityBind("faultHandlerXsltExceptionHostActivity", "Fault"));

            // XML fault while reading the host file
            this.RethrowXmlExceptionG2MMLFile.Name = "RethrowXmlExceptionG2MMLFile";
            this.RethrowXmlExceptionG2MMLFile.SetBinding(ThrowActivity.FaultProperty, new ActivityBind("faultHandlerXmlDocument", "Fault"));
            this.RethrowXmlExceptionG2MMLFile.SetBinding(ThrowActivity.FaultTypeProperty, new ActivityBind("faultHandlerXmlDocument", "FaultType"));
            this.xmlFaultHandlerHostFile.Name = "xmlFaultHandlerHostFile";
            this.xmlFaultHandlerHostFile.SetBinding(XmlFaultHandlerActivity.XmlExceptionProperty, new ActivityBind("faultHandlerXmlDocument", "Fault"));

            // Missing host file
            this.RethrowFilenotFoundException.Name = "RethrowFilenotFoundException";
            this.RethrowFilenotFoundException.SetBinding(ThrowActivity.FaultProperty, new ActivityBind("faultHandlerFileNotFound", "Fault"));
            this.RethrowFilenotFoundException.SetBinding(ThrowActivity.FaultTypeProperty, new ActivityBind("faultHandlerFileNotFound", "FaultType"));
            this.fileFaultHandlerHostFile.Name = "fileFaultHandlerHostFile";
            this.fileFaultHandlerHostFile.SetBinding(FileFaultHandlerActivity.FileNameProperty, new ActivityBind("B2MMLFile2VelleliaWorkflow", "HostFilePath"));
            this.fileFaultHandlerHostFile.SetBinding(FileFaultHandlerActivity.FileNotFoundExceptionProperty, new ActivityBind("faultHandlerFileNotFound", "Fault"));

            // General fault of the comparison
            this.RethrowGeneralException.Name = "RethrowGeneralException";
            this.RethrowGeneralException.SetBinding(ThrowActivity.FaultProperty, new ActivityBind("faultHandlerGeneral", "Fault"));
            this.RethrowGeneralException.SetBinding(ThrowActivity.FaultTypeProperty, new ActivityBind("faultHandlerGeneral", "FaultType"));
            this.runtimeFaultHandlerGeneral.Name = "runtimeFaultHandlerGeneral";
            this.runtimeFaultHandlerGeneral.SetBinding(Torleren.Vellelia.Plant2Business.Activities.FaultHandlingActivities.RuntimeFaultHandlerActivity.RuntimeExceptionProperty, new ActivityBind("faultHandlerGeneral", "Fault"));

            // Runtime validation fault
            this.runtimeValidationFaultHandler.Name = "runtimeValidationFaultHandler";
            this.runtimeValidationFaultHandler.SetBinding(Torleren.Vellelia.Plant2Business.Activities.FaultHandlingActivities.RuntimeFaultHandlerActivity.RuntimeExceptionProperty, new ActivityBind("faultHandlerRuntimeValidation", "Fault"));

            // SOAP fault of the master data web service
            this.RethrowSoapExceptionMasterDataWebService.Name = "RethrowSoapExceptionMasterDataWebService";
            this.RethrowSoapExceptionMasterDataWebService.SetBinding(ThrowActivity.FaultProperty, new ActivityBind("faultHandlerMasterDataWebServiceSoap", "Fault"));
            this.RethrowSoapExceptionMasterDataWebService.SetBinding(ThrowActivity.FaultTypeProperty, new ActivityBind("faultHandlerMasterDataWebServiceSoap", "FaultType"));
            this.soapFaultHandlerMasterDataWebService.Name = "soapFaultHandlerMasterDataWebService";
            this.soapFaultHandlerMasterDataWebService.WebServiceName = "MasterDataWebService";
            this.soapFaultHandlerMasterDataWebService.SetBinding(SoapFaultHandlerActivity.SoapExceptionProperty, new ActivityBind("faultHandlerMasterDataWebServiceSoap", "Fault"));

            // HTTP fault of the master data web service
            this.RethrowHttpExceptionMasterDataWebService.Name = "RethrowHttpExceptionMasterDataWebService";
            this.RethrowHttpExceptionMasterDataWebService.SetBinding(ThrowActivity.FaultProperty, new ActivityBind("faultHandlerMasterDataWebServiceHttp", "Fault"));
            this.RethrowHttpExceptionMasterDataWebService.SetBinding(ThrowActivity.FaultTypeProperty, new ActivityBind("faultHandlerMasterDataWebServiceHttp", "FaultType"));
            this.httpFaultHandlerMasterDataWebService.Name = "httpFaultHandlerMasterDataWebService";
            this.httpFaultHandlerMasterDataWebService.WebServiceName = "MasterDataWebService";
            this.httpFaultHandlerMasterDataWebService.SetBinding(HttpFaultHandlerActivity.HttpExceptionProperty, new ActivityBind("faultHandlerMasterDataWebServiceHttp", "Fault"));

            // SOAP header fault of the master data web service
            this.RethrowSoapHeaderExceptionMasterDataWebService.Name = "RethrowSoapHeaderExceptionMasterDataWebService";
            this.RethrowSoapHeaderExceptionMasterDataWebService.SetBinding(ThrowActivity.FaultProperty, new ActivityBind("faultHandlerMasterDataWebServiceSoapHeader", "Fault"));
            this.RethrowSoapHeaderExceptionMasterDataWebService.SetBinding(ThrowActivity.FaultTypeProperty, new ActivityBind("faultHandlerMasterDataWebServiceSoapHeader", "FaultType"));
            this.soapHeaderFaultHandlerMasterDataWebService.Name = "soapHeaderFaultHandlerMasterDataWebService";
            this.soapHeaderFaultHandlerMasterDataWebService.WebServiceName = "MasterDataWebService";
            this.soapHeaderFaultHandlerMasterDataWebService.SetBinding(SoapFaultHandlerActivity.SoapExceptionProperty, new ActivityBind("faultHandlerMasterDataWebServiceSoapHeader", "Fault"));

            // XML fault of the comparison
            this.RethrowComparisionXmlException.Name = "RethrowComparisionXmlException";
            this.RethrowComparisionXmlException.SetBinding(ThrowActivity.FaultProperty, new ActivityBind("faultHandlerCompareXml", "Fault"));
            this.RethrowComparisionXmlException.SetBinding(ThrowActivity.FaultTypeProperty, new ActivityBind("faultHandlerCompareXml", "FaultType"));
            this.xmlFaultHandlerCompareConfiguration.Name = "xmlFaultHandlerCompareConfiguration";
            this.xmlFaultHandlerCompareConfiguration.SetBinding(XmlFaultHandlerActivity.XmlExceptionProperty, new ActivityBind("faultHandlerCompareXml", "Fault"));

            this.faultHandlerSendMail.Activities.Add(this.faultHandlerSmtp);
            this.faultHandlerSendMail.Name = "faultHandlerSendMail";

            // Notification mail to the administrators
            this.NotifyAdminActivity.Bcc = null;
            this.NotifyAdminActivity.CC = null;
            this.NotifyAdminActivity.Name = "NotifyAdminActivity";
            this.NotifyAdminActivity.SetBinding(SendEmailActivity.PortProperty, new ActivityBind("B2MMLFile2VelleliaWorkflow", "Port"));
            this.NotifyAdminActivity.ReplyTo = null;
            this.NotifyAdminActivity.Subject = "Vellelia Master data synchronization actions required.";
            this.NotifyAdminActivity.SetBinding(SendEmailActivity.FromProperty, new ActivityBind("B2MMLFile2VelleliaWorkflow", "FromAddress"));
            this.NotifyAdminActivity.SetBinding(SendEmailActivity.EmailAddressCollectionProperty, new ActivityBind("B2MMLFile2VelleliaWorkflow", "EmailAddressCollection"));
            this.NotifyAdminActivity.SetBinding(SendEmailActivity.BodyProperty, new ActivityBind("B2MMLFile2VelleliaWorkflow", "EmailBody"));
            this.NotifyAdminActivity.SetBinding(SendEmailActivity.SmtpHostProperty, new ActivityBind("B2MMLFile2VelleliaWorkflow", "ServerAddress"));
            this.NotifyAdminActivity.SendingEmail += new EventHandler(this.B2MMLFile2VelleliaWorkflow_SendingEmail);
            this.NotifyAdminActivity.SentEmail += new EventHandler(this.B2MMLFile2VelleliaWorkflow_SentEmail);

            this.faultHandlerRunTimeVelleliaActivity.Activities.Add(this.runtimeFaultHandlerVelleliaActivity);
            this.faultHandlerRunTimeVelleliaActivity.Activities.Add(this.RethrowRunTimeExceptionVelleliaActivity);
            this.faultHandlerRunTimeVelleliaActivity.FaultType = typeof(System.Exception);
            this.faultHandlerRunTimeVelleliaActivity.Name = "faultHandlerRunTimeVelleliaActivity";

            this.faultHandlerXsltExceptionVelleliaActivity.Activities.Add(this.xsltFaultHandlerVelleliaActivity);
            this.faultHandlerXsltExceptionVelleliaActivity.Activities.Add(this.RethrowXsltExceptionVelleliaActivity);
            this.faultHandlerXsltExceptionVelleliaActivity.FaultType = typeof(System.Xml.Xsl.XsltException);
            this.faultHandlerXsltExceptionVelleliaActivity.Name = "faultHandlerXsltExceptionVelleliaActivity";

            this.faultHandlerSoap.Activities.Add(this.soapFaultHandlerSoap);
            this.faultHandlerSoap.Activities.Add(this.RethrowSoapExceptionP2Bwebservice);
            this.faultHandlerSoap.FaultType = typeof(System.Web.Services.Protocols.SoapException);
            this.faultHandlerSoap.Name = "faultHandlerSoap";

            this.faultHandlerSoapHeader.Activities.Add(this.soapFaultHandlerSoapHeader);
            this.faultHandlerSoapHeader.Activities.Add(this.RethrowSoapHeaderExceptionP2BWebService);
            this.faultHandlerSoapHeader.FaultType = typeof(System.Web.Services.Protocols.SoapHeaderException);
            this.faultHandlerSoapHeader.Name = "faultHandlerSoapHeader";

            this.faultHandlerHttp.Activities.Add(this.httpFaultHandlerVelleliaB2MML);
            this.faultHandlerHttp.Activities.Add(this.RethrowHttpException);
            this.faultHandlerHttp.FaultType = typeof(System.Web.HttpException);
            this.faultHandlerHttp.Name = "faultHandlerHttp";

            this.faultHandlerRunTimeHostActivity.Activities.Add(this.runtimeFaultHandlerHostActivity);
            this.faultHandlerRunTimeHostActivity.Activities.Add(this.RethrowRunTimeExceptionHostActivity);
            this.faultHandlerRunTimeHostActivity.FaultType = typeof(System.Exception);
            this.faultHandlerRunTimeHostActivity.Name = "faultHandlerRunTimeHostActivity";

            this.faultHandlerXsltExceptionHostActivity.Activities.Add(this.xsltFaultHandlerHostActivity);
            this.faultHandlerXsltExceptionHostActivity.Activities.Add(this.RethrowXsltExceptionHostActivity);
            this.faultHandlerXsltExceptionHostActivity.FaultType = typeof(System.Xml.Xsl.XsltException);
            this.faultHandlerXsltExceptionHostActivity.Name = "faultHandlerXsltExceptionHostActivity";

            this.faultHandlerXmlDocument.Activities.Add(this.xmlFaultHandlerHostFile);
            this.faultHandlerXmlDocument.Activities.Add(this.RethrowXmlExceptionG2MMLFile);
            this.faultHandlerXmlDocument.FaultType = typeof(System.Xml.XmlException);
            this.faultHandlerXmlDocument.Name = "faultHandlerXmlDocument";

            this.faultHandlerFileNotFound.Activities.Add(this.fileFaultHandlerHostFile);
            this.faultHandlerFileNotFound.Activities.Add(this.RethrowFilenotFoundException);
            this.faultHandlerFileNotFound.FaultType = typeof(System.IO.FileNotFoundException);
            this.faultHandlerFileNotFound.Name = "faultHandlerFileNotFound";

            this.faultHandlerGeneral.Activities.Add(this.runtimeFaultHandlerGeneral);
            this.faultHandlerGeneral.Activities.Add(this.RethrowGeneralException);
            this.faultHandlerGeneral.FaultType = typeof(System.Exception);
            this.faultHandlerGeneral.Name = "faultHandlerGeneral";

            this.faultHandlerRuntimeValidation.Activities.Add(this.runtimeValidationFaultHandler);
            this.faultHandlerRuntimeValidation.FaultType = typeof(Torleren.Vellelia.Workflow.Common.Exceptions.RuntimeValidationException);
            this.faultHandlerRuntimeValidation.Name = "faultHandlerRuntimeValidation";

            this.faultHandlerMasterDataWebServiceSoap.Activities.Add(this.soapFaultHandlerMasterDataWebService);
            this.faultHandlerMasterDataWebServiceSoap.Activities.Add(this.RethrowSoapExceptionMasterDataWebService);
            this.faultHandlerMasterDataWebServiceSoap.FaultType = typeof(System.Web.Services.Protocols.SoapException);
            this.faultHandlerMasterDataWebServiceSoap.Name = "faultHandlerMasterDataWebServiceSoap";

            this.faultHandlerMasterDataWebServiceHttp.Activities.Add(this.httpFaultHandlerMasterDataWebService);
            this.faultHandlerMasterDataWebServiceHttp.Activities.Add(this.RethrowHttpExceptionMasterDataWebService);
            this.faultHandlerMasterDataWebServiceHttp.FaultType = typeof(System.Web.HttpException);
            this.faultHandlerMasterDataWebServiceHttp.Name = "faultHandlerMasterDataWebServiceHttp";

            this.faultHandlerMasterDataWebServiceSoapHeader.Activities.Add(this.soapHeaderFaultHandlerMasterDataWebService);
            this.faultHandlerMasterDataWebServiceSoapHeader.Activities.Add(this.RethrowSoapHeaderExceptionMasterDataWebService);
            this.faultHandlerMasterDataWebServiceSoapHeader.FaultType = typeof(System.Web.Services.Protocols.SoapHeaderException);
            this.faultHandlerMasterDataWebServiceSoapHeader.Name = "faultHandlerMasterDataWebServiceSoapHeader";

            this.faultHandlerCompareXml.Activities.Add(this.xmlFaultHandlerCompareConfiguration);
            this.faultHandlerCompareXml.Activities.Add(this.RethrowComparisionXmlException);
            this.faultHandlerCompareXml.FaultType = typeof(System.Xml.XmlException);
            this.faultHandlerCompareXml.Name = "faultHandlerCompareXml";

            // The mail is only sent when the email preconditions rule holds
            this.ConditionalRuleActivity.Activities.Add(this.NotifyAdminActivity);
            this.ConditionalRuleActivity.Activities.Add(this.faultHandlerSendMail);
            emailPreconditionsCondition.ConditionName = "EmailPreconditions";
            this.ConditionalRuleActivity.Condition = emailPreconditionsCondition;
            this.ConditionalRuleActivity.Name = "ConditionalRuleActivity";

            this.faultHandlerVelleliaB2MML.Activities.Add(this.faultHandlerHttp);
            this.faultHandlerVelleliaB2MML.Activities.Add(this.faultHandlerSoapHeader);
            this.faultHandlerVelleliaB2MML.Activities.Add(this.faultHandlerSoap);
            this.faultHandlerVelleliaB2MML.Activities.Add(this.faultHandlerXsltExceptionVelleliaActivity);
            this.faultHandlerVelleliaB2MML.Activities.Add(this.faultHandlerRunTimeVelleliaActivity);
            this.faultHandlerVelleliaB2MML.Name = "faultHandlerVelleliaB2MML";

            // Vellelia configuration as B2MML
            this.VelleliaB2MMLTransformActivity.Name = "VelleliaB2MMLTransformActivity";
            this.VelleliaB2MMLTransformActivity.SetBinding(XslTransformActivity.XMLDocumentProperty, new ActivityBind("VelleliaB2MMLFileActivity", "VelleliaB2MMLConfiguration"));
            this.VelleliaB2MMLTransformActivity.SetBinding(XslTransformActivity.XMLStyleSheetUriProperty, new ActivityBind("B2MMLFile2VelleliaWorkflow", "VelleliaB2MMLStyleSheetUri"));
            this.VelleliaB2MMLFileActivity.VelleliaB2MMLConfiguration = null;
            this.VelleliaB2MMLFileActivity.Name = "VelleliaB2MMLFileActivity";
            this.VelleliaB2MMLFileActivity.SetBinding(VelleliaB2MMLActivity.ModelProperty, new ActivityBind("B2MMLFile2VelleliaWorkflow", "Model"));

            this.faultHandlerHostFileActivity.Activities.Add(this.faultHandlerFileNotFound);
            this.faultHandlerHostFileActivity.Activities.Add(this.faultHandlerXmlDocument);
            this.faultHandlerHostFileActivity.Activities.Add(this.faultHandlerXsltExceptionHostActivity);
            this.faultHandlerHostFileActivity.Activities.Add(this.faultHandlerRunTimeHostActivity);
            this.faultHandlerHostFileActivity.Name = "faultHandlerHostFileActivity";

            // Host B2MML file
            this.HostB2MMLTransformActivity.Name = "HostB2MMLTransformActivity";
            this.HostB2MMLTransformActivity.SetBinding(XslTransformActivity.XMLDocumentProperty, new ActivityBind("HostB2MMLFileActivity", "HostB2MMLConfiguration"));
            this.HostB2MMLTransformActivity.SetBinding(XslTransformActivity.XMLStyleSheetUriProperty, new ActivityBind("B2MMLFile2VelleliaWorkflow", "HostB2MMLStyleSheetUri"));
            this.HostB2MMLFileActivity.FileCulture = "en-US";
            this.HostB2MMLFileActivity.HostB2MMLConfiguration = null;
            this.HostB2MMLFileActivity.Name = "HostB2MMLFileActivity";
            this.HostB2MMLFileActivity.SetBinding(FileB2MMLActivity.ModelProperty, new ActivityBind("B2MMLFile2VelleliaWorkflow", "Model"));
            this.HostB2MMLFileActivity.SetBinding(FileB2MMLActivity.HostB2MMLFilePathProperty, new ActivityBind("B2MMLFile2VelleliaWorkflow", "HostFilePath"));

            this.FaultHandlerCompareAndNotify.Activities.Add(this.faultHandlerCompareXml);
            this.FaultHandlerCompareAndNotify.Activities.Add(this.faultHandlerMasterDataWebServiceSoapHeader);
            this.FaultHandlerCompareAndNotify.Activities.Add(this.faultHandlerMasterDataWebServiceHttp);
            this.FaultHandlerCompareAndNotify.Activities.Add(this.faultHandlerMasterDataWebServiceSoap);
            this.FaultHandlerCompareAndNotify.Activities.Add(this.faultHandlerRuntimeValidation);
            this.FaultHandlerCompareAndNotify.Activities.Add(this.faultHandlerGeneral);
            this.FaultHandlerCompareAndNotify.Name = "FaultHandlerCompareAndNotify";

            this.ConditionalActivity.Activities.Add(this.ConditionalRuleActivity);
            this.ConditionalActivity.Name = "ConditionalActivity";

            // Conflicts are passed to the master data web service, which returns the counts
            this.MasterDataServiceActivity.Name = "MasterDataServiceActivity";
            this.MasterDataServiceActivity.SetBinding(MasterDataWebServiceActivity.InstanceRelatedUpdateConflictCountProperty, new ActivityBind("B2MMLFile2VelleliaWorkflow", "InstanceRelatedUpdateConflictCount"));
            this.MasterDataServiceActivity.SetBinding(MasterDataWebServiceActivity.InstanceRelatedDeleteConflictCountProperty, new ActivityBind("B2MMLFile2VelleliaWorkflow", "InstanceRelatedDeleteConflictCount"));
            this.MasterDataServiceActivity.SetBinding(MasterDataWebServiceActivity.ClassRelatedAddConflictCountProperty, new ActivityBind("B2MMLFile2VelleliaWorkflow", "ClassRelatedAddConflictCount"));
            this.MasterDataServiceActivity.SetBinding(MasterDataWebServiceActivity.InstanceRelatedRenameConflictCountProperty, new ActivityBind("B2MMLFile2VelleliaWorkflow", "InstanceRelatedRenameConflictCount"));
            this.MasterDataServiceActivity.SetBinding(MasterDataWebServiceActivity.ServerNameProperty, new ActivityBind("B2MMLFile2VelleliaWorkflow", "ServerName"));
            this.MasterDataServiceActivity.SetBinding(MasterDataWebServiceActivity.ClassRelatedDeleteConflictCountProperty, new ActivityBind("B2MMLFile2VelleliaWorkflow", "ClassRelatedDeleteConflictCount"));
            this.MasterDataServiceActivity.SetBinding(MasterDataWebServiceActivity.InstanceRelatedAddConflictCountProperty, new ActivityBind("B2MMLFile2VelleliaWorkflow", "InstanceRelatedAddConflictCount"));
            this.MasterDataServiceActivity.SetBinding(MasterDataWebServiceActivity.ConfigurationConflictsProperty, new ActivityBind("ComparsionActivity", "ConfigurationConflicts"));
            this.MasterDataServiceActivity.SetBinding(MasterDataWebServiceActivity.ClassRelatedUpdateConflictCountProperty, new ActivityBind("B2MMLFile2VelleliaWorkflow", "ClassRelatedUpdateConflictCount"));
            this.MasterDataServiceActivity.SetBinding(MasterDataWebServiceActivity.ClassRelatedRenameConflictCountProperty, new ActivityBind("B2MMLFile2VelleliaWorkflow", "ClassRelatedRenameConflictCount"));

            // Comparison of the transformed host and Vellelia configurations
            this.ComparsionActivity.ConfigurationConflicts = null;
            this.ComparsionActivity.Name = "ComparsionActivity";
            this.ComparsionActivity.SetBinding(ChangeComparsionActivity.VelleliaB2MMLConfigurationProperty, new ActivityBind("VelleliaB2MMLTransformActivity", "XMLDocument"));
            this.ComparsionActivity.SetBinding(ChangeComparsionActivity.ExternalIDProperty, new ActivityBind("B2MMLFile2VelleliaWorkflow", "ExternalID"));
            this.ComparsionActivity.SetBinding(ChangeComparsionActivity.ModelProperty, new ActivityBind("B2MMLFile2VelleliaWorkflow", "Model"));
            this.ComparsionActivity.SetBinding(ChangeComparsionActivity.ScenarioNameProperty, new ActivityBind("B2MMLFile2VelleliaWorkflow", "ScenarioName"));
            this.ComparsionActivity.SetBinding(ChangeComparsionActivity.ScenarioIDProperty, new ActivityBind("B2MMLFile2VelleliaWorkflow", "ScenarioID"));
            this.ComparsionActivity.SetBinding(ChangeComparsionActivity.HostB2MMLConfigurationProperty, new ActivityBind("HostB2MMLTransformActivity", "XMLDocument"));
            this.ComparsionActivity.SetBinding(ChangeComparsionActivity.ScenarioDescriptionProperty, new ActivityBind("B2MMLFile2VelleliaWorkflow", "ScenarioDescription"));

            this.faultHandlersInputActivity.Name = "faultHandlersInputActivity";

            this.VelleliaActivity.Activities.Add(this.VelleliaB2MMLFileActivity);
            this.VelleliaActivity.Activities.Add(this.VelleliaB2MMLTransformActivity);
            this.VelleliaActivity.Activities.Add(this.faultHandlerVelleliaB2MML);
            this.VelleliaActivity.Name = "VelleliaActivity";

            this.HostActivity.Activities.Add(this.HostB2MMLFileActivity);
            this.HostActivity.Activities.Add(this.HostB2MMLTransformActivity);
            this.HostActivity.Activities.Add(this.faultHandlerHostFileActivity);
            this.HostActivity.Name = "HostActivity";

            this.CompareAndNotify.Activities.Add(this.ComparsionActivity);
            this.CompareAndNotify.Activities.Add(this.MasterDataServiceActivity);
            this.CompareAndNotify.Activities.Add(this.ConditionalActivity);
            this.CompareAndNotify.Activities.Add(this.FaultHandlerCompareAndNotify);
            this.CompareAndNotify.Name = "CompareAndNotify";

            this.InputActivity.Activities.Add(this.HostActivity);
            this.InputActivity.Activities.Add(this.VelleliaActivity);
            this.InputActivity.Activities.Add(this.faultHandlersInputActivity);
            this.InputActivity.Name = "InputActivity";

            this.Activities.Add(this.InputActivity);
            this.Activities.Add(this.CompareAndNotify);
            this.Name = "B2MMLFile2VelleliaWorkflow";
            this.CanModifyActivities = false;
        }
    }
}
