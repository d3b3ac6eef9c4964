using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Torleren.Common.Gui.Hierarchical
{
	/// <summary>
	/// Default image provider based on embedded resources.
	/// </summary>
	class CommonImageProvider : IHierarchicalImageProvider
	{
		private static IHierarchicalImageProvider _instance = null;

		private CommonImageProvider()
		{
		}

		/// <summary>
		/// Returns the singleton instance for this type.
		/// </summary>
		public static IHierarchicalImageProvider Instance
		{
			get
			{
				if (_instance == null)
				{
					// The lazy creation is not synchronised, so two threads reaching here at once
					// can each build an instance; the class holds no state, so either one works.
					_instance = new CommonImageProvider();
				}

				return _instance;
			}
		}

		#region IHierarchicalImageProvider Members

		/// <summary>
		/// Resolves the embedded icon with the specified key.
		/// </summary>
		/// <param name="imageKey">The key of the icon to resolve.</param>
		/// <returns>The icon, or null if no matching resource exists.</returns>
		public Icon ResolveImage(string imageKey)
		{
			Icon image = null;

			// Get the manifest file
			Assembly assembly = Assembly.GetExecutingAssembly();

			// The key is inserted as given, so it must match the embedded file name's case and
			// must not include the ".ico" extension.
			string name = string.Format(CultureInfo.InvariantCulture,
				"Torleren.Common.Gui.Resources.Icons.{0}.ico", imageKey);

			// GetManifestResourceStream returns null for an unknown name, and that is reported as
			// a null icon rather than an exception.
			using (Stream stream = assembly.GetManifestResourceStream(name))
			{
				if (stream != null)
				{
					// Asks for the 16x16 image in the .ico file, the size used for tree and menu
					// images.
					image = new Icon(stream, 16, 16);
				}
			}

			return image;
		}

		#endregion
	}
}
