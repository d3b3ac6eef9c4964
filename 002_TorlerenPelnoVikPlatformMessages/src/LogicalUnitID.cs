using System;

namespace Torleren.PelnoVik.PlatformMessages
{
    /// <summary>
    /// Four bytes on the wire: NetworkNumber then Priority, each Int16.
    /// </summary>
    public struct LogicalUnitID
    {
		/// <summary>
		/// The number of the network being used.
		/// </summary>
		public	Int16	NetworkNumber;
        
		/// <summary>
		/// The priority of this LogicalUnit.
		/// </summary>
		public	Int16	Priority;
	}
}
