// Stand-in for Windows Workflow Foundation 3 (System.Workflow.ComponentModel): Mono ships only an empty
// shell of this assembly. Dependency properties, property bindings and event handlers of activities.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace System.Workflow.ComponentModel
{
    [Flags]
    public enum DependencyPropertyOptions { Default = 1, ReadOnly = 2, Optional = 4, Metadata = 8, NonSerialized = 16, DelegateProperty = 32 }

    public class PropertyMetadata
    {
        public PropertyMetadata() { }
        public PropertyMetadata(object defaultValue) { DefaultValue = defaultValue; }
        public PropertyMetadata(DependencyPropertyOptions options) { Options = options; }
        public PropertyMetadata(object defaultValue, DependencyPropertyOptions options) { DefaultValue = defaultValue; Options = options; }
        /// <summary>
        /// The attributes are dropped in this stub, so the metadata keeps none of them. WF3's
        /// PropertyMetadata stores them and returns them from GetAttributes.
        /// </summary>
        public PropertyMetadata(params Attribute[] attributes) { }
        public PropertyMetadata(object defaultValue, params Attribute[] attributes) { DefaultValue = defaultValue; }
        public PropertyMetadata(DependencyPropertyOptions options, params Attribute[] attributes) { Options = options; }
        public object DefaultValue { get; set; }
        public DependencyPropertyOptions Options { get; set; }
        public bool IsMetaProperty { get { return (Options & DependencyPropertyOptions.Metadata) != 0; } }
    }

    public sealed class DependencyProperty
    {
        DependencyProperty(string name, Type propertyType, Type ownerType, PropertyMetadata metadata, bool attached)
        {
            Name = name; PropertyType = propertyType; OwnerType = ownerType; DefaultMetadata = metadata ?? new PropertyMetadata(); IsAttached = attached;
            if (DefaultMetadata.DefaultValue == null && propertyType.IsValueType && !typeof(Delegate).IsAssignableFrom(propertyType))
                DefaultMetadata.DefaultValue = Activator.CreateInstance(propertyType);
        }
        public static DependencyProperty Register(string name, Type propertyType, Type ownerType) { return Register(name, propertyType, ownerType, null); }
        /// <summary>
        /// Each call builds a new property with no registry and no duplicate check, so registering
        /// the same name on the same owner twice gives two unrelated properties. WF3 keeps
        /// registered properties in a table and throws on such a duplicate.
        /// </summary>
        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        { return new DependencyProperty(name, propertyType, ownerType, defaultMetadata, false); }
        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType) { return RegisterAttached(name, propertyType, ownerType, null); }
        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        { return new DependencyProperty(name, propertyType, ownerType, defaultMetadata, true); }
        public string Name { get; private set; }
        public Type PropertyType { get; private set; }
        public Type OwnerType { get; private set; }
        public PropertyMetadata DefaultMetadata { get; private set; }
        public bool IsAttached { get; private set; }
        public bool IsEvent { get { return typeof(Delegate).IsAssignableFrom(PropertyType); } }
        public override string ToString() { return Name; }
    }

    /// <summary>Binds a property to a member of another activity, found by name from the root.</summary>
    public sealed class ActivityBind
    {
        public ActivityBind() { }
        public ActivityBind(string name) { Name = name; }
        public ActivityBind(string name, string path) { Name = name; Path = path; }
        public string Name { get; set; }
        public string Path { get; set; }

        Activity Source(Activity owner)
        {
            Activity root = owner;
            while (root.Parent != null) root = root.Parent;
            if (Name == "/Self" || Name == root.Name) return root;
            return root.GetActivityByName(Name, true) ?? throw new InvalidOperationException("ActivityBind: no activity named '" + Name + "'.");
        }

        public object GetRuntimeValue(Activity activity)
        {
            object target = Source(activity);
            foreach (string part in Path.Split('.'))
            {
                if (target == null) return null;
                MemberInfo member = Member(target.GetType(), part);
                target = member is PropertyInfo ? ((PropertyInfo)member).GetValue(target, null) : ((FieldInfo)member).GetValue(target);
            }
            return target;
        }

        public void SetRuntimeValue(Activity activity, object value)
        {
            object target = Source(activity);
            string[] parts = Path.Split('.');
            for (int i = 0; i < parts.Length - 1; i++)
            {
                MemberInfo m = Member(target.GetType(), parts[i]);
                target = m is PropertyInfo ? ((PropertyInfo)m).GetValue(target, null) : ((FieldInfo)m).GetValue(target);
            }
            MemberInfo last = Member(target.GetType(), parts[parts.Length - 1]);
            if (last is PropertyInfo) ((PropertyInfo)last).SetValue(target, value, null); else ((FieldInfo)last).SetValue(target, value);
        }

        static MemberInfo Member(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            for (Type t = type; t != null; t = t.BaseType)
            {
                MemberInfo m = (MemberInfo)t.GetProperty(name, flags | BindingFlags.DeclaredOnly) ?? t.GetField(name, flags | BindingFlags.DeclaredOnly);
                if (m != null) return m;
            }
            throw new InvalidOperationException("ActivityBind: no member '" + name + "' on " + type.Name + ".");
        }
    }

    public abstract class DependencyObject : Component
    {
        readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        internal Dictionary<DependencyProperty, object> Values { get { return values; } }

        public object GetValue(DependencyProperty dependencyProperty)
        {
            object value = GetValueBase(dependencyProperty);
            ActivityBind bind = value as ActivityBind;
            if (bind == null) return value;
            // A binding is resolved only while the workflow runs; before that (validation, design)
            // the property reads as its default.
            Activity owner = BindOwner;
            return owner != null && owner.Executor != null ? bind.GetRuntimeValue(owner) : dependencyProperty.DefaultMetadata.DefaultValue;
        }

        public object GetValueBase(DependencyProperty dependencyProperty)
        {
            if (dependencyProperty == null) throw new ArgumentNullException("dependencyProperty");
            object value;
            return values.TryGetValue(dependencyProperty, out value) ? value : dependencyProperty.DefaultMetadata.DefaultValue;
        }

        public void SetValue(DependencyProperty dependencyProperty, object value)
        {
            if (dependencyProperty == null) throw new ArgumentNullException("dependencyProperty");
            object current;
            ActivityBind bind;
            if (values.TryGetValue(dependencyProperty, out current) && (bind = current as ActivityBind) != null && !(value is ActivityBind))
                bind.SetRuntimeValue(BindOwner, value);
            else
                values[dependencyProperty] = value;
        }

        public void SetBinding(DependencyProperty dependencyProperty, ActivityBind bind) { values[dependencyProperty] = bind; }
        public ActivityBind GetBinding(DependencyProperty dependencyProperty) { return GetValueBase(dependencyProperty) as ActivityBind; }
        public bool RemoveProperty(DependencyProperty dependencyProperty) { return values.Remove(dependencyProperty); }

        public void AddHandler(DependencyProperty dependencyEvent, object value)
        {
            values[dependencyEvent] = Delegate.Combine(GetValueBase(dependencyEvent) as Delegate, (Delegate)value);
        }
        public void RemoveHandler(DependencyProperty dependencyEvent, object value)
        {
            values[dependencyEvent] = Delegate.Remove(GetValueBase(dependencyEvent) as Delegate, (Delegate)value);
        }
        protected internal T[] GetInvocationList<T>(DependencyProperty dependencyEvent)
        {
            Delegate d = GetValueBase(dependencyEvent) as Delegate;
            if (d == null) return new T[0];
            var list = d.GetInvocationList();
            var result = new T[list.Length];
            for (int i = 0; i < list.Length; i++) result[i] = (T)(object)list[i];
            return result;
        }

        internal virtual Activity BindOwner { get { return null; } }

        public new bool DesignMode { get { return base.DesignMode; } }
    }
}
