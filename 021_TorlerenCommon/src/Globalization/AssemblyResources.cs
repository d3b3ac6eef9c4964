using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;

namespace Torleren.Common.Globalization
{
    /// <summary>
    /// Gives each assembly its own localized strings and icons. The strings of an assembly are read
    /// from its embedded resources named "&lt;namespace&gt;.Strings.resources", where the namespace is
    /// the one its <see cref="ResourceNamespaceAttribute"/> names, or else the assembly's name. Icons
    /// are embedded resources whose name ends with the icon's file name. A key without a string is
    /// returned as it is.
    /// </summary>
    public static class AssemblyResources
    {
        private static readonly object syncRoot = new object();
        private static readonly Dictionary<Assembly, ResourceManager> managers = new Dictionary<Assembly, ResourceManager>();

        /// <summary>
        /// Gets the calling assembly's string for the key in the current UI culture.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetString(string key)
        {
            return getString(Assembly.GetCallingAssembly(), key, Culture.Instance.CurrentUICulture);
        }

        /// <summary>
        /// Gets the calling assembly's string for the key in the current UI culture, formatted with
        /// the arguments.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetString(string key, params object[] args)
        {
            CultureInfo culture = Culture.Instance.CurrentUICulture;
            return String.Format(culture, getString(Assembly.GetCallingAssembly(), key, culture), args);
        }

        /// <summary>
        /// Gets the assembly's string for the key in the current UI culture.
        /// </summary>
        public static string GetString(Assembly assembly, string key)
        {
            return getString(assembly, key, Culture.Instance.CurrentUICulture);
        }

        /// <summary>
        /// Gets the calling assembly's string for the key in each of the languages.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static StringSet GetStringSet(string key, params DisplayLanguageInfo[] languages)
        {
            Assembly assembly = Assembly.GetCallingAssembly();
            StringSet set = new StringSet(languages);
            foreach (DisplayLanguageInfo language in set.DisplayLanguages)
            {
                set.Resources[language] = getString(assembly, key, language.Culture);
            }
            return set;
        }

        /// <summary>
        /// Gets the bytes of the calling assembly's icon of the given file name, or null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] GetIconBytes(string name)
        {
            return GetIconBytes(Assembly.GetCallingAssembly(), name);
        }

        /// <summary>
        /// Gets the bytes of the assembly's icon of the given file name, or null.
        /// </summary>
        public static byte[] GetIconBytes(Assembly assembly, string name)
        {
            ArgumentCheck.IsNotNull(assembly, "assembly");
            ArgumentCheck.IsNotNullOrEmpty(name, "name");
            foreach (string resourceName in assembly.GetManifestResourceNames())
            {
                if (resourceName.Equals(name, StringComparison.OrdinalIgnoreCase)
                    || resourceName.EndsWith("." + name, StringComparison.OrdinalIgnoreCase))
                {
                    using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                    using (MemoryStream bytes = new MemoryStream())
                    {
                        stream.CopyTo(bytes);
                        return bytes.ToArray();
                    }
                }
            }
            return null;
        }

        private static string getString(Assembly assembly, string key, CultureInfo culture)
        {
            ArgumentCheck.IsNotNullOrEmpty(key, "key");
            ResourceManager manager = getManager(assembly);
            string value = null;
            if (manager != null)
            {
                try
                {
                    value = manager.GetString(key, culture);
                }
                catch (MissingManifestResourceException)
                {
                }
            }
            return value ?? key;
        }

        private static ResourceManager getManager(Assembly assembly)
        {
            lock (syncRoot)
            {
                ResourceManager manager;
                if (!managers.TryGetValue(assembly, out manager))
                {
                    ResourceNamespaceAttribute[] attributes = (ResourceNamespaceAttribute[])assembly.GetCustomAttributes(typeof(ResourceNamespaceAttribute), false);
                    string baseName = (attributes.Length > 0 ? attributes[0].ResourceNamespace : assembly.GetName().Name) + ".Strings";
                    if (Array.IndexOf(assembly.GetManifestResourceNames(), baseName + ".resources") >= 0)
                    {
                        manager = new ResourceManager(baseName, assembly);
                    }
                    managers.Add(assembly, manager);
                }
                return manager;
            }
        }
    }
}
