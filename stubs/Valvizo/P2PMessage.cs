// Stand-in for Valvizo.Messages.P2PMessage from the Valvizo network client (outside library, not
// available): a working replacement written from its callers in src/.
#nullable disable

namespace Valvizo.Messages
{
    /// <summary>A text message relayed from another player; raised by Network.OnRelayMessage.</summary>
    public class P2PMessage
    {
        /// <summary>The text exactly as the sender passed it to Network.SendMessage.</summary>
        public string message;

        public P2PMessage() { }

        public P2PMessage(string message)
        {
            this.message = message;
        }
    }
}
