using System.IO;
using System.Text;
using System.Collections.Specialized;

using Torleren.Vellelia.Data;

namespace Torleren.Vellelia.Runtime.Remoting
{
	/// <summary>
	/// The project server provides remote clients with project services.
	/// </summary>
	public interface IServerProject
	{
		#region --- Runtime Services ---
		/// <summary>
		/// Notifies the server project that it should start all project subsystems.
		/// </summary>
		/// <param name="runContext">Run criteria that should be used when
		/// the server project runs items that can run in different contexts.</param>
		void Start(RunContext runContext);

		/// <summary>
		/// Notifies the server project that it should stop all project subsystems.
		/// </summary>
		/// <param name="runContext">Run criteria that should be used when
		/// the server project runs items that can run in different contexts.</param>
		void Stop(RunContext runContext);
		#endregion

		#region --- Scripting Services ---
		/// <summary>
		/// Generates code that will be completed with the script supplied by users and then 
		/// validated against those inputs.
		/// </summary>
		/// <remarks>
		/// This method may be time consuming to execute and it is called from a separate worker 
		/// thread on the client.
		/// </remarks>
		/// <para>
		/// Returns CodeCompileResults with code errors (if any) or warnings. It is possible that
		/// there are no errors, but there are still warnings, which will be returned with this result.
		/// </para>
		Scripting.CodeCompileResults ValidateScript(Scripting.SourceFileCollection sourceFiles, string codeReferences);

		#endregion

		#region --- Project Service ---
		/// <summary>
		/// This pair is a generic name/value accessor for project properties, so values are untyped
		/// objects.
		/// </summary>
		object GetProperty(string propertyName);

		void SetProperty(string propertyName, object value);
		#endregion

		#region --- Import/Export ---

		/// <summary>
		/// Backs-up the project to a user defined stream.
		/// </summary>
		/// <param name="backupStream">User defined stream.</param>
		void Backup(Stream backupStream);

		/// <summary>
		/// Restores the project from the provided user supplied stream.
		/// </summary>
		/// <param name="restoreStream">User defined stream that contains the backed-up project data.</param>
		/// <param name="preservePersistedRuntimeProperties">Flag whether to preserve persisted runtime 
		/// property values in the backup file.</param>
		/// <param name="userSpecifiedUpgradeParameters">User supplied upgrade parameters.</param>
		global::Torleren.Common.UpgradeServices.UpgradeResults Restore(Stream restoreStream, bool preservePersistedRuntimeProperties, StringDictionary userSpecifiedUpgradeParameters);

		/// <summary>
		/// Exports the project to a user supplied stream.
		/// </summary>
		/// <param name="exportStream">User supplied stream.</param>
		/// <param name="encoding">The file encoding that will be used when exporting.</param>
		void Export(Stream exportStream, Encoding encoding);

		/// <summary>
		/// Imports the project from a user supplied stream.
		/// </summary>
		/// <param name="importStream">User supplied stream.</param>
		/// <param name="preservePersistedRuntimeProperties">Flag whether to preserve persisted runtime 
		/// property values in the import file.</param>
		/// <param name="userSpecifiedUpgradeParameters">User supplied upgrade parameters.</param>
		global::Torleren.Common.UpgradeServices.UpgradeResults Import(Stream importStream, bool preservePersistedRuntimeProperties, StringDictionary userSpecifiedUpgradeParameters);
		#endregion

		#region --- Security ---

		/// <summary>
		/// Gets the security service for the project.
		/// </summary>
		/// <value>The security service.</value>
		ISecurity GetSecurity();

		#endregion
	}
}
