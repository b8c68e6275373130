/*
 * Bundles a socket, its SslStream, a URI string and a byte buffer into one object, so ReadDelegate
 * callbacks and Send get all of the connection's state as one argument.
 */
using System;
using System.Net.Sockets;
using System.Net.Security;

namespace BrineNo
{
    class SocketCallback
    {
        public string Uri { get; set; }

        public byte[] Buffer { get; set; }      

        public Socket Socket { get; set; }

        public SslStream SslStream { get; set; }     

        public SocketCallback(Socket socket, SslStream sslStream, string uri, byte[] buffer)
        {
            Socket = socket;
            SslStream = sslStream;
            Uri = uri;
            Buffer = buffer;
        }
    }
}
