/*
 * Three choices of address family: IPv4 only, IPv6 only, or both.
 */
namespace Torleren.Platform.Transport
{
	public enum AddressType
	{
		IPv4Address_Only,
		IPv6Address_Only,
		IPv4_IPv6_Addresses
	}
}
