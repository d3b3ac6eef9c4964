using System;
using System.Globalization;

namespace Torleren.Common.Globalization
{
    /// <summary>
    /// The <see cref="DisplayLanguageInfo"/> structure provides information
    /// about a display language.
    /// </summary>
    [Serializable]
    public struct DisplayLanguageInfo
    {
        /// <summary>
        /// Built once from the invariant culture and shared by every InvariantDisplayLanguage call.
        /// </summary>
        static readonly DisplayLanguageInfo invariantDisplayLanguage = new DisplayLanguageInfo(CultureInfo.InvariantCulture);

        /// <summary>
        /// Initialises a new instance of the <see cref="DisplayLanguageInfo"/> class.
        /// </summary>
        /// <param name="uiCulture">A <see cref="CultureInfo"/> object.</param>
        public DisplayLanguageInfo(CultureInfo uiCulture)
            : this()
        {
            ArgumentCheck.IsNotNull(uiCulture, "uiCulture");
            Culture = uiCulture;
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="DisplayLanguageInfo"/> class.
        /// </summary>
        /// <param name="uiCulture">The user interface culture name ("en-US").</param>
        public DisplayLanguageInfo(string uiCulture)
            : this()
        {
            ArgumentCheck.IsNotNull(uiCulture, "uiCulture");
            Culture = new CultureInfo(uiCulture);
        }

        /// <summary>
        /// Gets the underlying <see cref="CultureInfo"/> for this <see cref="DisplayLanguageInfo"/> object.
        /// </summary>
        /// <value>The <see cref="CultureInfo"/> that describes this <see cref="DisplayLanguageInfo"/> object.</value>
        public CultureInfo Culture { get; private set; }

        /// <summary>
        /// Gets the parent <see cref="DisplayLanguageInfo"/>.
        /// </summary>
        /// <value>The <see cref="DisplayLanguageInfo"/> instance that is the parent of this <see cref="DisplayLanguageInfo"/> instance.</value>
        public DisplayLanguageInfo Parent
        {
            // The invariant culture is its own parent, so walking Parent ends there. For example
            // "en-US" gives "en", then invariant, then invariant again.
            get { return new DisplayLanguageInfo(Culture.Parent); }
        }

        /// <summary>
        /// Gets the <see cref="DisplayLanguageInfo"/> that is culture-independent (invariant).
        /// </summary>
        /// <returns>A read-only <see cref="DisplayLanguageInfo"/> instance that is culture-independent (invariant).</returns>
        public static DisplayLanguageInfo InvariantDisplayLanguage
        {
            get { return invariantDisplayLanguage; }
        }

        /// <summary>
        /// Gets the object that represents the UI language of the current thread.
        /// </summary>
        /// <value>An object that represents the user interface language of the current thread.</value>
        public static DisplayLanguageInfo CurrentDisplayLanguage
        {
            // A new value on each call, reflecting the calling thread's UI culture at that moment.
            get { return new DisplayLanguageInfo(CultureInfo.CurrentUICulture); }
        }

        /// <summary>
        /// Determines whether the specified <see cref="Object"/> is equal to the current <see cref="DisplayLanguageInfo"/>.
        /// </summary>
        /// <param name="obj">The <see cref="Object"/> to compare with the current <see cref="DisplayLanguageInfo"/>.</param>
        /// <returns>
        /// <c>true</c> if the specified <see cref="Object"/> is equal to the current <see cref="DisplayLanguageInfo"/>;
        /// otherwise <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // A null or a boxed value of another type gives false.
            return (obj is DisplayLanguageInfo) && equals((DisplayLanguageInfo)obj);
        }

        /// <summary>
        /// Serves as a hash function for a particular type, suitable for use in hashing algorithms and data structures
        /// like a hash table.
        /// </summary>
        /// <returns>A hash code for the current <see cref="DisplayLanguageInfo"/>.</returns>
        public override int GetHashCode()
        {
            // Equal culture names always have equal LCIDs, so values that compare equal hash
            // alike. Different names sharing an LCID only collide.
            return Culture.LCID.GetHashCode();
        }

        /// <summary>
        /// Compares the this <see cref="DisplayLanguageInfo"/> with the specified <see cref="DisplayLanguageInfo"/>.
        /// </summary>
        /// <param name="infoA">The left hand side operand.</param>
        /// <param name="infoB">The right hand side operand.</param>
        /// <returns><c>true</c> if the two <see cref="DisplayLanguageInfo"/> are equal; otherwise <c>false</c>.</returns>
        public static bool operator ==(DisplayLanguageInfo infoA, DisplayLanguageInfo infoB)
        {
            return infoA.equals(infoB);
        }

        /// <summary>
        /// Compares this <see cref="DisplayLanguageInfo"/> with the specified <see cref="DisplayLanguageInfo"/>.
        /// </summary>
        /// <param name="infoA">The left hand side operand.</param>
        /// <param name="infoB">The right hand side operand.</param>
        /// <returns><c>true</c> if the two <see cref="DisplayLanguageInfo"/> are not equal; otherwise <c>false</c>.</returns>
        public static bool operator !=(DisplayLanguageInfo infoA, DisplayLanguageInfo infoB)
        {
            return !(infoA == infoB);
        }

        bool equals(DisplayLanguageInfo info)
        {
            // The comparison is by culture name, using ordinal comparison, so separate CultureInfo
            // objects with the same name are equal.
            return String.Equals(info.Culture.Name, Culture.Name);
        }
    }
}
