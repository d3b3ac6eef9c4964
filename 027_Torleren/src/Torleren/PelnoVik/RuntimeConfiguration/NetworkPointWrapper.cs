/*
 * Holds a mutable pair of public string fields: a name and a network address.
 */
using System;

namespace Torleren.PelnoVik.RuntimeConfiguration
{
	public class NetworkPointWrapper
	{
		public String Name;
		public String NetworkAddress;
	}
}
