namespace Torleren.Platform.PluginFramework
{
  /// <summary>
  /// This object holds all the configured information about any distinct service provider explorer object.
  ///  Dynamic configuration can use this to expose an object that adheres to this interface.
  /// </summary>
  internal class ExplorerImplementerDescriptor
  {
    /// <summary>
    /// Fields default to empty strings so a descriptor missing some configuration values holds
    /// empty strings rather than null.
    /// </summary>
    private string _name = string.Empty;
    private string _className = string.Empty;
    private string _assemblyName = string.Empty;
    private string _altAssemblyLocation = string.Empty;

    public ExplorerImplementerDescriptor()
    {
    }

    public ExplorerImplementerDescriptor(string name, string className, string assemblyName, string altAssemblyLocation)
    {
      _name = name;
      _className = className;
      _assemblyName = assemblyName;
      _altAssemblyLocation = altAssemblyLocation;
    }

    /// <summary>
    /// Properties are matched by name against configuration attributes and child elements, so
    /// renaming one changes which configuration key fills it.
    /// </summary>
    public string Name
    {
      get { return _name; }
      set { _name = value; }
    }

    public string ClassName
    {
      get { return _className; }
      set { _className = value; }
    }

    public string AssemblyName
    {
      get { return _assemblyName; }
      set { _assemblyName = value; }
    }

    public string AltAssemblyLocation
    {
      get { return _altAssemblyLocation; }
      set { _altAssemblyLocation = value; }
    }
  }
}
