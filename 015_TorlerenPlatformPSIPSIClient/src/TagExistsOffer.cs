/*
 * Binds a TagExistsReplyMessage to an ISession via PSIMessageWrapper; being internal and sealed,
 * it is visible only in this assembly and cannot be subclassed.
 */
using Torleren.Platform.Net.Session;
using Torleren.Platform.PSI.Messages.V1;

namespace Torleren.Platform.PSI.PSIClient
{
    internal sealed class TagExistsOffer :
        PSIMessageWrapper<TagExistsReplyMessage>
    {
        public TagExistsOffer(ISession session, TagExistsReplyMessage message)
            : base(session, message)
        {
        }
    }
}
