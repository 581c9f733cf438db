// Stand-in for the design program's IPC (Dial.Communication.Net): a client registered with its
// flags that asks for the clients holding a flag and sends messages to them. No design program runs
// here: its place is taken by one client, the outbox, which accepts luminaire data (AcceptULD) and
// writes each message delivered to it into a folder (the environment variable
// DIAL_COMMUNICATION_OUTBOX, else "DialCommunicationOutbox" under the temp folder). Requests sent
// without a destination are answered as the design program's licence service would answer a
// manufacturer it does not know: not valid, and no features.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Dial.Communication.Net.Interfaces;

namespace Dial.Communication.Net
{
    public delegate void CommunicateDelegate(Communicator communicator);

    public sealed class Framework : IDisposable
    {
        public const string OutboxVariable = "DIAL_COMMUNICATION_OUTBOX";
        public const string OutboxClientId = "Outbox";

        private static readonly string[] OutboxFlags = { FlagTypes.FlagTypes.AcceptULD };
        private bool _disposed;

        /// <summary>
        /// The stand-in registers the client at once; nothing is ever sent to it, as no other
        /// client runs, so messageReceived is never called.
        /// </summary>
        public Framework(string clientName, string clientSecureKey, List<string> flags, Action<Message> messageReceived, bool connect)
        {
            ClientName = clientName;
        }

        public string ClientName { get; }

        public static string OutboxFolder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable(OutboxVariable);
                return string.IsNullOrEmpty(folder) ? Path.Combine(Path.GetTempPath(), "DialCommunicationOutbox") : folder;
            }
        }

        public string[] GetClientIDsForFlag(string flag)
        {
            ThrowIfDisposed();
            return OutboxFlags.Contains(flag) ? new[] { OutboxClientId } : new string[0];
        }

        /// <summary>
        /// Runs the delegate; true when every message it sent was delivered.
        /// </summary>
        public bool Communicate(CommunicateDelegate communicateDelegate)
        {
            ThrowIfDisposed();
            var communicator = new Communicator(this);
            communicateDelegate(communicator);
            return !communicator.Failed;
        }

        public void Dispose() => _disposed = true;

        private void ThrowIfDisposed()
        {
            if (_disposed) throw new ObjectDisposedException(nameof(Framework));
        }

        internal string WriteToOutbox(Message message)
        {
            string folder = OutboxFolder;
            Directory.CreateDirectory(folder);
            string name = message.Type + "-" + DateTime.Now.ToString("yyyyMMdd-HHmmss-fff", CultureInfo.InvariantCulture) + "-" +
                          Guid.NewGuid().ToString("N").Substring(0, 8);

            var text = new StringBuilder();
            text.AppendLine("From: " + ClientName);
            text.AppendLine("Type: " + message.Type);
            foreach (MessagePart part in message.Parts)
            {
                if (part.DataType == DataType.Binary)
                {
                    // Each binary part goes into a file of its own, named after its key (ULD -> .uld).
                    string file = name + "." + part.Key.ToLowerInvariant();
                    System.IO.File.WriteAllBytes(Path.Combine(folder, file), (byte[])part.Value);
                    text.AppendLine(part.Key + ": " + ((byte[])part.Value).Length + " bytes in " + file);
                }
                else
                {
                    text.AppendLine(part.Key + ": " + Convert.ToString(part.Value, CultureInfo.InvariantCulture));
                }
            }

            string path = Path.Combine(folder, name + ".txt");
            System.IO.File.WriteAllText(path, text.ToString());
            return path;
        }
    }

    public sealed class Communicator
    {
        private readonly Framework _framework;

        internal Communicator(Framework framework) => _framework = framework;

        internal bool Failed { get; private set; }

        /// <summary>
        /// Only the outbox client exists; a message to any other destination is not delivered.
        /// </summary>
        public void Send(string destination, Message message, out bool delivered)
        {
            delivered = destination == Framework.OutboxClientId;
            if (delivered)
            {
                _framework.WriteToOutbox(message);
            }
            else
            {
                Failed = true;
            }
        }

        /// <summary>
        /// A request to the design program: a manufacturer is answered not valid and with no
        /// features; other messages get no reply.
        /// </summary>
        public void Send(Message message, out Message reply)
        {
            reply = null;
            string manufacturer = message.GetParts("ManufName").Select(p => p.String()).FirstOrDefault();
            if (manufacturer == null)
            {
                return;
            }

            if (message.Type == MessageTypes.ManufValidRequest)
            {
                reply = new Message(message.Type);
                reply.Add(new MessagePart("ManufName", DataType.String, manufacturer))
                     .Add(new MessagePart("Valid", DataType.Boolean, false));
            }
            else if (message.Type == MessageTypes.ManufFeaturesRequest)
            {
                reply = new Message(message.Type);
                reply.Add(new MessagePart("ManufName", DataType.String, manufacturer));
            }
        }
    }
}
