// Stand-in wire format shared by the Valvizo network client stand-in and its relay (the outside
// library and its server are not available): one line per packet, words separated by single
// spaces, every word escaped with Uri.EscapeDataString so it holds no space or line break.
#nullable disable
using System;
using System.Text;

namespace Valvizo
{
    internal static class Wire
    {
        // Client to relay:  LOGIN name | PLAY | MSG to text | PING stamp | LOGOUT
        // Relay to client:  LOGIN_OK | LOGIN_FAIL reason | LOBBY master player... | MSG from text
        //                   | PONG stamp | LEFT name
        public const string Login = "LOGIN";
        public const string LoginOk = "LOGIN_OK";
        public const string LoginFail = "LOGIN_FAIL";
        public const string Play = "PLAY";
        public const string Lobby = "LOBBY";
        public const string Msg = "MSG";
        public const string PingOp = "PING";
        public const string Pong = "PONG";
        public const string Left = "LEFT";
        public const string Logout = "LOGOUT";

        /// <summary>Builds one packet line (with its trailing newline) as UTF-8 bytes.</summary>
        public static byte[] Encode(params string[] words)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < words.Length; i++)
            {
                if (i > 0) sb.Append(' ');
                sb.Append(Uri.EscapeDataString(words[i] ?? ""));
            }
            sb.Append('\n');
            return Encoding.UTF8.GetBytes(sb.ToString());
        }

        /// <summary>Splits one received line into its unescaped words; word 0 is the operation.</summary>
        public static string[] Decode(string line)
        {
            string[] words = line.TrimEnd('\r').Split(' ');
            for (int i = 0; i < words.Length; i++)
            {
                words[i] = Uri.UnescapeDataString(words[i]);
            }
            return words;
        }

        /// <summary>Word i of a packet, or "" when the packet is shorter.</summary>
        public static string Arg(string[] words, int i)
        {
            return i < words.Length ? words[i] : "";
        }
    }
}
