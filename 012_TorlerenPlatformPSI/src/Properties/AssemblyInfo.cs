using System.Runtime.CompilerServices;

// PsiConnector reads the connector settings too.
[assembly: InternalsVisibleTo("Torleren.Platform.PSI.PSIConnector")]
