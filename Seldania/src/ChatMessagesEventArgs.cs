/*
 * Event arguments that hand a sequence of chat messages, set by whoever raises the event, to its
 * handlers.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Seldania
{
    public class ChatMessagesEventArgs : EventArgs
    {
        public IEnumerable<ChatMessage> Messages { get; set; }
    }
}
