namespace Torleren.Vellelia.Framework
{
	/// <summary>
	/// Who makes a change to the project: a user, or the system itself.
	/// </summary>
	public enum ChangeContext
	{
		User,
		System,
		SystemUpdate,
		Internal
	}
}
