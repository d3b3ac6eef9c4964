/*
 * Binds a ResolveTagReplyMessage to an ISession through PSIMessageWrapper; the constructor
 * forwards both arguments unchanged and the class adds nothing else.
 */
using Torleren.Platform.Net.Session;
using Torleren.Platform.PSI.Messages.V1;

namespace Torleren.Platform.PSI.PSIClient
{
    internal sealed class TagResolveOffer :
        PSIMessageWrapper<ResolveTagReplyMessage>
    {
        public TagResolveOffer(ISession session, ResolveTagReplyMessage message)
            : base(session, message)
        {
        }
    }
}
