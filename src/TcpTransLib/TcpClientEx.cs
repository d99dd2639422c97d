using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace TcpTransLib
{
    /// <summary>
    /// tcp client that receives in the background and raises an event for each chunk
    /// </summary>
    public class TcpClientEx
    {
        #region member variable
        public delegate void DisconnectedHandler(object sender);
        public delegate void DataReceivedHandler(object sender, byte[] data);

        public event DisconnectedHandler Disconnected;
        public event DataReceivedHandler DataReceived;

        private TcpClient client;
        private NetworkStream stream;
        #endregion

        #region Public function
        /// <summary>
        /// connect to ip:port
        /// </summary>
        public void Connect(string ip, int port)
        {
            client = new TcpClient();
            client.Connect(ip, port);
            stream = client.GetStream();
        }

        /// <summary>
        /// close the connection; the receive thread then ends
        /// </summary>
        public void Disconnect()
        {
            if (client != null)
            {
                client.Close();
            }
        }

        /// <summary>
        /// receive on a background thread: DataReceived for each chunk,
        /// Disconnected when the connection ends
        /// </summary>
        public void StartReceive()
        {
            // Captured now, so a later Connect that replaces the field does not switch this thread
            // to the new connection.
            NetworkStream receiving = stream;
            Thread receive = new Thread(() => Receive(receiving));
            // A background thread does not keep the process alive after the foreground threads
            // end.
            receive.IsBackground = true;
            receive.Start();
        }

        /// <summary>
        /// send all of data
        /// </summary>
        public void Send(byte[] data)
        {
            stream.Write(data, 0, data.Length);
        }
        #endregion

        #region Protected function
        private void Receive(NetworkStream receiving)
        {
            byte[] buffer = new byte[4096];
            try
            {
                int count;
                // Read gives 0 when the peer closes, which ends the loop and raises Disconnected.
                // Chunk boundaries need not match the peer's Send calls.
                while ((count = receiving.Read(buffer, 0, buffer.Length)) > 0)
                {
                    // A copy, since the next Read reuses buffer and a handler may keep the array.
                    byte[] chunk = new byte[count];
                    Array.Copy(buffer, chunk, count);
                    // Handlers run on this thread, and the next Read waits until they return.
                    DataReceived?.Invoke(this, chunk);
                }
            }
            catch (IOException)
            {
                // the connection was reset, or closed during the read
            }
            catch (ObjectDisposedException)
            {
                // the connection was closed before the read
            }
            Disconnected?.Invoke(this);
        }
        #endregion
    }
}
