using System;
using System.Net;
using System.Net.Sockets;

namespace MelraVia.MT.Shared
{
    public class ProcessCommunicator
    {
        private IPAddress localAddr;
        private TcpListener server;

        public ProcessCommunicator()
        {
            localAddr = IPAddress.Parse("127.0.0.1");
        }

        public bool ServerStarted
        {
            get
            {
                return server != null;
            }
        }

        public void StartServer()
        {
            server = null;
            // The field is set only once the listener has started, so a port in use leaves
            // ServerStarted false.
            TcpListener listener = new TcpListener(localAddr, 13000);
            listener.Start();
            server = listener;
        }

        /// <summary>
        /// StartServer must run first, because server is null until then.
        /// </summary>
        public string CheckServer()
        {
            string inValue = string.Empty;
            // Pending keeps this poll from blocking. With no waiting client, an empty string is
            // returned.
            if (server.Pending())
            {
                TcpClient client = server.AcceptTcpClient();
                Byte[] bytes = new Byte[256];
                String data = null;

                int i;

                NetworkStream stream = client.GetStream();

                // Reading stops only when the sender closes its connection, as SendToServer does
                // on leaving its using block. Each chunk of up to 256 bytes is appended.
                while ((i = stream.Read(bytes, 0, bytes.Length)) != 0)
                {
                    data = System.Text.Encoding.ASCII.GetString(bytes, 0, i);
                    inValue += data.ToUpper();
                }

                client.Close();
            }

            return inValue;
        }

        public void SendToServer(string value)
        {
            Byte[] data = System.Text.Encoding.ASCII.GetBytes(value);

            try
            {
                // Port 13000 must match the one StartServer listens on.
                using (TcpClient client = new TcpClient(localAddr.ToString(), 13000))
                {
                    NetworkStream stream = client.GetStream();
                    stream.Write(data, 0, data.Length);
                }
            }
            catch
            {
            }
        }
    }
}
