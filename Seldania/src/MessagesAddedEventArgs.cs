/*
 * Carries only the messages a chat newly added in one call.
 */
using System;
using System.Collections.Generic;

namespace Seldania
{
    public class MessagesAddedEventArgs : EventArgs
    {
        public IEnumerable<ChatMessage> Messages { get; set; }
    }
}
