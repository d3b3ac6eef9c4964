using System;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel.Design;
using System.Data;
using System.Diagnostics;
using System.ComponentModel;

using Torleren.Vellelia.Workflow.Common.Activities;
using Torleren.Vellelia.Workflow.Common.Exceptions;

namespace Torleren.Vellelia.Plant2Business.Activities.VelleliaActivities
{
    /// <summary>
    /// An activity that uses the nested activities using the specified user
    /// </summary>
    [ActivityValidator(typeof(UserScopeValidator))]
    public class UserScopeActivity : VelleliaSequenceActivity
    {
        #region DependencyProperties

        /// <summary>
        /// The Username dependency property
        /// </summary>
        public static DependencyProperty UsernameProperty = DependencyProperty.Register("Username", typeof(string), typeof(UserScopeActivity));

        /// <summary>
        /// The Password dependency property
        /// </summary>
        public static DependencyProperty PasswordProperty = DependencyProperty.Register("Password", typeof(string), typeof(UserScopeActivity));

        /// <summary>
        /// The SessionId dependency property
        /// </summary>
        public static DependencyProperty SessionIdProperty = DependencyProperty.Register("SessionId", typeof(string), typeof(UserScopeActivity));

        #endregion

        private IUserScopeService service;

        /// <summary>
        /// Initializes a new instance of the UserScopeActivity class.
        /// </summary>
        public UserScopeActivity()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the user name
        /// </summary>
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Torleren.Vellelia.Workflow.Common.Resources.SRDescription("VelleliaActivities.UserScopeActivity.User.Description")]
        [Torleren.Vellelia.Workflow.Common.Resources.SRCategory("VelleliaActivities.UserScopeActivity.Category")]
        public string Username
        {
            get
            {
                return (string)base.GetValue(UserScopeActivity.UsernameProperty);
            }
            set
            {
                base.SetValue(UserScopeActivity.UsernameProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the password for the user
        /// </summary>
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Torleren.Vellelia.Workflow.Common.Resources.SRDescription("VelleliaActivities.UserScopeActivity.Password.Description")]
        [Torleren.Vellelia.Workflow.Common.Resources.SRCategory("VelleliaActivities.UserScopeActivity.Category")]
        public string Password
        {
            get
            {
                return (string)base.GetValue(UserScopeActivity.PasswordProperty);
            }
            set
            {
                base.SetValue(UserScopeActivity.PasswordProperty, value);
            }
        }

        /// <summary>
        /// Gets the session id
        /// </summary>
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Torleren.Vellelia.Workflow.Common.Resources.SRDescription("VelleliaActivities.UserScopeActivity.SessionId.Description")]
        [Torleren.Vellelia.Workflow.Common.Resources.SRCategory("VelleliaActivities.UserScopeActivity.Category")]
        public string SessionId
        {
            get
            {
                return (string)base.GetValue(UserScopeActivity.SessionIdProperty);
            }
            private set
            {
                base.SetValue(UserScopeActivity.SessionIdProperty, value);
            }
        }

        /// <summary>
        /// Creates the session
        /// </summary>
        /// <param name="executionContext">the execution context</param>
        /// <returns>the activity execution status</returns>
        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            try
            {
                // When the runtime registers no IUserScopeService, a default UserScopeService is
                // created so that a session can still be opened.
                service = executionContext.GetService<IUserScopeService>() ?? new UserScopeService();
                // SessionId is set only if CreateSession returns. If it throws, the error is
                // logged and rethrown, so the nested activities do not run.
                SessionId = service.CreateSession(Username, Password);
            }
            catch (Exception ex)
            {
                Log.Error("{0}", ex);
                throw;
            }
            // The nested activities run after the session attempt, so they can read SessionId.
            return base.Execute(executionContext);
        }

        /// <summary>
        /// Releases the session
        /// </summary>
        /// <param name="provider">the service provider</param>
        protected override void Uninitialize(IServiceProvider provider)
        {
            // service is non-null only once Execute has run. A scope that never executed therefore
            // releases no session.
            if (service != null)
            {
                // The session is released with the same Username used to create it. Changing
                // Username between Execute and Uninitialize would pass a different name.
                service.ReleaseSession(Username, SessionId);
            }
            base.Uninitialize(provider);
        }

        [DebuggerNonUserCode]
        private void InitializeComponent()
        {
            Name = "UserScopeActivity";
        }
    }
}
