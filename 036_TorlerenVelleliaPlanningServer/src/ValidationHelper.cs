/*
 * Declares two small contracts: validating into a message descriptor passed by reference, and
 * getting or setting a destination variable.
 */
using Torleren.Vellelia.General.Common;
using Torleren.Vellelia.General.Common.Helper;
using Torleren.Vellelia.Framework.ItemSpecializations;

namespace Torleren.Vellelia.Planning.Server
{
	public interface IValidate
	{
		bool Validate(ref MessageDataDescriptor messageData);
	}

	public interface IDestination
	{
		VariableBase Destination { get; set; }
	}
}
