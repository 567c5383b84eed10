/*
 * Publishes events for each send attempt and each response received.
 */
using System;

namespace Add.Common.Types
{
    public interface IInteractionInfoProvider
    {
        event EventHandler<SendAttemptEventArgs> SendAttempt;
        event EventHandler<ResponseEventArgs> Response;
    }
}
