namespace Torleren.Security.Authorization
{
	/// <summary>
	/// An object whose operations are authorized within a scope of its own.
	/// </summary>
	public interface ISecurableObject
	{
		/// <summary>
		/// Gets the scope that authorizations of the object are checked in.
		/// </summary>
		string Scope { get; }
	}
}
