using System;

using Torleren.Common;
using Torleren.Vellelia.Data;
using Torleren.Vellelia.Runtime.Data;
using Torleren.Vellelia.Runtime.Data.Samples;
using Torleren.Vellelia.Runtime.Data.Streams;

namespace Torleren.Vellelia.Runtime.Remoting
{
	/// <summary>
	/// The item data server provides remote clients with item related data services.
	/// </summary>
	public interface IServerItemData
	{
		#region --- Item Binary Properties ---

		/// <summary>
		/// Reads the named binary property for the specified vellelia item.
		/// </summary>
		/// <param name="itemID">Unique ID of an vellelia item.</param>
		/// <param name="propertyName">Fully qualified name of the named binary property.</param>
		/// <returns>Value of a named vellelia property for the named binary property.</returns>
		byte [] ReadBinaryProperty(Guid itemID, string propertyName);

		/// <summary>
		/// Updates the value of the named binary property for the specified vellelia item.
		/// </summary>
		/// <param name="itemID">Unique ID of an vellelia item.</param>
		/// <param name="propertyName">Fully qualified name of the named binary property.</param>
		/// <param name="value">New value for the named binary property.</param>
		void UpdateBinaryProperty(Guid itemID, string propertyName, byte[] value);

		#endregion

		#region --- Item Runtime Properties ---

		/// <summary>
		/// It returns the current runtime property rows of the item as an array in a single call.
		/// </summary>
		PropertyRow[] ReadRuntimeProperties(Guid itemID);

		#endregion

		#region --- Item Historical Properties ---

		/// <summary>
		/// Reads the named historical property for the specified vellelia item.
		/// </summary>
		/// <param name="itemID">Unique ID of an vellelia item.</param>
		/// <param name="propertyName">Fully qualified name of the named historical property.</param>
		/// <returns>Stream of samples.</returns>
		ISampleStream ReadHistoricalProperty(Guid itemID, string propertyName);

		#endregion

		#region --- Item ---

		/// <summary>
		/// Gets the collection of child <see cref="Item"/> IDs for the specified <see cref="Item"/>.
		///
		/// Note: Only one level of children is returned.
		/// </summary>
		/// <param name="parentItemID">Unique ID of the parent <see cref="Item"/>.</param>
		/// <returns>Collection of child item IDs.</returns>
		Guid[] GetChildItemIDs(Guid parentItemID);

		/// <summary>
		/// Gets the ID of the parent <see cref="Item"/> for the specified child <see cref="Item"/>.
		/// </summary>
		/// <param name="childItemID">Unique ID of the child <see cref="Item"/>.</param>
		/// <returns>The parent item ID.</returns>
		/// <exception cref="Torleren.Common.ItemNotFoundException">Exception thrown when item is not found.</exception> 
		Guid GetParentItemID(Guid childItemID);

		/// <summary>
		/// Gets the names of the items with the specified itemIDs.
		/// </summary>
		/// <param name="itemIDs">The item IDs.</param>
		/// <returns>The item name as a string array.</returns>
		string[] GetItemNames(Guid[] itemIDs);

		#endregion

		#region --- Historical Sources ---

		/// <summary>
		/// Gets the historical properties of all items.
		/// </summary>
		/// <returns>The collection of <see cref="ItemPropertyKey"/> objects representing all the historical properties.</returns>
		ItemPropertyKey[] GetAllHistoricalProperties();

		/// <summary>
		/// Gets the historical properties of the specified item.
		/// </summary>
		/// <param name="itemID">ID of an item.</param>
		/// <returns>The collection of <see cref="ItemPropertyKey"/> objects representing the historical properties of the specified item.</returns>
		ItemPropertyKey[] GetHistoricalProperties(Guid itemID);

		/// <summary>
		/// Gets the history source properties of the specified output history property. 
		/// </summary>
		/// <param name="outputHistoricalProperty">History property the history sources are requested for.</param>
		/// <returns>The collection <see cref="ItemPropertyKey"/> objects representing the history sources of the specified output property.</returns>
		/// <remarks>
		/// A history source property may be a history output property.
		/// </remarks>
		ItemPropertyKey[] GetSourceHistoricalProperties(ItemPropertyKey outputHistoricalProperty);

		/// <summary>
		/// Gets the historical properties that use the specified history propertis as historical sources.
		/// </summary>
		/// <param name="sourceHistoricalProperty">History property that is the history source for the returned properties.</param>
		/// <returns>The collection <see cref="ItemPropertyKey"/> objects representing the historical properties that use the specified history property as the history source.</returns>
		/// <remarks>
		/// A history source property may be a history output property.
		/// </remarks>
		ItemPropertyKey[] GetOutputHistoricalProperties(ItemPropertyKey sourceHistoricalProperty);

		/// <summary>
		/// This and the following batch methods take an array of keys, so many properties are
		/// handled in one remote round trip.
		/// </summary>
		TimePeriod[] GetHistoricalPropertyPeriods(ItemPropertyKey[] historicalProperties);

		ISample[] GetHistoricalPropertyLastSamples(ItemPropertyKey[] historicalProperties);

		/// <summary>
		/// An overload follows that limits the segments to a given period.
		/// </summary>
		ISampleCollection[] GetHistoricalPropertySegments(ItemPropertyKey[] historicalProperties);

		/// <summary>
		/// The samples returned are restricted to the specified time period.
		/// </summary>
		ISampleCollection[] GetHistoricalPropertySegments(TimePeriod period, ItemPropertyKey[] historicalProperties);

		#endregion
	}
}
