namespace Torleren.Platform.PSI
{
	using Torleren.Platform.Logging;


	/// <summary>
	/// The source value override mode that determines how the field is exposed.
	/// </summary>
	/// <remarks>
	/// Temporary overrride using FIELD element
	/// 
	/// BEGIN
	/// The override mode specifies how  the tag value is overridden to satisfy various process or operational mode requirements
	/// in the project. 
	/// 
	/// In runtime the default for a tag is Off which exposes the validated field value.
	/// Static overrides force the tag value to a constant or static value.
	/// Dynamic overrides force the tag value to a constant or dynamic value. For a dynamic override 
	/// the actual override value is set only at runtime, not from buildserver.
	/// The client and server will copy the value from field to the constant and validate it respective to the override mode. 
	/// 
	/// The source overrides apply only to the runtime server, not to the emulator. The emulator does not
	/// support overrides and consequently it publishes the source values to the tag's FIELD element instead of the Source element.
	/// In that case the client will ignore the TagObj.ValueSource.OverrideMode value and substitute the source Field element.
	/// 
	/// This is tentatively named the source override because the TagValueOverrideMode works in conjunction with the TagStatus.Override
	/// for the Override discrete tag element which is also named "Override". However that value only causes the client to use the alternative element
	/// (See the RuntimeObjectValueProvider). When the Override discreet is false then the source value (Field) is used.
	/// The intuitive approach would be that the TagValueOverrideMode and Override would work in conjunction and not get in each others way.
	/// However the Override discrete tagit does not influence the way the source value is published at all.
	/// Therefore the other server sided override configuration applies also when client controlled or field controlled overrides are used.
	/// For example when override mode StaticOverrideValidElementMode is set then the user can still toggle the override discrete and 
	/// override the value dynamically. However when the user switches off the TagStatus.Override then the the value is NOT copied from the Valid element
	/// back to the Field element and therefore the client will not see the value that the user sees in Cicode, the value from Valid.
	/// This can be very confusing.
	/// 
	/// The alternative valid tag element is called "Valid" by default and can be configured with the OverrideValidElement and OverrideValidElemenUnit.
	/// For example when a TagValue[] is used as a valid element in the tag instance configuration then the OverrideValidElemenUnit
	/// would have to be set to 'Element'.
	/// 
	/// The TagStatus.Override and ControlInhibit value flags are loaded with the tag elements that have the same name: Override and ControlMode.
	/// END
	/// </remarks>
	public enum TagValueOverrideMode
	{
		/// <summary>
		/// Override functionality is off.  The <see cref="ITag"/> <see cref="ITag.Value"/> property resolves the <see cref="TagElementName.FIELD_VQT"/> value.
		/// </summary>
		Off = 0,

		/// <summary>
		/// The Override functionality is enabled when the <see cref="TagElementName.OVERRIDE_VQT"/> is true and the 
		/// <see cref="ITag.Value"/> resolves the <see cref="TagElementName.VALID_VQT"/> element.
		/// </summary>
		/// <remarks>
		/// The <see cref="ITag.Value"/> property resolves the <see cref="TagElementName.VALID_VQT"/> value.
		/// As the <see cref="TagElementName.VALID_VQT"/> contains the read-only constant this overide is static.
		/// <p>
		/// Writes of the <see cref="ITag"/> <see cref="ITag.Value"/> will set the
		/// <see cref="TagElementName.FIELD_VQT"/> element to true.  This feature provides the first Cicode style compatible
		/// functionality for the static temporary overrides.
		/// </p>
		/// </remarks>
		StaticOverrideFieldElementMode = 1,

		/// <summary>
		/// Override functionality is enabled when the <see cref="TagElementName.OVERRIDE_VQT"/> is true and the 
		/// <see cref="ITag.Value"/> resolves the <see cref="TagElementName.VALID_VQT"/> element.
		/// </summary>
		/// <remarks>
		/// The <see cref="ITag.Value"/> property resolves the <see cref="TagElementName.VALID_VQT"/> value.
		/// As the <see cref="TagElementName.VALID_VQT"/> contains the read-only constant this overide is static.
		/// <p>
		/// Writes to the <see cref="ITag"/> <see cref="ITag.Value"/> will be rewritten to the <see cref="TagElementName.VALID_VQT"/> element.
		/// This feature provides a static temporary override for clients that NEVER want to write to the <see cref="TagElementName.FIELD_VQT"/> element.
		/// </p>
		/// </remarks>
		StaticOverrideValidElementMode = 2,

		/// <summary>
		/// Override functionality is enabled when the <see cref="TagElementName.OVERRIDE_VQT"/> is true and 
		/// the <see cref="ITag.Value"/> resolves the <see cref="TagElementName.OVERRIDE_VQT"/> element.
		/// </summary>
		/// <remarks>
		/// The <see cref="ITag.Value"/> property resolves the <see cref="TagElementName.OVERRIDE_VQT"/> value.
		/// As the <see cref="TagElementName.OVERRIDE_VQT"/> contains the read-only constant this overide is static.
		/// <p>
		/// Writes to the <see cref="ITag"/> <see cref="ITag.Value"/> will be rewritten to the <see cref="TagElementName.OVERRIDE_VQT"/> element.
		/// This feature provides a static permanent override until the <see cref="ITag"/> is disposed.
		/// </p>
		/// </remarks>
		StaticOverrideOverrideElementMode = 3,

		/// <summary>
		/// Override functionality is enabled when the <see cref="TagElementName.OVERRIDE_VQT"/> is true and the 
		/// <see cref="ITag.Value"/> resolves the <see cref="TagElementName.VALID_VQT"/> element.
		/// </summary>
		/// <remarks>
		/// The <see cref="ITag.Value"/> property resolves the <see cref="TagElementName.VALID_VQT"/> value.
		/// As the <see cref="TagElementName.VALID_VQT"/> contains the read/write dynamic variable this overide
		/// is dynamic and can be manipulated by other clients at runtime.
		/// <p>
		/// Writes to the <see cref="ITag"/> <see cref="ITag.Value"/> of an <see cref="ITag"/> will be rewritten
		/// to the <see cref="TagElementName.VALID_VQT"/> element.
		/// This feature provides a dynamic permanent override until the <see cref="ITag"/> is disposed.
		/// </p>
		/// </remarks>
		DynamicOverrideValidElementMode = 4,
		DataFromField = 5,
		AlwaysOverride = 6,
		ManualOverride = 7,
		OverrideInvalidOnly = 8,
		OverrideUncertainOnly = 9
	}
}
