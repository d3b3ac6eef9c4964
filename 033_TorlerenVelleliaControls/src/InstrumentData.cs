using System;
using System.ComponentModel;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Timers;
using System.Resources;
using System.Runtime.InteropServices;
using System.Reflection;

using Timer = System.Timers.Timer;
using Control = System.Windows.Forms.Control;
using Torleren.Vellelia.Controls.DataHelper;

namespace Torleren.Vellelia.Controls
{
	/// <summary>
	/// Abstract base for dashboard instruments. It implements ICustomTypeDescriptor so that the
	/// designer property grid sees every property through an InstrumentPropertyDescriptor, which
	/// localises category and description text and hides the listed framework properties.
	/// </summary>
	public abstract class InstrumentData : System.Windows.Forms.UserControl, ICustomTypeDescriptor, IDataView
	{
		#region NestedClasses

		/// <summary>
		/// Control for the editing of properties in the InstrumentData type.
		/// </summary>
		public sealed class InstrumentPropertyDescriptor : PropertyDescriptor
		{
			/// <summary>
			/// Constructs an InstrumentPropertyDescriptor for the specified property
			/// </summary>
			public InstrumentPropertyDescriptor(PropertyDescriptor baseProp, Attribute[] filter)
				: base (baseProp, filter)
			{
				// Must be assigned before setupBrowsableAttribute runs, because IsBrowsable and
				// Category both read baseDescriptor.
				baseDescriptor = baseProp;

				setupBrowsableAttribute();
			}

			#region Overrides

			/// <summary>
			/// Gets the name of the category to which this member belongs.
			/// </summary>
			public override string Category
			{
				get
				{
					// Localised once per descriptor. New descriptors are built on every
					// GetProperties call, so the cache lasts as long as that collection.
					if (category == null)
						category = getStringResource(baseDescriptor.Category);

					return category;
				}
			}

			/// <summary>
			/// Gets the description of the property. 
			/// </summary>
			public override string Description
			{
				get
				{
					if (description == null)
						description = getStringResource(baseDescriptor.Description);

					return description;
				}
			}

			/// <summary>
			/// Gets a value indicating whether this property should be shown in a property browser.
			/// </summary>
			public override bool IsBrowsable
			{
				get 
				{
					// Can only narrow visibility. A property the base descriptor hides is never
					// made visible here.
					bool isBrowsable = baseDescriptor.IsBrowsable;

					// Hide inherited properties that can not be changed
					if (isBrowsable)
						isBrowsable = !hiddenPropertyList.Contains(Name) &&
							!hiddenCategoryList.Contains(this.Category); 

					return isBrowsable;
				}
			}

			/// <summary>
			/// Gets the type of the component  this property is bound to.
			/// </summary>
			public override Type ComponentType
			{
				get
				{
					return baseDescriptor.ComponentType;
				}
			}

			/// <summary>
			/// Gets a value indicating whether this property is read-only.
			/// </summary>
			public override bool IsReadOnly
			{
				get
				{
					return baseDescriptor.IsReadOnly;
				}
			}

			/// <summary>
			/// Gets the type of the property.
			/// </summary>
			public override Type PropertyType
			{
				get
				{
					return baseDescriptor.PropertyType;
				}
			}

			/// <summary>
			/// Indicates whether reset will change the value of the component.
			/// </summary>
			public override bool CanResetValue(object component)
			{
				return baseDescriptor.CanResetValue(component);
			}

			/// <summary>
			/// Gets the current value of the property.
			/// </summary>
			public override object GetValue(object component)
			{
				return baseDescriptor.GetValue(component);
			}

			/// <summary>
			/// Resets the value for this property of the component.
			/// </summary>
			public override void ResetValue(object component)
			{
				baseDescriptor.ResetValue(component);
			}

			/// <summary>
			/// Sets the value of the component to a different value.
			/// </summary>
			public override void SetValue(object component, object value)
			{
				// Only the listed colour properties reject Transparent. The unboxing cast requires
				// value to be a boxed Color.
				if (PropertyType == typeof(Color) && nonTransparentPropertyList.Contains(this.Name))
				{
					Color color = (Color)value;

					if (color == Color.Transparent)
						throw new ArgumentOutOfRangeException("value", "Transparent not supported");
				}

				baseDescriptor.SetValue(component, value);
			}

			/// <summary>
			/// Determines whether a value has changed.
			/// </summary>
			public override bool ShouldSerializeValue(object component)
			{
				return baseDescriptor.ShouldSerializeValue(component);
			}

			#endregion

			#region Private Methods

			/// <summary>
			/// Appends a browsable attribute to the list of attribute in this property descriptor.
			/// </summary>
			private void setupBrowsableAttribute()
			{
				ArrayList attrs = new ArrayList();

				// Replaces any existing BrowsableAttribute with one matching IsBrowsable, so
				// attribute-based filters agree with the IsBrowsable override.
				bool isBrowsable = IsBrowsable;

				foreach (Attribute attribute in AttributeArray)
				{
					if (!(attribute is BrowsableAttribute))
						attrs.Add(attribute);
				}

				attrs.Add(new BrowsableAttribute(isBrowsable));
				AttributeArray = (Attribute[])attrs.ToArray(typeof(Attribute));
			}

			/// <summary>
			/// Finds a localisable string based on its resource id.
			/// </summary>
			private string getStringResource(string resource)
			{
				// Find the strings resource from the defining type
				Type type = baseDescriptor.ComponentType;
				string str = null;

				// Walks from the declaring type up through base types while the type's full name
				// starts with "Torleren". For framework types no lookup happens, so their category
				// text such as "Behavior" comes back unchanged, which is what lets
				// hiddenCategoryList match it.
				while (str == null && type.FullName.StartsWith("Torleren"))
				{
					str = getString(type.Assembly, resource);

					type = type.BaseType;
				}

				// When no resource matches, the raw id (e.g. "Property.Category.Filter") is shown
				// as is.
				return str == null ? resource : str;
			}

			private static string getString(Assembly assembly, string name)
			{
                string assemblyName = assembly.GetName().Name;

                // e.g. Torleren.Vellelia.Controls.Resources.Strings
                string resourceName = String.Format("{0}.Resources.Strings", assemblyName);

				string result = null;

				try
				{
					// The base name is "<assembly simple name>.Resources.Strings". A missing
					// resource file is swallowed and GetString gives null for a missing key, so
					// either case moves the search on to the base type.
					ResourceManager resources = new ResourceManager(resourceName, assembly);
					result = resources.GetString(name);
				}
				catch(MissingManifestResourceException)
				{}

				return result;
			}

			#endregion

			readonly PropertyDescriptor baseDescriptor;
			string category;
			string description;

			/// <summary>
			/// Matched against the property name with ArrayList.Contains, which is an exact,
			/// case-sensitive string comparison.
			/// </summary>
			static readonly string[] hiddenProperties = {
															"BorderStyle",
															
															"Cursor",
															"RightToLeft",
															"UseWaitCursor",
															
                                                            "Anchor", "AutoScroll", "AutoScrollMargin", "AutoScrollMinSize",
															"AutoSize",
															"AutoSizeMode",
															"Dock",
															"Location",
															"Margin",
															"MaximumSize",
															"MinimumSize",
															"Padding",
                                                            
                                                            "BackgroundImageLayout"
														};

			/// <summary>
			/// Compared with the category after localisation, so a Torleren category resolving to
			/// one of these names is also hidden.
			/// </summary>
			static readonly string[] hiddenCategories = {
															"Accessibility",
															"Behavior",
															"Data",
															"Focus"
														};

			static readonly string[] nonTransparentProperties = {
																	"BackColor",
																	"ParentBackColor",
																	"BorderColor",
																	"ForeColor",
                                                                    "SampleColor"
																};

			private static readonly ArrayList hiddenPropertyList = new ArrayList(hiddenProperties);
			private static readonly ArrayList hiddenCategoryList = new ArrayList(hiddenCategories);
			private static readonly ArrayList nonTransparentPropertyList = new ArrayList(nonTransparentProperties);
		}

		#endregion

		#region ICustomTypeDescriptor Implementation

		/// <summary>
		/// Returns the collection of attributes for this object.
		/// </summary>
		AttributeCollection ICustomTypeDescriptor.GetAttributes()
		{
			return TypeDescriptor.GetAttributes(this, true);
		}

		/// <summary>
		/// Returns the class name of this object.
		/// </summary>
		string ICustomTypeDescriptor.GetClassName()
		{
			return TypeDescriptor.GetClassName(this, true);
		}

		/// <summary>
		/// Returns the name of this object.
		/// </summary>
		string ICustomTypeDescriptor.GetComponentName()
		{
			return TypeDescriptor.GetComponentName(this, true);
		}

		/// <summary>
		/// Returns a type converter for this object.
		/// </summary>
		TypeConverter ICustomTypeDescriptor.GetConverter()
		{
			return TypeDescriptor.GetConverter(this, true);
		}

		/// <summary>
		/// Returns the default event for this object.
		/// </summary>
		EventDescriptor ICustomTypeDescriptor.GetDefaultEvent()
		{
			return TypeDescriptor.GetDefaultEvent(this, true);
		}

		/// <summary>
		/// Returns the default property for this object. 
		/// </summary>
		PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty()
		{
			return TypeDescriptor.GetDefaultProperty(this, true);
		}

		/// <summary>
		/// Returns an editor of the specified type for this object.
		/// </summary>
		object ICustomTypeDescriptor.GetEditor(Type editorBaseType)
		{
			return TypeDescriptor.GetEditor(this, editorBaseType, true);
		}

		/// <summary>
		/// Returns the events for this instance of a component.
		/// </summary>
		EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
		{
			return TypeDescriptor.GetEvents(this, true);
		}

		/// <summary>
		/// Returns the events for this instance of a component using the attribute array as a filter. 
		/// </summary>
		EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes)
		{
			return TypeDescriptor.GetEvents(this, attributes, true);
		}

        /// <summary>
        /// Returns the properties for this instance of a component.
        /// </summary>
        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            // Get all properties, except hidden properties.
            ArrayList result = new ArrayList();
            // Passing true bypasses this ICustomTypeDescriptor implementation. Without it,
            // TypeDescriptor would call back into this method and recurse.
            foreach (PropertyDescriptor original in TypeDescriptor.GetProperties(this, true))
            {
                InstrumentPropertyDescriptor descriptor = new InstrumentPropertyDescriptor(
                    original,
                    new Attribute[] { }
                    );
                result.Add(descriptor);
            }

            return new PropertyDescriptorCollection(
                (InstrumentPropertyDescriptor[])result.ToArray(typeof(InstrumentPropertyDescriptor))
                );
        }

		/// <summary>
		/// Returns the properties for this instance of a component using the attribute array as a filter. 
		/// </summary>
		PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
		{
            // Get filtered properties, except hidden properties.
            ArrayList result = new ArrayList();
            foreach (PropertyDescriptor original in TypeDescriptor.GetProperties(this, attributes, true))
            {
                InstrumentPropertyDescriptor descriptor = new InstrumentPropertyDescriptor(original, attributes);
                result.Add(descriptor);
            }

            return new PropertyDescriptorCollection(
                (InstrumentPropertyDescriptor[])result.ToArray(typeof(InstrumentPropertyDescriptor))
                );
		}

		/// <summary>
		/// Returns an object that contains the property described by the supplied property descriptor.
		/// </summary>
		object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd)
		{
			// The wrapped descriptors always get and set values on this control itself.
			return this;
		}

		#endregion

        #region Fields

        protected InstrumentDataProvider.InstrumentDataParameters dataParams;
        protected InstrumentDataProvider.InstrumentDataParameters[] workingDataParams;

        #endregion

        #region Events

        /// <summary>
        /// Raised when KPI data is succesfully loaded.
        /// </summary>
        public event EventHandler DataAvailable;

        #endregion
        #region Properties

        /// <summary>
        /// Whether the data is manipulated on the server side
        /// </summary>
		[Browsable(false)]
        public bool BypassServerData
        {
            get { return this.bypassServerData; }
            set { this.bypassServerData = value; }
        }

		[Browsable(false)]
		public InstrumentValue CurrentSample
		{
			get
			{
				// The last sample is the current one. An empty collection gives null.
				if (this.dataParams.Samples.Count > 0)
					return this.dataParams.Samples[this.dataParams.Samples.Count - 1];

				return null;
			}
		}

		[Browsable(false)]
        public double CurrentSampleValue
		{
			get
			{
                if (this.dataParams.Samples.Count > 0)
				{
                    InstrumentValue val = this.dataParams.Samples[this.Samples.Count - 1];

                    if (val != null)
                        return (double)val.Value;
                }

				return double.NaN;
			}
		}

		[Browsable(false)]
		public double CurrentTargetValue
		{
			get
			{
				InstrumentValue sample = this.CurrentSample;

				if (sample != null)
                {
					// With a sample present, a NaN target reads as 0. With no sample this gives
					// NaN, and Target below passes NaN through unchanged.
					if (double.IsNaN(sample.Target))
                        return 0;
                    else
                        return sample.Target;
                }

				return double.NaN;
			}
		}

		[Browsable(false)]
		public double CurrentBudgetValue
		{
			get
			{
				InstrumentValue sample = this.CurrentSample;

				if (sample != null)
                {
					if (double.IsNaN(sample.Budget))
                        return 0;
                    else
                        return sample.Budget;
                }

				return double.NaN;
			}
		}

		/// <summary>
		/// Gets the format that should be used for displaying sample values.
		/// </summary>
		[Browsable(false)]
		[DefaultValue("##0.0EU")]
		public virtual string Format
		{
			get
			{
                try
                {
					// Any failure reading display settings for the current KPIPeriod returns the
					// same default declared in DefaultValue. The other display-setting getters
					// follow this pattern.
					return this.dataParams.KpiSettings.GetDisplaySettings(this.KPIPeriod).Format;
                }
                catch
                {
                    return "##0.0EU";
                }
			}
		}

		/// <summary>
		/// Gets the value that should be used when the metric value is infinity
		/// </summary>
		[Browsable(false)]
		[DefaultValue(double.PositiveInfinity)]
		public double Infinity
		{
			get 
			{
                try
                {
					return this.dataParams.KpiSettings.GetDisplaySettings(this.KPIPeriod).DivideByZeroValue;
                }
                catch
                {
                    return double.PositiveInfinity;
                }
			}
		}

		/// <summary>
		/// Gets the name of the KPI that is the subject of the control.
		/// </summary>
		[Browsable(false)]
		public string KPIName
		{
			// The text after the last dot, e.g. "A.B.C" gives "C". With no dot, LastIndexOf gives
			// -1, so the whole path is returned.
			get { return this.LocationPath.Substring(LocationPath.LastIndexOf(".") + 1); }
		}

		/// <summary>
		/// Gets the time that sample data was last retrieved from the data server.
		/// </summary>
		[Browsable(false)]
		public DateTime LastUpdate
		{
			get { return this.lastUpdate; }
		}

		/// <summary>
		/// Gets or sets whether the control should show the trend arrow.
		/// </summary>
		/// <remarks>This will affect the current setting of the RequestDuration</remarks>
		[Category("Property.Category.Analysis")]
		[DefaultValue(false)]
		[HtmlExport(true)]
        [Description("Property.Description.ShowTrendDirection")]
        [Browsable(true)]
		public bool ShowTrendDirection
		{
			get { return dataParams.ShowTrendDirection; }
			set { dataParams.ShowTrendDirection = value; }
		}

		/// <summary>
		/// Gets or sets the period that the KPI should be aggregated by.
		/// </summary>
		[Category("Property.Category.Filter")]
		[HtmlExport(true)]
		[DefaultValue("")]
        [Description("Property.Description.KPIPeriod")]
		public string KPIPeriod
		{
			get { return dataParams.GroupBy; }
			set { dataParams.GroupBy = value; }
		}

		/// <summary>
		/// Gets the period that the aggregated KPI should be over.
		/// </summary>
		[Category("Property.Category.Filter")]
		[Description("Property.Description.SamplePeriod")]
		public string SamplePeriod
		{
			get
			{
				return SamplePeriodFilterParser.Parse(
					RequestDuration,
					RequestPeriodType,
					RequestPeriod,
					KPIPeriod
					);
			}
		}

		/// <summary>
		/// Gets or sets the vellelia path to the KPI that the control displays.
		/// </summary>
        [Category("Property.Category.Filter")]
		[HtmlExport(true)]
		[DefaultValue("")]
        [Description("Property.Description.LocationPath")]
        public string LocationPath
		{
			get { return this.locationPath; }
			set { this.locationPath = value; }
		}

		[Browsable(false)]
		public string ModuleName
		{
			get { return this.dataParams.ModuleName; }
			set { this.dataParams.ModuleName = value; }
		}

		/// <summary>
		/// Gets or sets the number of times to try and login to the web service.
		/// </summary>
		[Browsable(false)]
		public int MaxLoginRetries
		{
			get { return maxLoginRetries; }
			set { maxLoginRetries = value; }
		}

		/// <summary>
		/// Gets the value that should be used for gaps and null metric values.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(double.NaN)]
		public double NaN
		{
			get 
			{ 
                try
                {
					return this.dataParams.KpiSettings.GetDisplaySettings(this.KPIPeriod).ErrorValue;
                }
                catch
                {
                    return double.NaN;
                }
			}
		}

		[Category("Property.Category.Filter")]
		[Description("Property.Description.RequestPeriod")]
        [DefaultValue("")]
        [HtmlExport(true)]
		public string RequestPeriod
		{
			get { return this.requestPeriod; }
			set { this.requestPeriod = value; }
		}

		[Category("Property.Category.Filter")]
        [Description("Property.Description.RequestPeriodType")]
		[DefaultValue("")]
        [HtmlExport(true)]
		public string RequestPeriodType
		{
			get { return this.requestPeriodType; }
			set { this.requestPeriodType = value; }
		}

		[Category("Property.Category.Filter")]
		[Description("Property.Description.RequestDuration")]
		[HtmlExport(true)]
        [Browsable(true)]
		public virtual string RequestDuration
		{
			get
			{
				// A null or empty value falls back to DefaultRequestDuration: "5" with the trend
				// arrow shown, otherwise "1".
				if (this.requestDuration == null || this.requestDuration.Length == 0)
					return this.DefaultRequestDuration;

				return this.requestDuration;
			}

			set
			{ 
                this.requestDuration = value;
			}
		}

        /// <summary>
        /// Paired with ResetRequestDuration so the designer persists only an explicit value, never
        /// the computed default.
        /// </summary>
        public bool ShouldSerializeRequestDuration()
        { 
            return requestDuration != null && requestDuration.Length > 0; 
        }
        
		public void ResetRequestDuration()
		{ 
            requestDuration = null; 
        }

		[Description("Property.Description.RefreshPeriod")]
        [Category("Property.Category.Filter")]
        [DefaultValue("")]
        [HtmlExport(true)]
		public int RefreshPeriod
		{
			get { return this.refreshPeriod; }
			set { this.refreshPeriod = value; }
		}

		/// <summary>
		/// Gets the collection of values that are used to plot data on the instrument.
		/// </summary>
		[Browsable(false)]
		public InstrumentValueCollection Samples
		{
			get { return  this.dataParams.Samples; }
		}

		[Description("Property.Description.ServerName")]
		[Category("Property.Category.Connection")]
		[HtmlExport(true)]
		[DefaultValue("localhost")]
		public string ServerName
		{
			get 
			{
				// Resolved lazily from the browser URL. A failed lookup leaves the field empty, so
				// every read retries.
				if (string.IsNullOrEmpty(this.serverName))
                    this.serverName = this.getDefaultServerName();

                return this.serverName;
			}
			set { this.serverName = value; }
		}

		[Browsable(false)]
		[Category("Property.Category.Samples")]
		[DefaultValue(false)]
		public virtual bool ShowTarget
		{
			get { return dataParams.ShowTarget; }
			set { dataParams.ShowTarget = value; }
		}

		[Browsable(false)]
		[Category("Property.Category.Samples")]
		[DefaultValue(false)]
		public virtual bool ShowBudget
		{
			get { return dataParams.ShowBudget; }
			set { dataParams.ShowBudget = value; }
		}

		[Browsable(false)]
		public double Budget
		{
			get
			{
				return (this.CurrentSample != null) ? 
					this.CurrentSample.Budget : 
					double.NaN;
			}
		}

		[Browsable(false)]
		public double Target
		{
			get
			{
				return (this.CurrentSample != null) ? 
					this.CurrentSample.Target :
					double.NaN;
			}
		}

		[Browsable(false)]
		public ThresholdCollection Thresholds 
		{
            get
            {
                try
                {
                    return this.dataParams.KpiSettings.GetDisplaySettings(this.KPIPeriod).Thresholds;
                }
                catch
                {
                    return new ThresholdCollection();
                }
            }
		}

		/// <summary>
		/// Gets the title of the control.
		/// </summary>
		[Browsable(false)]
		[DefaultValue("")]
		[Category("Property.Category.Appearance")]
		[Description("Property.Description.Title")]
		public virtual string Title
		{
			get 
			{
                try
                {
                    return this.dataParams.KpiSettings.GetDisplaySettings(this.KPIPeriod).Title;
                }
                catch
                {
                    return string.Empty;
                }
			}
		}

		/// <summary>
		/// Gets the trend direction of the KPI in radians.
		/// </summary>
		[Browsable(false)]
		public double TrendDirection
		{
			get 
			{
				return (this.CurrentSample != null) ? 
					this.CurrentSample.TrendDirection :
					double.NaN;
			}
		}

		/// <summary>
		/// Gets the units that should be displayed with the displayed KPI.
		/// </summary>
		[Browsable(false)]
		[DefaultValue("")]
		public virtual string Units
		{
			get 
			{
                try
                {
                    return this.dataParams.KpiSettings.GetDisplaySettings(this.KPIPeriod).Units;
                }
                catch
                {
                    return string.Empty;
                }
			}
		}

        protected string EscapedUnits
        {
            get
            {
				// Quoted so that, inside a .NET custom numeric format string, the units are copied
				// literally rather than read as specifiers. Empty units stay empty instead of
				// becoming ''.
				if (this.Units.Length > 0)
					return string.Format("'{0}'", this.Units);
				else
					return this.Units;
            }
        }

		[Description("Property.Description.Username")]
		[Category("Property.Category.Connection")]
		[DefaultValue("")]
        [HtmlExport(true)]
		public string UserName
		{
			get { return this.userName; }
			set { this.userName = value; }
		}

		[Description("Property.Description.Password")]
		[Category("Property.Category.Connection")]
		[DefaultValue("")]
		[HtmlExport(true)]
		public string Password
		{
			get { return this.password; }
			set { this.password = value; }
		}

		[Category("Property.Category.Filter")]
		[Description("Property.Description.ViewName")]
		[Browsable(false)]
		public string ViewName
		{
			get { return this.dataParams.ViewName; }
			set { this.dataParams.ViewName = value; }
		}

		[Browsable(false)]
        public KPISettingsValue KPISettings
        {
            get { return this.dataParams.KpiSettings; }
            set { this.dataParams.KpiSettings = value; }
        }

		[Browsable(false)]
		public string KPIReportingPointFullname
		{
			get
			{
				// Drops the last two dot segments, e.g. "A.B.C.D" gives "A.B". With fewer
				// segments, e.g. "A.B", the whole path is returned. Requiring r > 0 also treats a
				// leading dot as no segment.
				int r = locationPath.LastIndexOf(".");

				if (r > 0)
				{
					string kpi = locationPath.Substring(0, r);

					r = kpi.LastIndexOf(".");

					if (r > 0)
						return kpi.Substring(0, r);
				}

				return locationPath;
			}
		}

        public Message Message
        {
            get { return message; }
            set {
                // The repaint is skipped until a handle exists, since Invoke needs one. The setter
                // can run on the timer thread, hence the marshalling.
                this.message = value;
                if (this.IsHandleCreated)
                {
                    if (this.InvokeRequired)
                    {
                        MethodInvoker refresh = delegate() { this.Refresh(); };
                        this.Invoke(refresh);
                    }
                    else
                        this.Refresh();
                }
            }
        }

		#endregion

		#region Constructors

		public InstrumentData()
		{
			// dataParams must be set up before any property that delegates to it is read,
			// including designer reads before Load.
			this.InitialiseDataParams();
		    this.Load += new EventHandler(instrumentData_Load);
		}

        #endregion

        protected virtual string DefaultRequestDuration
		{
			get
			{
				return this.ShowTrendDirection ? "5" : "1";
			}
		}

		#region IDataView Implementation

		/// <summary>
		/// Tells the control to request the latest data from the data server.
		/// </summary>
		public void UpdateData()
		{
			if (!BypassServerData)
				requestData();
		}

        /// <summary>
        /// Occurs after the control had request and received an update from the server.
        /// </summary>
        public virtual void OnDataUpdated() { }
        
		/// <summary>
		/// Initializes the instrument values.
		/// </summary>
		public virtual void Initialize()
		{
		    this.Initialize(true);
		}

        protected virtual void CopyWorkingDataParams()
        {
			InstrumentDataProvider.CopyInstrumentDataParameters(this.workingDataParams[0], ref this.dataParams, false);
        }

		/// <summary>
		/// Initializes the instrument data, with optional request to get data
		/// </summary>
		internal void Initialize(bool getData)
		{
			// Bypass mode stops and drops the refresh timer. Otherwise samples are cleared, the
			// control is registered with the provider, and data is optionally fetched.
			if (this.BypassServerData)
			{
				if (this.refreshTimer != null)
				{
					this.refreshTimer.Enabled = false;
					this.refreshTimer.Elapsed -= new ElapsedEventHandler(refreshTimer_Elapsed);
					this.refreshTimer = null;
				}
			}
			else
			{
				this.Samples.Clear();
				InstrumentDataProvider.Instance.Register(this);

				if (getData)
				{
					requestData();
				}

				// The timer is created only once. Changing RefreshPeriod later has no effect on a
				// running timer, and a value of 0 or less means no timer. Example: 60 s gives an
				// interval of 60000 ms.
				if (this.RefreshPeriod > 0 && this.refreshTimer == null)
				{
					this.refreshTimer = new Timer(RefreshPeriod * 1000);
					this.refreshTimer.Elapsed +=new ElapsedEventHandler(refreshTimer_Elapsed);
					this.refreshTimer.Enabled = true;
				}
			}
		}

		/// <summary>
		/// Gets the text that should displayed on hovering the control
		/// </summary>
		/// <returns>Text for the tooltip</returns>
		protected virtual string GetTooltip()
		{
			return "Vellelia";
		}

		/// <summary>
		/// Updates the tooltip for the control.
		/// </summary>
        protected virtual void RefreshTooltip()
        {
            // All three delays are in milliseconds.
            toolTip.AutoPopDelay = 2000;
            toolTip.InitialDelay = 2000;
            toolTip.ReshowDelay = 2000;
            toolTip.SetToolTip(this, this.GetTooltip());
        }

        /// <summary>
        /// Only error-severity messages are cleared, and unlike the Message setter this does not
        /// repaint.
        /// </summary>
        protected void ClearErrorMessage()
        {
            if (this.message != null &&
                this.message.MessageType == MessageType.Error)
            {
                this.message = null;
            }
        }

		#endregion

        #region Overrides

        protected override void Dispose(bool disposing)
        {
            // Set first so that a pending timer tick or an in-flight request sees it and stops
            // touching the control.
            this.disposed = true;
            if (disposing)
            {
	            InstrumentDataProvider.Instance.Deregister(this);
                this.Load -= new EventHandler(instrumentData_Load);
            }

            // The timer is disposed whether or not disposing is true.
            if (this.refreshTimer != null)
            {
				this.refreshTimer.Enabled = false;
                this.refreshTimer.Dispose();
            }

            this.toolTip.Dispose();
            
            base.Dispose(disposing);
        }

        protected void SetToolTip(String text)
        {
            this.toolTip.SetToolTip(this, text);
        }

        #endregion

        #region Implementation

        protected virtual void ResetDataParams()
        {
			if (string.IsNullOrEmpty(this.serverName))
                this.serverName = this.getDefaultServerName();

            // Current filter settings are pushed into dataParams and copied to the working slot
            // before every request, so property changes take effect on the next fetch.
            this.dataParams.SamplePeriod = this.SamplePeriod;
            this.dataParams.LocationPath = this.locationPath;

            InstrumentDataProvider.CopyInstrumentDataParameters(
                this.dataParams, ref this.workingDataParams[0], true);
        }

		protected string getDefaultServerName()
		{
			try
			{
                // Resolves the server from the page hosting the control. It takes the OLE client
                // site, asks it for the top-level browser rather than a frame, and then asks that
                // for IWebBrowser2. Any failure, such as not being hosted in a browser or an
                // interface being absent, makes this return null.
                Guid SID_STopLevelBrowser = this.SID_STopLevelBrowser;
			    Guid IID_IServiceProvider = typeof(IServiceProvider).GUID;
			    Guid SID_SWebBrowserApp = this.SID_SWebBrowserApp;
			    Guid IID_IWebBrowser2 = typeof(SHDocVw.IWebBrowser2).GUID;
			    object ret = null, browser = null;

			    // Looked up by name through reflection, ignoring case. If the interface is absent,
			    // t is null and the exception is caught below.
			    Type t = this.GetType().GetInterface("IOleObject", true);
			
			    object clientSite = t.InvokeMember(
				    "GetClientSite",
				    BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod,
				    null,
				    this,
				    null
				    );

			    IServiceProvider serviceProvider = (IServiceProvider)clientSite;

			    // Obtain a top level browser (as opposed to a frame browser), then query for the web browser app
			    serviceProvider.QueryService(ref SID_STopLevelBrowser, ref IID_IServiceProvider, out ret);

			    serviceProvider = (IServiceProvider)ret;
			    serviceProvider.QueryService(ref SID_SWebBrowserApp, ref IID_IWebBrowser2, out browser);
					
			    SHDocVw.IWebBrowser2 iWebBrowser = (SHDocVw.IWebBrowser2)browser;

			    return parseHostName(iWebBrowser.LocationURL);
			}
			catch (Exception)
			{
				return null;
			}
		}

        #endregion

        #region Private Methods

		/// <summary>
		/// Sets the default data parameters.
		/// </summary>
		private void InitialiseDataParams()
		{
			// A one-element array, passed by ref to the provider. CopyWorkingDataParams reads the
			// results back from slot 0.
			this.workingDataParams = new InstrumentDataProvider.InstrumentDataParameters[1];

			this.dataParams.ModuleName = "Metrics";
            this.dataParams.ViewName = "Metrics.AnalysisView";
			this.dataParams.Samples = new InstrumentValueCollection();
			this.dataParams.GroupBy = string.Empty;
			this.dataParams.LocationPath = this.locationPath;
			this.dataParams.SamplePeriod = string.Empty;
			this.dataParams.KpiSettings = new KPISettingsValue();

			this.workingDataParams[0] = this.dataParams;
		}

		/// <summary>
		/// Initializes the control.
		/// </summary>
		private void instrumentData_Load(object sender, EventArgs e)
		{
			this.Initialize();
		}

		/// <summary>
		/// Requests new data from the server.
		/// </summary>
		private void requestData()
		{
			// The flag keeps timer ticks from starting an overlapping request. The finally block
			// clears it even if the provider throws.
			if (!this.disposed)
			{
				this.ResetDataParams();
				// An error of the last request goes; the provider sets a new one if this one fails.
				this.ClearErrorMessage();

				try
				{
					this.dataRefreshInProgress = true;
                    InstrumentDataProvider.Instance.GetControlData(this, ref this.workingDataParams);
					this.getControlDataResults();
				}
				finally
				{
					this.dataRefreshInProgress = false;
				}
			}
		}

		/// <summary>
		/// Updates the control with new data.
		/// </summary>
		private void getControlDataResults()
		{
			// lastUpdate is stamped even after dispose. Only the copy, refresh and event are
			// skipped.
			if (!this.disposed)
				this.CopyWorkingDataParams();

			// Update time
			this.lastUpdate = DateTime.Now;

			if (!this.disposed &&
                this.Created)
            {
				// Elapsed on a System.Timers.Timer fires on a pool thread, so the repaint is
				// marshalled to the UI thread. The Created check ensures Invoke has a handle to
				// use.
				if (this.InvokeRequired)
				{
					MethodInvoker refresh = delegate() { refreshControl(); };
					this.Invoke(refresh);
				}
				else
					refreshControl();
			}

            if (!this.disposed &&
                this.DataAvailable != null)
            {
                // Raised on whichever thread made the request, which may be the timer thread.
                DataAvailable(this, EventArgs.Empty); 
            }
        }

        /// <summary>
        /// Refreshes the UI after new data has been loaded.
        /// </summary>
        private void refreshControl()
        {
			RefreshTooltip();

			// Give the underlying class a chance to do something.
			OnDataUpdated();
			this.Refresh();
        }

		/// <summary>
		/// Attempts to extract a host name from the specified URL.
		/// </summary>
		private static string parseHostName(string url)
		{
			// URL: http://<server>/<dir>

			// Find start of address after "//" or "\\"
			int start = url.IndexOf(@"\\");

			if (start == -1)
				start = url.IndexOf("//");

			start += 2;

			// Find end of address before "\" or "/"
			int end = url.IndexOfAny(@"\/".ToCharArray(), start + 2);

			return url.Substring(start, end - start);
		}

		/// <summary>
		/// Event handler triggered when the refreh timer expires
		/// </summary>
		private void refreshTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			// Skips a tick while a previous request is still running, so slow servers don't stack
			// requests.
			if (this.disposed ||
				this.dataRefreshInProgress)
				return;

			if (!this.BypassServerData)
				requestData();
		}

		#endregion

        #region Data Members

        DateTime lastUpdate = DateTime.Now;

        string requestDuration = null;
        string requestPeriod = string.Empty;
        string requestPeriodType = string.Empty;

        readonly ToolTip toolTip = new ToolTip();

        Timer refreshTimer;
        private bool dataRefreshInProgress = false;
        bool bypassServerData = false;
        bool disposed = false;

        // The number of seconds between each UpdateRequest
		int refreshPeriod = 60;

        string serverName = null;
        string password = null;
        string userName = null;

        Message message;
  
        int maxLoginRetries = 3;
  
        System.Guid SID_STopLevelBrowser = new System.Guid("{4C96BE40-915C-11CF-99D3-00AA004AE837}");
        System.Guid SID_SWebBrowserApp = typeof(SHDocVw.IWebBrowserApp).GUID;
		string locationPath = string.Empty;

        #endregion
    }
}
