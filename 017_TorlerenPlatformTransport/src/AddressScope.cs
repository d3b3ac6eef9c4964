/*
 * Three choices of address scope: global only, link-local only, or both.
 */
namespace Torleren.Platform.Transport
{
	public enum AddressScope
	{
		GlobalScope_Only,
		LinkLocalScope_Only,
		Global_LinkLocalScope
	}
}
