// Stand-in for Windows Workflow Foundation 3 (System.Workflow.ComponentModel.Compiler): Mono ships only an
// empty shell of this assembly. Validation of activity trees through the validators their types name.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Design.Serialization;

namespace System.Workflow.ComponentModel.Compiler
{
    public enum ValidationOption { None, Optional, Required }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class ValidationOptionAttribute : Attribute
    {
        public ValidationOptionAttribute(ValidationOption validationOption) { ValidationOption = validationOption; }
        public ValidationOption ValidationOption { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ActivityValidatorAttribute : Attribute
    {
        public ActivityValidatorAttribute(Type validatorType) { ValidatorTypeName = validatorType.AssemblyQualifiedName; ValidatorType = validatorType; }
        public ActivityValidatorAttribute(string validatorTypeName) { ValidatorTypeName = validatorTypeName; }
        public string ValidatorTypeName { get; private set; }
        internal Type ValidatorType { get; private set; }
    }

    [Serializable]
    public sealed class ValidationError
    {
        public ValidationError(string errorText, int errorNumber) : this(errorText, errorNumber, false, null) { }
        public ValidationError(string errorText, int errorNumber, bool isWarning) : this(errorText, errorNumber, isWarning, null) { }
        public ValidationError(string errorText, int errorNumber, bool isWarning, string propertyName)
        { ErrorText = errorText; ErrorNumber = errorNumber; IsWarning = isWarning; PropertyName = propertyName; }
        public string ErrorText { get; private set; }
        public int ErrorNumber { get; private set; }
        public bool IsWarning { get; private set; }
        public string PropertyName { get; set; }
        public static ValidationError GetNotSetValidationError(string propertyName)
        { return new ValidationError("Property '" + propertyName + "' is not set.", 0x116, false, propertyName); }
        public override string ToString() { return (IsWarning ? "warning " : "error ") + ErrorNumber + ": " + ErrorText; }
    }

    [Serializable]
    public sealed class ValidationErrorCollection : Collection<ValidationError>
    {
        public ValidationErrorCollection() { }
        public ValidationErrorCollection(IEnumerable<ValidationError> value) { AddRange(value); }
        public void AddRange(IEnumerable<ValidationError> value) { if (value != null) foreach (var e in value) Add(e); }
        public bool HasErrors { get { foreach (var e in this) if (!e.IsWarning) return true; return false; } }
        public bool HasWarnings { get { foreach (var e in this) if (e.IsWarning) return true; return false; } }
        public ValidationError[] ToArray() { var a = new ValidationError[Count]; CopyTo(a, 0); return a; }
    }

    public class Validator
    {
        public virtual ValidationErrorCollection Validate(ValidationManager manager, object obj) { return new ValidationErrorCollection(); }
        public virtual ValidationErrorCollection ValidateProperties(ValidationManager manager, object obj) { return new ValidationErrorCollection(); }
        public virtual ValidationError ValidateActivityChange(Activity activity, object action) { return null; }
    }

    public class DependencyObjectValidator : Validator
    {
        /// <summary>
        /// Apart from checking its arguments, this stub reports nothing about the object's property
        /// values, so a tree validates with no errors unless a custom validator adds some. WF3's
        /// DependencyObjectValidator validates the object's properties.
        /// </summary>
        public override ValidationErrorCollection Validate(ValidationManager manager, object obj)
        {
            if (manager == null) throw new ArgumentNullException("manager");
            if (!(obj is DependencyObject)) throw new ArgumentException("obj is not a DependencyObject.", "obj");
            return base.Validate(manager, obj);
        }
    }

    public class ActivityValidator : CompositeValidatorBase { }

    public class CompositeActivityValidator : ActivityValidator { }

    /// <summary>Validates an activity, and for composites the enabled children through their own validators.</summary>
    public class CompositeValidatorBase : DependencyObjectValidator
    {
        public override ValidationErrorCollection Validate(ValidationManager manager, object obj)
        {
            ValidationErrorCollection errors = base.Validate(manager, obj);
            CompositeActivity composite = obj as CompositeActivity;
            if (composite != null && manager.ValidateChildActivities)
                foreach (Activity child in composite.Activities)
                {
                    if (!child.Enabled) continue;
                    foreach (Validator v in manager.GetValidators(child.GetType())) errors.AddRange(v.Validate(manager, child));
                }
            return errors;
        }
    }

    public class ValidationManager : IServiceProvider
    {
        readonly IServiceProvider serviceProvider;
        readonly ContextStack context = new ContextStack();
        public ValidationManager(IServiceProvider serviceProvider) : this(serviceProvider, true) { }
        public ValidationManager(IServiceProvider serviceProvider, bool validateChildActivities)
        { this.serviceProvider = serviceProvider; ValidateChildActivities = validateChildActivities; }
        public bool ValidateChildActivities { get; private set; }
        public ContextStack Context { get { return context; } }
        public object GetService(Type serviceType) { return serviceProvider != null ? serviceProvider.GetService(serviceType) : null; }

        /// <summary>The validator named by the nearest ActivityValidator attribute of the type.</summary>
        public Validator[] GetValidators(Type type)
        {
            var attributes = (ActivityValidatorAttribute[])type.GetCustomAttributes(typeof(ActivityValidatorAttribute), true);
            Type validatorType = attributes.Length > 0 ? (attributes[0].ValidatorType ?? Type.GetType(attributes[0].ValidatorTypeName, true)) : null;
            if (validatorType == null) validatorType = typeof(CompositeActivity).IsAssignableFrom(type) ? typeof(CompositeActivityValidator) : typeof(ActivityValidator);
            return new[] { (Validator)Activator.CreateInstance(validatorType) };
        }

        /// <summary>Validates a whole tree from its root.</summary>
        public static ValidationErrorCollection ValidateTree(Activity root, IServiceProvider provider)
        {
            var manager = new ValidationManager(provider);
            var errors = new ValidationErrorCollection();
            foreach (Validator v in manager.GetValidators(root.GetType())) errors.AddRange(v.Validate(manager, root));
            return errors;
        }
    }
}
