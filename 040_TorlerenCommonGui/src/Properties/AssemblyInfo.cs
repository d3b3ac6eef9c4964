using System.Runtime.CompilerServices;
using Torleren.Common.Globalization;

// AssemblyResources reads this assembly's strings from Resources/Strings.resx.
[assembly: ResourceNamespace("Torleren.Common.Gui.Resources")]
[assembly: InternalsVisibleTo("Torleren.Common.Gui.Tests")]
