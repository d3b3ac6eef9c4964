using System.Workflow.Runtime;

namespace Torleren.Vellelia.Plant2Business.Activities.VelleliaActivities
{
	/// <summary>
	/// Service for user scope, like create session and release session.
	/// </summary>
	public interface IUserScopeService
	{
		/// <summary>
		/// Create an Vellelia session for the user.
		/// </summary>
		/// <param name="username">Vellelia username.</param>
		/// <param name="password">Vellelia password.</param>
		/// <returns>Session id for the created session.</returns>
		string CreateSession(string username, string password);

		/// <summary>
		/// Release user's session to the Vellelia.
		/// </summary>
		/// <param name="username">username.</param>
		/// <param name="session">session.</param>
		void ReleaseSession(string username, string session);
	}
}
