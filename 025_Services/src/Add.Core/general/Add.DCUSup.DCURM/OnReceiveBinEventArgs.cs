/*
 * Carry the details of one received message, timeout or error to event handlers. Each of the five
 * EventArgs types holds the same message id, sender name, user data and comment, plus one payload
 * that differs by type: raw bytes, a CosemApdu or a one-byte error code, while the timeout type
 * has no payload. Every constructor copies its arguments into public, writable fields with no
 * checks, so null names, buffers or APDUs pass through as given.
 */
using System;
using SelraNix;

namespace Add.DCUSup.DCURM
{
    public class OnReceiveBinEventArgs : EventArgs
    {
        public int MsgId;
        public string SenderName;
        public int UserData;
        public byte[] Buffer;
        public string Comment;

        public OnReceiveBinEventArgs(int msgId, string senderName, int userData, byte[] buffer, string comment)
        {
            this.MsgId = msgId;
            this.SenderName = senderName;
            this.UserData = userData;
            // The array reference is stored, not its contents, so the caller and every handler
            // share one buffer.
            this.Buffer = buffer;
            this.Comment = comment;
        }
    }

    public class OnReceiveApduEventArgs : EventArgs
    {
        public int MsgId;
        public string SenderName;
        public int UserData;
        public CosemApdu Apdu;
        public string Comment;

        public OnReceiveApduEventArgs(int msgId, string senderName, int userData, CosemApdu apdu, string comment)
        {
            this.MsgId = msgId;
            this.SenderName = senderName;
            this.UserData = userData;
            this.Apdu = apdu;
            this.Comment = comment;
        }
    }

    /// <summary>
    /// This type has the same fields as OnReceiveApduEventArgs, and being a separate type it lets a
    /// handler tell the two cases apart by type alone.
    /// </summary>
    public class OnReceiveBroadcastEventArgs : EventArgs
    {
        public int MsgId;
        public string SenderName;
        public int UserData;
        public CosemApdu Apdu;
        public string Comment;

        public OnReceiveBroadcastEventArgs(int msgId, string senderName, int userData, CosemApdu apdu, string comment)
        {
            this.MsgId = msgId;
            this.SenderName = senderName;
            this.UserData = userData;
            this.Apdu = apdu;
            this.Comment = comment;
        }
    }

    public class OnTimeoutEventArgs : EventArgs
    {
        public int MsgId;
        public string SenderName;
        public int UserData;
        public string Comment;

        public OnTimeoutEventArgs(int msgId, string senderName, int userData, string comment)
        {
            this.MsgId = msgId;
            this.SenderName = senderName;
            this.UserData = userData;
            this.Comment = comment;
        }
    }

    public class OnErrorEventArgs : EventArgs
    {
        public int MsgId;
        public string SenderName;
        public int UserData;
        public byte ErrCode;
        public string Comment;

        public OnErrorEventArgs(int msgId, string senderName, int userData, byte errCode, string comment)
        {
            this.MsgId = msgId;
            this.SenderName = senderName;
            this.UserData = userData;
            this.ErrCode = errCode;
            this.Comment = comment;
        }
    }

}
