using System;
using System.Xml.Serialization;

namespace Torleren.PelnoVik.ZalvoToXML
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.torleren.com/SCADA/Identity/")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.torleren.com/SCADA/Identity/", IsNullable = false)]
    public partial class IdentityParameters
    {

        private SplashScreen splashScreenField;

        private AboutBox aboutBoxField;

        /// <remarks/>
        public SplashScreen SplashScreen
        {
            get
            {
                return this.splashScreenField;
            }
            set
            {
                this.splashScreenField = value;
            }
        }

        /// <remarks/>
        public AboutBox AboutBox
        {
            get
            {
                return this.aboutBoxField;
            }
            set
            {
                this.aboutBoxField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.torleren.com/SCADA/Identity/")]
    public partial class SplashScreen
    {

        private Icon iconField;

        private Slogan sloganField;

        private Icon brandLabelLogoField;

        private string backgroundColorField;

        private string textColorField;

        /// <remarks/>
        public Icon Icon
        {
            get
            {
                return this.iconField;
            }
            set
            {
                this.iconField = value;
            }
        }

        /// <remarks/>
        public Slogan Slogan
        {
            get
            {
                return this.sloganField;
            }
            set
            {
                this.sloganField = value;
            }
        }

        /// <remarks/>
        public Icon BrandLabelLogo
        {
            get
            {
                return this.brandLabelLogoField;
            }
            set
            {
                this.brandLabelLogoField = value;
            }
        }

        /// <remarks/>
        [XmlAttribute()]
        public string backgroundColor
        {
            get
            {
                return this.backgroundColorField;
            }
            set
            {
                this.backgroundColorField = value;
            }
        }

        /// <remarks/>
        [XmlAttribute()]
        public string textColor
        {
            get
            {
                return this.textColorField;
            }
            set
            {
                this.textColorField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.torleren.com/SCADA/Identity/")]
    public partial class Icon
    {

        private string locationField;

        /// <remarks/>
        [XmlAttribute()]
        public string location
        {
            get
            {
                return this.locationField;
            }
            set
            {
                this.locationField = value;
            }
        }
    }
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.torleren.com/SCADA/Identity/")]
    public partial class Slogan
    {

        private string valueField;

        /// <remarks/>
        [XmlAttribute()]
        public string value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }
    }
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.torleren.com/SCADA/Identity/")]
    public partial class AboutBox
    {

        private Icon iconField;

        private EULA[] eULAsField;

        private CountrySpecificClause[] countrySpecificClausesField;

        private Caption captionField;

        private UrlLink urlLinkField;

        private Icon brandLabelLogoField;

        private InstalledOption[] installedOptionsField;

        /// <remarks/>
        public Icon Icon
        {
            get
            {
                return this.iconField;
            }
            set
            {
                this.iconField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable = false)]
        public EULA[] EULAs
        {
            get
            {
                return this.eULAsField;
            }
            set
            {
                this.eULAsField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable = false)]
        public CountrySpecificClause[] CountrySpecificClauses
        {
            get
            {
                return this.countrySpecificClausesField;
            }
            set
            {
                this.countrySpecificClausesField = value;
            }
        }

        /// <remarks/>
        public Caption Caption
        {
            get
            {
                return this.captionField;
            }
            set
            {
                this.captionField = value;
            }
        }

        /// <remarks/>
        public UrlLink UrlLink
        {
            get
            {
                return this.urlLinkField;
            }
            set
            {
                this.urlLinkField = value;
            }
        }

        /// <remarks/>
        public Icon BrandLabelLogo
        {
            get
            {
                return this.brandLabelLogoField;
            }
            set
            {
                this.brandLabelLogoField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable = false)]
        public InstalledOption[] InstalledOptions
        {
            get
            {
                return this.installedOptionsField;
            }
            set
            {
                this.installedOptionsField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.torleren.com/SCADA/Identity/")]
    public partial class EULA
    {

        private string languageField;

        private string cultureNameField;

        private string locationField;

        /// <remarks/>
        [XmlAttribute()]
        public string language
        {
            get
            {
                return this.languageField;
            }
            set
            {
                this.languageField = value;
            }
        }

        /// <remarks/>
        [XmlAttribute()]
        public string cultureName
        {
            get
            {
                return this.cultureNameField;
            }
            set
            {
                this.cultureNameField = value;
            }
        }

        /// <remarks/>
        [XmlAttribute()]
        public string location
        {
            get
            {
                return this.locationField;
            }
            set
            {
                this.locationField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.torleren.com/SCADA/Identity/")]
    public partial class CountrySpecificClause
    {

        private string countryField;

        private string cultureNameField;

        private string locationField;

        /// <remarks/>
        [XmlAttribute()]
        public string country
        {
            get
            {
                return this.countryField;
            }
            set
            {
                this.countryField = value;
            }
        }

        /// <remarks/>
        [XmlAttribute()]
        public string cultureName
        {
            get
            {
                return this.cultureNameField;
            }
            set
            {
                this.cultureNameField = value;
            }
        }

        /// <remarks/>
        [XmlAttribute()]
        public string location
        {
            get
            {
                return this.locationField;
            }
            set
            {
                this.locationField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.torleren.com/SCADA/Identity/")]
    public partial class Caption
    {

        private string valueField;

        /// <remarks/>
        [XmlAttribute()]
        public string value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }
    }
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.torleren.com/SCADA/Identity/")]
    public partial class UrlLink
    {

        private string valueField;

        /// <remarks/>
        [XmlAttribute()]
        public string value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.torleren.com/SCADA/Identity/")]
    public partial class InstalledOption
    {

        private string nameField;

        private string registryField;

        /// <remarks/>
        [XmlAttribute()]
        public string name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        /// <remarks/>
        [XmlAttribute()]
        public string registry
        {
            get
            {
                return this.registryField;
            }
            set
            {
                this.registryField = value;
            }
        }
    }

}
