using System;
using System.Collections.Generic;

namespace Torleren.PelnoVik.RuntimeConfiguration
{
    public partial class ScaleWrapper
    {
        private static readonly Dictionary<string, double[]> _defaultScales = new Dictionary<string, double[]>(StringComparer.InvariantCultureIgnoreCase)
        {
            { "Digital", new double[] { 0, 1 } },
            { "Byte", new double[] { byte.MinValue, byte.MaxValue } },
            { "Int", new double[] { short.MinValue, short.MaxValue } },
            { "BCD", new double[] { 0, 9999 } },
            { "Uint", new double[] { ushort.MinValue, ushort.MaxValue } },
            { "Long", new double[] { int.MinValue, int.MaxValue } },
            { "LongBCD", new double[] { 0, 99999999 } },
            { "Ulong", new double[] { uint.MinValue, uint.MaxValue } },
            { "Real", new double[] { float.MinValue, float.MaxValue } },
            { "LongReal", new double[] { float.MinValue, float.MaxValue } },
        };

        /// <summary>
        /// The default slider scale of a tag data type is the range of values the type holds. Names
        /// are matched without regard to case; an unknown name (or String) leaves the range as it is.
        /// </summary>
        public void GetDefaultScale(string type, ref double min, ref double max)
        {
            double[] scale;
            if (type != null && _defaultScales.TryGetValue(type, out scale))
            {
                min = scale[0];
                max = scale[1];
            }
        }
    }
}
