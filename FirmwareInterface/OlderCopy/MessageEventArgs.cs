/*
 * Carries one received Message to MessageReceived handlers.
 */
using System;

namespace FirmwareInterface
{
    public class MessageEventArgs : EventArgs
    {
        public Message Message;

        public MessageEventArgs(Message m)
        {
            this.Message = m;
        }
    }
}
