/*
 * Holds a result flag, a PayloadDataType opcode and payload bytes together. The enum's values
 * match WebSocket frame opcodes, with Unknown (-1) lying outside that range.
 */
using System.Net.Security;
using System.Net.Sockets;

namespace BrineNo
{
    enum PayloadDataType
    {
        Unknown = -1,
        Continuation = 0,
        Text = 1,
        Binary = 2,
        ConnectionClose = 8,
        Ping = 9,
        Pong = 10
    }

    class ReadSocketType
    {
        public bool IsResult { get; set; }

        public PayloadDataType Opcode { get; set; }

        public byte[] PayloadData { get; set; }

        public ReadSocketType(bool result, PayloadDataType opcode, byte[] payloaddata)
        {
            IsResult = result;

            Opcode = opcode;

            PayloadData = payloaddata;
        }
    }
}
