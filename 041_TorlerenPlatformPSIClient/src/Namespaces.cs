// Namespaces that the client's files import but that hold none of the types they use.
namespace Torleren.Platform.PSI.Interfaces { }
namespace Torleren.Platform.PSI.Interfaces.TagBrowse { }
namespace Torleren.Platform.PSI.Contracts { }
namespace Torleren.Platform.PSI.Client.CsaBridge { }
