using System;
using System.Collections.ObjectModel;

namespace Torleren.Security.Authorization
{
	/// <summary>
	/// The names of the operations that can be authorized.
	/// </summary>
	[Serializable]
	public class OperationCollection : Collection<string>
	{
	}
}
