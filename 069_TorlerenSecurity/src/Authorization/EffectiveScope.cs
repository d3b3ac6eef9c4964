using System;

namespace Torleren.Security.Authorization
{
	/// <summary>
	/// The operations that the current user may perform within a scope.
	/// </summary>
	[Serializable]
	public class EffectiveScope
	{
		readonly string scope;
		readonly OperationCollection operations;

		public EffectiveScope(string scope, OperationCollection operations)
		{
			if (operations == null)
				throw new ArgumentNullException("operations");

			this.scope = scope;
			this.operations = operations;
		}

		/// <summary>
		/// Gets the scope.
		/// </summary>
		public string Scope
		{
			get { return scope; }
		}

		/// <summary>
		/// Gets the operations granted within the scope.
		/// </summary>
		public OperationCollection Operations
		{
			get { return operations; }
		}
	}
}
