namespace Torleren.Common.Gui.Hierarchical
{
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Collection of utility methods for managing ImageList instances.
    /// </summary>
    internal static class HierarchicalImageList
    {
        /// <summary>
        /// Method to add an icon from a key.
        /// </summary>
        /// <param name="imageList">The image list to add the icon to.</param>
        /// <param name="key">The key to find the icon.</param>
        /// <param name="imageProvider">The provider that supplies icon</param>
        /// <returns>True if icon was added or already exists in the image list, otherwise false.</returns>
        public static bool AddIconFromKey(ImageList imageList, string key, IHierarchicalImageProvider imageProvider)
        {
            // False means there was no key, list or provider. True is returned even when the
            // provider has no icon for the key.
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }

            if (imageList == null)
            {
                return false;
            }

            if (imageProvider == null)
            {
                return false;
            }

            // An icon already in the list is kept and the provider is not asked for it again.
            if (!imageList.Images.ContainsKey(key))
            {
                Icon icon = imageProvider.ResolveImage(key);
                if (icon != null)
                {
                    imageList.Images.Add(key, icon);
                }
            }

            return true;
        }
    }
}
