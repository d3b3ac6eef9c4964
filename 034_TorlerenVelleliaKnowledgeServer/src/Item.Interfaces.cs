using Torleren.Vellelia.Data;
using Torleren.Vellelia.Framework;
using Torleren.Vellelia.General.Common;
using Torleren.Vellelia.General.Server;
using Torleren.Vellelia.Framework.ItemReplication;

namespace Torleren.Vellelia.Knowledge.Server
{
  /// <summary>
  /// Adds the calculation type and accumulator threshold to a field definition; the threshold is
  /// typed as object, so any kind of value can be stored.
  /// </summary>
  public interface IKnowledgeFieldDefinition : IFieldDefinition, IReplicableItem
  {
    FieldCalculationType CalculationType { get; set; }
    object AccumulatorThreshold { get; set; }
  }

  /// <summary>
  /// Interface to allow View Descriptor Provider Testing
  /// </summary>
  public interface IViewDescriptorProviderTest
  {
    /// <summary>
    /// Method to call the HasStandardView, which is Protected.
    /// </summary>
    /// <param name="item">The item to get standard view</param>
    /// <returns>True if item has standard view, false if not</returns>
    bool hasStandardView(Item item);
  }

  /// <summary>
  /// Separates the ID field from all other fields.
  /// </summary>
  public enum KnowledgeFieldType
  {
    ID,
    Other
  }
}
