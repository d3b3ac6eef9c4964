namespace Torleren.Vellelia.Runtime.Remoting.Scripting
{
	/// <summary>
	/// Indicates the result of generating code.
	/// </summary>
	public enum CodeCompileResult
	{
		/// <summary>
		/// No compilation has been attempted.
		/// </summary>
		None = 0,

		/// <summary>
		/// The compilation failed.
		/// </summary>
		Failure = 1,

		/// <summary>
		/// The compilation was successful.
		/// </summary>
		Success = 2
	}
}
