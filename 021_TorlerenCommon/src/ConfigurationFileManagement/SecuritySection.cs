/*
 * Exposes the options of the "security" section of an ApplicationConfig as typed properties. Each
 * property maps to a private key name and reads through the inherited GetValue or GetBooleanValue,
 * passing its matching public Default field as the fallback. Writes go through SetValue, and each
 * string setter first rejects null or empty values with ArgumentCheck.
 */
using System;

namespace Torleren.Common.ConfigurationFileManagement
{
    public sealed class SecuritySection : DictionaryOptionsSection
    {
        public static readonly String DefaultAuthorizationManagerTypeName = "Torleren.Security.Authorization.AzMan.AuthorizationManager, Torleren.Security.Authorization.AzMan, Culture=neutral, PublicKeyToken=13aaee2494f61799";
        public static readonly String DefaultApplicationName = "Vellelia";
        public static readonly Boolean DefaultEnabled = true;
        /// <summary>
        /// Left unassigned, so this default is false.
        /// </summary>
        public static readonly Boolean DefaultPlatformTesting;
        public static readonly String DefaultImpersonationLevel = "impersonate";
        public static readonly String DefaultSecurityPackage = "negotiate";
        public static readonly String DefaultAuthenticationLevel = "packetPrivacy";

        /// <summary>
        /// Each property reads and writes the entry stored under one of these names, so renaming
        /// one changes which stored entry that property sees.
        /// </summary>
        private const string authorizationManagerTypeNameKeyName = "AuthorizationManager";
        private const string applicationNameKeyName = "ApplicationName";
        private const string enabledKeyName = "Enabled";
        private const string platformTestingKeyName = "PlatformTesting";
        private const string impersonationLevelKeyName = "ImpersonationLevel";
        private const string securityPackageKeyName = "SecurityPackage";
        private const string authenticationLevelKeyName = "AuthenticationLevel";

        /// <summary>
        /// The section name and the three element and attribute names go to the base constructor
        /// unchanged. This class keeps no state of its own; every value lives behind GetValue and
        /// SetValue.
        /// </summary>
        public SecuritySection( ApplicationConfig applicationConfig )
            : base( applicationConfig, "security", "add", "key", "value" )
        {
        }

        public String AuthorizationManagerTypeName
        {
            // The default is an assembly-qualified type name, but this class only stores and
            // returns the string and never loads the type.
            get { return GetValue( authorizationManagerTypeNameKeyName, DefaultAuthorizationManagerTypeName ); }
            set
            {
                // Refusing null or empty here means this setter can never blank out the stored
                // value. The other string setters follow the same rule.
                ArgumentCheck.IsNotNullOrEmpty( value, "value" );
                SetValue( authorizationManagerTypeNameKeyName, value );
            }
        }

        public String ApplicationName
        {
            get { return GetValue( applicationNameKeyName, DefaultApplicationName ); }
            set
            {
                ArgumentCheck.IsNotNullOrEmpty( value, "value" );
                SetValue( applicationNameKeyName, value );
            }
        }

        public Boolean Enabled
        {
            // Boolean keys go through GetBooleanValue, and their setters need no check because a
            // Boolean can be neither null nor empty.
            get { return GetBooleanValue( enabledKeyName, DefaultEnabled ); }
            set { SetValue( enabledKeyName, value ); }
        }

        public Boolean PlatformTesting
        {
            get { return GetBooleanValue( platformTestingKeyName, DefaultPlatformTesting ); }
            set { SetValue( platformTestingKeyName, value ); }
        }

        public String ImpersonationLevel
        {
            // This string is stored as plain text and is not checked against any list of allowed
            // words, so any non-empty value is accepted. The same holds for SecurityPackage and
            // AuthenticationLevel.
            get { return GetValue(impersonationLevelKeyName, DefaultImpersonationLevel); }
            set 
            { 
                ArgumentCheck.IsNotNullOrEmpty(value, "value");
                SetValue(impersonationLevelKeyName, value);
            }
        }

        public String SecurityPackage
        {
            get { return GetValue(securityPackageKeyName, DefaultSecurityPackage); }
            set
            {
                ArgumentCheck.IsNotNullOrEmpty(value, "value");
                SetValue(securityPackageKeyName, value);
            }
        }

        public String AuthenticationLevel
        {
            get { return GetValue(authenticationLevelKeyName, DefaultAuthenticationLevel); }
            set
            {
                ArgumentCheck.IsNotNullOrEmpty(value, "value");
                SetValue(authenticationLevelKeyName, value);
            }
        }
    }
}
