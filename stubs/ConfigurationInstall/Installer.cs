// Stand-in for System.Configuration.Install.Installer (System.Configuration.Install.dll) on Mono,
// whose Installer.Install does nothing, so no child installer ever runs. Compiled into the
// assembly that uses it; only the members that the product's installers call.
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace System.Configuration.Install
{
	public class Installer : Component
	{
		public InstallerCollection Installers { get; } = new InstallerCollection();

		/// <summary>
		/// Runs the install of every child installer, in the order they were added.
		/// </summary>
		public virtual void Install( IDictionary stateSaver )
		{
			foreach ( Installer installer in Installers )
				installer.Install( stateSaver );
		}
	}

	public class InstallerCollection : Collection<Installer>
	{
	}
}
