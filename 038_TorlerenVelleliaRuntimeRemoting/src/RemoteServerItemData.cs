/*
 * Forwards IServerItemData calls to the server-side object held by the RemoteObject base, looking
 * it up again on each call. Each forwarding method first calls CheckConnected and then makes the
 * remote call. It turns a SocketException or WebException into the exception returned by
 * ProcessConnectionError, tagged with the remote type's full name and the method name. Any other
 * exception reaches the caller unchanged. The single-key overloads near the top have no remote
 * logic of their own. They build an ItemPropertyKey where needed and route through the array-based
 * methods, so remote traffic and error handling live in one place per operation.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using Torleren.Vellelia.Data;
using Torleren.Vellelia.Runtime.Data;
using Torleren.Vellelia.Runtime.Data.Streams;
using Torleren.Vellelia.Runtime.Data.Samples;
using Torleren.Common;

namespace Torleren.Vellelia.Runtime.Remoting
{
	/// <summary>
	/// An implementation of <see cref="IServerItemData"/> that wraps the functionality provided on a
	/// remote implementation of <see cref="IServerItemData"/>.
	/// </summary>
	[SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
	public sealed class RemoteServerItemData : RemoteObject, IServerItemData
	{
		private IServerItemData serverItemData
		{
			// The cast is done on every access, so calls reach whatever RemoteServerObject holds
			// at that moment.
			get { return (IServerItemData)RemoteServerObject; }
		}

		#region IItemData Members
		#region Additional Overloads
		public ItemPropertyKey[] GetSourceHistoricalProperties(Guid itemID, string propertyName)
		{
			// Builds the key and hands off to the key-based overload, which does the connection
			// check and the remote call.
			return GetSourceHistoricalProperties(new ItemPropertyKey(itemID, propertyName));
		}

		public ItemPropertyKey[] GetOutputHistoricalProperties(Guid itemID, string propertyName)
		{
			return GetOutputHistoricalProperties(new ItemPropertyKey(itemID, propertyName));
		}

		public TimePeriod GetHistoricalPropertyPeriod(Guid itemID, string propertyName)
		{
			// The key goes in as a one-element params array, so element 0 of the returned periods
			// is the result for that key. For example, one key in gives a one-entry array, and
			// that entry is returned.
			return GetHistoricalPropertyPeriods(new ItemPropertyKey(itemID, propertyName))[0];
		}

		public TimePeriod GetHistoricalPropertyPeriod(ItemPropertyKey historicalProperty)
		{
			return GetHistoricalPropertyPeriods(historicalProperty)[0];
		}

		public ISample GetHistoricalPropertyLastSample(Guid itemID, string propertyName)
		{
			// Follows the same one-key pattern as the period overloads: the last-sample array is
			// indexed at 0 for the single key passed.
			return GetHistoricalPropertyLastSamples(new ItemPropertyKey(itemID, propertyName))[0];
		}

		public ISample GetHistoricalPropertyLastSample(ItemPropertyKey historicalProperty)
		{
			return GetHistoricalPropertyLastSamples(historicalProperty)[0];
		}

		public ISampleCollection GetHistoricalPropertySegment(Guid itemID, string propertyName)
		{
			// Asks for the segment through the array overload that takes no time period.
			return GetHistoricalPropertySegments(new ItemPropertyKey(itemID, propertyName))[0];
		}

		public ISampleCollection GetHistoricalPropertySegment(ItemPropertyKey historicalProperty)
		{
			return GetHistoricalPropertySegments(historicalProperty)[0];
		}

		public ISampleCollection GetHistoricalPropertySegment(TimePeriod period, Guid itemID, string propertyName)
		{
			// Passes the period together with the single key to the period overload; element 0 is
			// the segment for that key.
			return GetHistoricalPropertySegments(period, new ItemPropertyKey(itemID, propertyName))[0];
		}

		public ISampleCollection GetHistoricalPropertySegment(TimePeriod period, ItemPropertyKey historicalProperty)
		{
			return GetHistoricalPropertySegments(period, historicalProperty)[0];
		}
		#endregion
		#endregion

		#region IServerItemData Members

		public byte[] ReadBinaryProperty(Guid itemID, string propertyName)
		{
			// Called before the try block, so anything it raises is not converted by
			// ProcessConnectionError.
			CheckConnected();
			try
			{
				// Socket and web exceptions are the transport failures of the TCP and HTTP
				// channels, and they are the only exceptions converted here.
				return serverItemData.ReadBinaryProperty(itemID, propertyName);
			}
			catch (System.Net.Sockets.SocketException e)
			{
				// ProcessConnectionError returns an exception rather than throwing it, so this
				// throw is what leaves the method. serverItemData is read again here to name the
				// remote type.
				throw ProcessConnectionError(serverItemData.GetType().FullName, "ReadBinaryProperty", e);
			}
			catch (System.Net.WebException e)
			{
				throw ProcessConnectionError(serverItemData.GetType().FullName, "ReadBinaryProperty", e);
			}
		}

		public void UpdateBinaryProperty(Guid itemID, string propertyName, byte[] value)
		{
			CheckConnected();
			try
			{
				// Nothing is returned, so success shows only as the absence of an exception.
				serverItemData.UpdateBinaryProperty(itemID, propertyName, value);
			}
			catch (System.Net.Sockets.SocketException e)
			{
				throw ProcessConnectionError(serverItemData.GetType().FullName, "UpdateBinaryProperty", e);
			}
			catch (System.Net.WebException e)
			{
				throw ProcessConnectionError(serverItemData.GetType().FullName, "UpdateBinaryProperty", e);
			}
		}

        public PropertyRow[] ReadRuntimeProperties(Guid itemID)
        {
            CheckConnected();
            try
            {
                return serverItemData.ReadRuntimeProperties(itemID);
            }
            catch (System.Net.Sockets.SocketException e)
            {
                throw ProcessConnectionError(serverItemData.GetType().FullName, "ReadRuntimeProperties", e);
            }
            catch (System.Net.WebException e)
            {
                throw ProcessConnectionError(serverItemData.GetType().FullName, "ReadRuntimeProperties", e);
            }
        }

        public ISampleStream ReadHistoricalProperty(Guid itemID, string propertyName)
        {
            CheckConnected();
            try
            {
                // The stream comes straight from the remote call without a wrapper, so later reads
                // on it do not go through this class's connection check or error conversion.
                return serverItemData.ReadHistoricalProperty(itemID, propertyName);
            }
            catch (System.Net.Sockets.SocketException e)
            {
                throw ProcessConnectionError(serverItemData.GetType().FullName, "ReadHistoricalProperty", e);
            }
            catch (System.Net.WebException e)
            {
                throw ProcessConnectionError(serverItemData.GetType().FullName, "ReadHistoricalProperty", e);
            }
        }

		public Guid[] GetChildItemIDs(Guid parentItemID)
		{
			CheckConnected();
			try
			{
				return serverItemData.GetChildItemIDs(parentItemID);
			}
			catch (System.Net.Sockets.SocketException e)
			{
				throw ProcessConnectionError(serverItemData.GetType().FullName, "GetChildItemIDs", e);
			}
			catch (System.Net.WebException e)
			{
				throw ProcessConnectionError(serverItemData.GetType().FullName, "GetChildItemIDs", e);
			}
		}

        public Guid GetParentItemID(Guid childItemID)
        {
            CheckConnected();
            try
            {
                return serverItemData.GetParentItemID(childItemID);
            }
            catch (System.Net.Sockets.SocketException e)
            {
                throw ProcessConnectionError(serverItemData.GetType().FullName, "GetParentItemID", e);
            }
            catch (System.Net.WebException e)
            {
                throw ProcessConnectionError(serverItemData.GetType().FullName, "GetParentItemID", e);
            }
        }

		public string[] GetItemNames(params Guid[] itemIDs)
		{
			CheckConnected();
			try
			{
				// The params array is passed on unchanged, so a call with no IDs sends an empty
				// array.
				return serverItemData.GetItemNames(itemIDs);
			}
			catch (System.Net.Sockets.SocketException e)
			{
				throw ProcessConnectionError(serverItemData.GetType().FullName, "GetItemNames", e);
			}
			catch (System.Net.WebException e)
			{
				throw ProcessConnectionError(serverItemData.GetType().FullName, "GetItemNames", e);
			}
		}

		public ItemPropertyKey[] GetAllHistoricalProperties()
		{
			CheckConnected();
			try
			{
				return serverItemData.GetAllHistoricalProperties();
			}
			catch (System.Net.Sockets.SocketException e)
			{
				throw ProcessConnectionError(serverItemData.GetType().FullName, "GetAllHistoricalProperties", e);
			}
			catch (System.Net.WebException e)
			{
				throw ProcessConnectionError(serverItemData.GetType().FullName, "GetAllHistoricalProperties", e);
			}
		}

		public ItemPropertyKey[] GetHistoricalProperties(Guid itemID)
		{
			CheckConnected();
			try
			{
				return serverItemData.GetHistoricalProperties(itemID);
			}
			catch (System.Net.Sockets.SocketException e)
			{
				throw ProcessConnectionError(serverItemData.GetType().FullName, "GetHistoricalProperties", e);
			}
			catch (System.Net.WebException e)
			{
				throw ProcessConnectionError(serverItemData.GetType().FullName, "GetHistoricalProperties", e);
			}
		}

		public ItemPropertyKey[] GetSourceHistoricalProperties(ItemPropertyKey outputHistoricalProperty)
		{
			CheckConnected();
			try
			{
				return serverItemData.GetSourceHistoricalProperties(outputHistoricalProperty);
			}
			catch (System.Net.Sockets.SocketException e)
			{
				throw ProcessConnectionError(serverItemData.GetType().FullName, "GetSourceHistoricalProperties", e);
			}
			catch (System.Net.WebException e)
			{
				throw ProcessConnectionError(serverItemData.GetType().FullName, "GetSourceHistoricalProperties", e);
			}
		}

		public ItemPropertyKey[] GetOutputHistoricalProperties(ItemPropertyKey sourceHistoricalProperty)
		{
			CheckConnected();
			try
			{
				return serverItemData.GetOutputHistoricalProperties(sourceHistoricalProperty);
			}
			catch (System.Net.Sockets.SocketException e)
			{
				throw ProcessConnectionError(serverItemData.GetType().FullName, "GetOutputHistoricalProperties", e);
			}
			catch (System.Net.WebException e)
			{
				throw ProcessConnectionError(serverItemData.GetType().FullName, "GetOutputHistoricalProperties", e);
			}
		}

		public TimePeriod[] GetHistoricalPropertyPeriods(params ItemPropertyKey[] historicalProperties)
		{
			CheckConnected();
			try
			{
				// The single-key GetHistoricalPropertyPeriod overloads above call this method, so
				// their remote errors are tagged with this method's name.
				return serverItemData.GetHistoricalPropertyPeriods(historicalProperties);
			}
			catch (System.Net.Sockets.SocketException e)
			{
				throw ProcessConnectionError(serverItemData.GetType().FullName, "GetHistoricalPropertyPeriods", e);
			}
			catch (System.Net.WebException e)
			{
				throw ProcessConnectionError(serverItemData.GetType().FullName, "GetHistoricalPropertyPeriods", e);
			}
		}

		public ISample[] GetHistoricalPropertyLastSamples(params ItemPropertyKey[] historicalProperties)
		{
			CheckConnected();
			try
			{
				return serverItemData.GetHistoricalPropertyLastSamples(historicalProperties);
			}
			catch (System.Net.Sockets.SocketException e)
			{
				throw ProcessConnectionError(serverItemData.GetType().FullName, "GetHistoricalPropertyLastSamples", e);
			}
			catch (System.Net.WebException e)
			{
				throw ProcessConnectionError(serverItemData.GetType().FullName, "GetHistoricalPropertyLastSamples", e);
			}
		}

		public ISampleCollection[] GetHistoricalPropertySegments(params ItemPropertyKey[] historicalProperties)
		{
			CheckConnected();
			try
			{
				return serverItemData.GetHistoricalPropertySegments(historicalProperties);
			}
			catch (System.Net.Sockets.SocketException e)
			{
				throw ProcessConnectionError(serverItemData.GetType().FullName, "GetHistoricalPropertySegments", e);
			}
			catch (System.Net.WebException e)
			{
				throw ProcessConnectionError(serverItemData.GetType().FullName, "GetHistoricalPropertySegments", e);
			}
		}

		public ISampleCollection[] GetHistoricalPropertySegments(TimePeriod period, params ItemPropertyKey[] historicalProperties)
		{
			CheckConnected();
			try
			{
				// Both segment overloads give "GetHistoricalPropertySegments" to
				// ProcessConnectionError, so the error does not say which overload failed.
				return serverItemData.GetHistoricalPropertySegments(period, historicalProperties);
			}
			catch (System.Net.Sockets.SocketException e)
			{
				throw ProcessConnectionError(serverItemData.GetType().FullName, "GetHistoricalPropertySegments", e);
			}
			catch (System.Net.WebException e)
			{
				throw ProcessConnectionError(serverItemData.GetType().FullName, "GetHistoricalPropertySegments", e);
			}
		}

		#endregion
	}
}
