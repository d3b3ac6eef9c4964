/*
 * Identification outcome codes: zero is invalid, one is success, and the others name specific
 * failures.
 */
namespace Torleren.Platform.Transport
{
	public enum IdentifyResult
	{
		invalid = 0,
		success = 1,
		invalidData = 2,
		invalidLength = 3,
		invalidVersion = 4,
		disconnected = 5
	}
}
