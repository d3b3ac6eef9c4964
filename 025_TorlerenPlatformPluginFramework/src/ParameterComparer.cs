namespace Torleren.Platform.PluginFramework
{
  using System;
  using System.Diagnostics;

  /// <summary>
  /// Operator object which cab be easily replaced by a delegate.
  /// </summary>
  internal abstract class ParameterComparer
  {
    internal abstract bool Match(ServiceProviderDescriptor descriptor);
  }

  /// <summary>
  /// Operator object which cab be easily replaced by a delegate.
  /// </summary>
  internal sealed class ParameterNameComparer : ParameterComparer
  {
    private string name;

    [DebuggerNonUserCode]
    internal ParameterNameComparer(string name)
    {
      this.name = name;
    }

    [DebuggerNonUserCode]
    internal override bool Match(ServiceProviderDescriptor descriptor)
    {
      // Ordinal, case-sensitive comparison; throws if the name given to the constructor is null.
      return name.Equals(descriptor.ServiceName);
    }
  }

  /// <summary>
  /// Operator object which cab be easily replaced by a delegate.
  /// </summary>
  internal sealed class ParameterInterfaceTypeComparer<T> : ParameterComparer
    where T : IService
  {
    private Type type;
    private string typeName;

    [DebuggerNonUserCode]
    internal ParameterInterfaceTypeComparer()
    {
      type = typeof(T);
      typeName = typeof(T).ToString();
    }

    [DebuggerNonUserCode]
    internal override bool Match(ServiceProviderDescriptor descriptor)
    {
      // Compares with typeof(T).ToString(), the namespace-qualified name without assembly, so the
      // descriptor's Interface must use that exact form.
      return descriptor.Interface.Equals(typeName);
    }
  }
}
