/*
 * Declares an empty public class holding one parameterless constructor.
 */
using System.CodeDom.Compiler;
using System.Resources;

namespace Torleren.Vellelia.Controls.Resources
{
    public class Babelfrog {
        /// <summary>
        /// Sets no state and takes no arguments.
        /// </summary>
        public Babelfrog() { }
    }
}
