/*
 * Reads assembly-level metadata attributes and checks whether an assembly shares this library's
 * public key token. Each static property looks up one attribute type on the assembly that called
 * it, through the shared private getAttribute search. It returns the attribute's text, or null
 * when the attribute is absent. GetAttribute offers the same search for any attribute type after
 * validating it. EnsureProductAssembly uses IsProductAssembly to throw when a method's declaring
 * assembly does not carry the same public key token.
 */
using System;
using System.Reflection;
using System.Security.Permissions;
using System.Runtime.CompilerServices;

namespace Torleren.Common
{
    /// <summary>
    /// Used to retrieve information from the AssemblyInfo file.
    /// </summary>
    public sealed class AssemblyInfoProvider
    {
        #region Private Constructors

        /// <summary>
        /// Prevents a default instance of the 
        /// <see cref="AssemblyInfoProvider"/> class from being created.
        /// </summary>
        private AssemblyInfoProvider() { }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the title.
        /// </summary>
        /// <value>The title.</value>
        public static string Title
        {
            // NoInlining keeps this getter as its own stack frame, so GetCallingAssembly reports
            // the assembly that read the property; if the getter were inlined, the caller's caller
            // could be reported instead. Each getter below relies on the same attribute.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // The cast cannot fail, because getAttribute returns only an attribute assignable
                // to the requested type, or null.
                AssemblyTitleAttribute attribute = (AssemblyTitleAttribute)getAttribute(
                    Assembly.GetCallingAssembly(),
                    typeof(AssemblyTitleAttribute));

                // Null means the calling assembly declares no title attribute; it is passed
                // through and not replaced with an empty string.
                if (attribute == null)
                {
                    return null;
                }

                return attribute.Title;
            }
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public static string Description
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                AssemblyDescriptionAttribute attribute = (AssemblyDescriptionAttribute)getAttribute(
                    Assembly.GetCallingAssembly(),
                    typeof(AssemblyDescriptionAttribute));

                if (attribute == null)
                {
                    return null;
                }

                return attribute.Description;
            }
        }

        /// <summary>
        /// Gets the configuration.
        /// </summary>
        /// <value>The configuration.</value>
        public static string Configuration
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                AssemblyConfigurationAttribute attribute = (AssemblyConfigurationAttribute)getAttribute(
                    Assembly.GetCallingAssembly(),
                    typeof(AssemblyConfigurationAttribute));

                if (attribute == null)
                {
                    return null;
                }

                return attribute.Configuration;
            }
        }

        /// <summary>
        /// Gets the company.
        /// </summary>
        /// <value>The company.</value>
        public static string Company
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                AssemblyCompanyAttribute attribute = (AssemblyCompanyAttribute)getAttribute(
                    Assembly.GetCallingAssembly(),
                    typeof(AssemblyCompanyAttribute));

                if (attribute == null)
                {
                    return null;
                }

                return attribute.Company;
            }
        }

        /// <summary>
        /// Gets the product.
        /// </summary>
        /// <value>The product.</value>
        public static string Product
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                AssemblyProductAttribute attribute = (AssemblyProductAttribute)getAttribute(
                    Assembly.GetCallingAssembly(),
                    typeof(AssemblyProductAttribute));

                if (attribute == null)
                {
                    return null;
                }

                return attribute.Product;
            }
        }

        /// <summary>
        /// Gets the copyright.
        /// </summary>
        /// <value>The copyright.</value>
        public static string Copyright
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                AssemblyCopyrightAttribute attribute = (AssemblyCopyrightAttribute)getAttribute(
                    Assembly.GetCallingAssembly(),
                    typeof(AssemblyCopyrightAttribute));

                if (attribute == null)
                {
                    return null;
                }

                return attribute.Copyright;
            }
        }

        /// <summary>
        /// Gets the trademark.
        /// </summary>
        /// <value>The trademark.</value>
        public static string Trademark
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                AssemblyTrademarkAttribute attribute = (AssemblyTrademarkAttribute)getAttribute(
                    Assembly.GetCallingAssembly(),
                    typeof(AssemblyTrademarkAttribute));

                if (attribute == null)
                {
                    return null;
                }

                return attribute.Trademark;
            }
        }

        /// <summary>
        /// Gets the culture.
        /// </summary>
        /// <value>The culture.</value>
        public static string Culture
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                AssemblyCultureAttribute attribute = (AssemblyCultureAttribute)getAttribute(
                    Assembly.GetCallingAssembly(),
                    typeof(AssemblyCultureAttribute));

                if (attribute == null)
                {
                    return null;
                }

                // Whatever string the attribute holds, including an empty one, is returned
                // unchanged.
                return attribute.Culture;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the first instance of the specified attribute type.
        /// </summary>
        /// <param name="attributeType">Type of the attribute.</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Attribute GetAttribute(Type attributeType)
        {
            // The argument checks run before the lookup, so a null type throws
            // ArgumentNullException.
            if (attributeType == null)
            {
                throw new ArgumentNullException("attributeType");
            }

            // Types that are not attributes are rejected: typeof(string) throws ArgumentException,
            // while typeof(AssemblyTitleAttribute) passes.
            if (typeof(Attribute).IsAssignableFrom(attributeType) == false)
            {
                throw new ArgumentException("Is not a valid Attribute Type", "attributeType");
            }

            // Searches the assembly that called GetAttribute; the NoInlining on this method keeps
            // that accurate.
            return getAttribute(Assembly.GetCallingAssembly(), attributeType);
        }

        /// <summary>
        /// Ensures that the specified method is from a product assembly.
        /// </summary>
        /// <param name="methodInfo">The method info.</param>
        /// <param name="format">The format.</param>
        /// <param name="args">The args.</param>
        public static void EnsureProductAssembly(MethodInfo methodInfo, string format, params object[] args)
        {
            // Both arguments are validated even when the assembly check would pass.
            ArgumentCheck.IsNotNull(methodInfo, "methodInfo");
            ArgumentCheck.IsNotNullOrEmpty(format, "format");
            
            // The assembly checked is the one holding the method's module, not the assembly
            // calling this method.
            if (!IsProductAssembly(methodInfo.Module.Assembly))
            {
                // The message is formatted only on failure; for example, the format "{0} is not
                // allowed" with the argument "Export" gives "Export is not allowed".
                string message = string.Format(format, args);

                throw new InvalidOperationException(message);
            }
        }        

        #endregion

        #region Internal Methods

		internal static bool IsProductAssembly(Assembly assembly)
		{
		    // A null assembly counts as not a product assembly instead of throwing.
		    if (assembly == null)
			{
				return false;
			}
			
			byte[] tokenA = assembly.GetName().GetPublicKeyToken();
			// Without a token there is nothing to compare, so the assembly is rejected.
			if (tokenA == null)
			{
				return false;
			}
			
			// The reference token belongs to the assembly that contains this class.
			byte[] tokenB = Assembly
				.GetExecutingAssembly()
				.GetName()
				.GetPublicKeyToken();
			
			// Tokens of different lengths can never match, and this check also keeps the loop
			// below from reading past the end of tokenA.
			if (tokenA.Length != tokenB.Length)
			{
				return false;
			}
				
			// Compares byte by byte and returns false at the first difference: two 8-byte tokens
			// that differ at index 3 stop at i = 3. Only a full match reaches true.
			for (int i = 0; i < tokenB.Length; i++)
			{
				if (tokenB[i] != tokenA[i])
				{
					return false;
				}
			}
			
			return true;
		}

        #endregion

        #region Private Methods

        /// <summary>
        /// Gets the first instance of the specified attribute type
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        /// <param name="attributeType">Type of the attribute.</param>
        /// <returns></returns>
        private static Attribute getAttribute(Assembly assembly, Type attributeType)
        {
            // Reads all custom attributes of the assembly and keeps the first one, in array order,
            // whose type is the requested type or derives from it.
            Object[] attributes = assembly.GetCustomAttributes(true);
            Attribute resultAttribute = null;

            for (int i = 0; i < attributes.Length; i++)
            {
                Attribute attribute = (Attribute)attributes[i];

                // IsAssignableFrom lets a subclass of the requested attribute type match as well.
                if (attributeType.IsAssignableFrom(attribute.GetType()))
                {
                    resultAttribute = attribute;
                    break;
                }
            }

            // Null when no attribute matched, which the property getters pass on as a null result.
            return resultAttribute;
        }

        #endregion  
    }
}
