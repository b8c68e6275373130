/*
 * Defines the socket service contract: Start takes read and stop callbacks, Send writes bytes to a
 * SocketCallback's connection, and GetFrameFromString builds a frame, Text by default.
 */
using System.Net.Sockets;

namespace BrineNo
{
    delegate void ReadDelegate(SocketCallback socketCallback);

    delegate void StopDelegate();

    interface WebModInterface
    {
        bool IsService();

        void Stop();

        bool Start(string ip, int port, ReadDelegate callbackFunc, StopDelegate callbackStop);

        void Send(SocketCallback socketCallback, byte[] sendData);

        byte[] GetFrameFromString(string Message, PayloadDataType Opcode = PayloadDataType.Text);

    }

}
