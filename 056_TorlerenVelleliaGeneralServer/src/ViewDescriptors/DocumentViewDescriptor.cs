/*
 * A serializable view of a document that adds the page URL and whether the session id is appended
 * to the base view's module, name, display name, view type and display order; both are set once at
 * construction.
 */
using System;
using Torleren.Vellelia.Framework;
using Torleren.Vellelia.General.Common;

namespace Torleren.Vellelia.General.Server.ViewDescriptors
{
	/// <summary>
	/// A view of a document: the page at its URL.
	/// </summary>
	[Serializable]
	public class DocumentViewDescriptor : ViewDescriptor
	{
		public DocumentViewDescriptor(ModuleDescriptor module, string name, Torleren.Common.Globalization.StringSet displayName, string url, string viewType,
			int displayOrder, bool appendSessionId)
			: base(module, name, displayName, viewType, displayOrder)
		{
			Url = url;
			AppendSessionId = appendSessionId;
		}

		public string Url { get; private set; }
		public bool AppendSessionId { get; private set; }
	}
}
