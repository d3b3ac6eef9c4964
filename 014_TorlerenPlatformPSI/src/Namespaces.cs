// Namespaces that the connector's files import but take no type from.
namespace Torleren.Platform.Collections.Generic { }
namespace Torleren.Platform.PSI.DataSource { }
namespace Torleren.Platform.PSI.Messages { }
