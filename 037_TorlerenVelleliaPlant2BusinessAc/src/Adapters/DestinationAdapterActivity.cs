using System.ComponentModel;

namespace Torleren.Vellelia.Plant2Business.Activities.Adapters
{
  /// <summary>
  /// Partially implemented activity class that is used as the base class for Destination-Adapters.
  /// </summary>
  [DesignerCategory("Code")]
  [DesignTimeVisible(false)]
  public class DestinationAdapterActivity : AdapterActivity
  {
    /// <summary>
    /// Constructor for the DestinationAdapterActivity
    /// </summary>
    public DestinationAdapterActivity()
    {
      // Sets the default Name. Derived constructors call their own InitializeComponent afterwards
      // and overwrite it.
      InitializeComponent();
    }

    [System.Diagnostics.DebuggerNonUserCode]
    private void InitializeComponent()
    {
      this.Name = "DestinationAdapter";
    }
  }
}
