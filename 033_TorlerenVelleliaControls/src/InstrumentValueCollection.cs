using System;
using System.ComponentModel;

namespace Torleren.Vellelia.Controls
{
  /// <summary>
  /// A collection for InstrumentValue items.
  /// </summary>
  [Editor(typeof(InstrumentValueCollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
  public class InstrumentValueCollection : System.Collections.CollectionBase
  {
    /// <summary>
    /// Gets or sets the element at the specified index.
    /// </summary>
    public InstrumentValue this[int index]
    {
      // Items are not sorted; they keep insertion order.
      get { return List[index] as InstrumentValue; }
      set { List[index] = value; }
    }

    /// <summary>
    /// Adds an instance of InstrumentValue class to the collection.
    /// </summary>
    /// <param name="value">The value added to the collection.</param>
    public int Add(InstrumentValue value)
    {
      return List.Add(value);
    }
    /// <summary>
    /// Performs additional custom processes when validating a value.
    /// </summary>
    /// <param name="value">The value to perform additional custom processes on.</param>
    protected override void OnValidate(Object value)
    {
      // Null and items of other types are rejected, so the indexer's cast never yields null for a
      // stored item.
      if (value == null)
        throw new System.ArgumentNullException("value", "No InstrumentValue added");
      if (!(value is InstrumentValue ))
        throw new System.ArgumentException("Not an InstrumentValue", "value");
    }
  }
}
