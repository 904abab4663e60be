using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MelraVia.MT.Android
{
    /// <summary>
    /// Listens on port 13000 on loopback, where SendToServer connects.
    /// </summary>
    class TcpTest
    {
        IPAddress localAddress;
        int port = 13000;

        public TcpTest()
        {
            localAddress = IPAddress.Parse("127.0.0.1");
        }

        public void Test()
        {
            try
            {
                TcpListener tcpListener = new TcpListener(localAddress, port);
                tcpListener.Start();
                // Busy-polls Pending with no sleep and never exits, so Test blocks its calling
                // thread for good.
                while (true)
                {
                    if (tcpListener.Pending())
                    {
                        // One thread per accepted client, so a slow client does not hold up the
                        // accept loop.
                        Thread t = new Thread(new ClientWorking(tcpListener.AcceptTcpClient()).DoSomethingWithClient);
                        t.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("TcpTest.Test", ex.ToString());
                throw;
            }
        }

        public void SendToServer(string value)
        {
            Byte[] data = System.Text.Encoding.ASCII.GetBytes(value);
            try
            {
                // A new connection per message; disposing the client closes it, which ends the
                // reader's loop on the other side.
                using (TcpClient client = new TcpClient(localAddress.ToString(), port))
                {
                    // Get a client stream for reading and writing.
                    NetworkStream stream = client.GetStream();

                    // Send the message to the connected TcpServer.
                    stream.Write(data, 0, data.Length);
                }
            }
            catch (Exception e)
            {
                Log.Error("TcpTest.SentToServer", e.ToString());
            }
        }


    }

    class ClientWorking
    {
        private Stream ClientStream;
        TcpClient Client;

        public ClientWorking(TcpClient Client)
        {
            try
            {
                this.Client = Client;
                ClientStream = Client.GetStream();
            }
            catch (Exception ex)
            {
                Log.Error("ClientWorking.Constructor", ex.ToString());
                throw;
            }
        }

        public void DoSomethingWithClient()
        {
            Byte[] bytes = new Byte[256];
            string data = string.Empty;
            try
            {
                int i;

                // Loop to receive all the data sent by the client.
                while ((i = ClientStream.Read(bytes, 0, bytes.Length)) != 0)
                {
                    // Translate data bytes to an ASCII string.
                    // Process the data sent by the client.
                    data = Encoding.ASCII.GetString(bytes, 0, i).ToUpper();
                }
            }
            catch (Exception ex)
            {
                // A client that drops its connection ends this worker thread, not the app.
                Log.Error("ClientWorking.DoSomethingWithClient", ex.ToString());
            }
            finally
            {
                ClientStream.Close();
            }
        }
    }

}
