using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SqlMiM.Common.Core
{
    /// <summary>
    /// Asks the SQL Server Browser services of the network which instances they serve.
    /// </summary>
    public static class SqlServerInfo
    {
        const int BrowserPort = 1434;
        const byte ClientBroadcastEx = 0x02;

        /// <summary>
        /// Broadcasts the browser request and gathers the answers given within a second, each the
        /// answering server's list of instances.
        /// </summary>
        public static List<string> Seek()
        {
            List<string> answers = new List<string>();
            using (UdpClient client = new UdpClient())
            {
                client.EnableBroadcast = true;
                client.Client.ReceiveTimeout = 1000;
                client.Send(new byte[] { ClientBroadcastEx }, 1, new IPEndPoint(IPAddress.Broadcast, BrowserPort));
                try
                {
                    while (true)
                    {
                        IPEndPoint sender = null;
                        byte[] answer = client.Receive(ref sender);
                        // SVR_RESP: one byte 0x05, the length on two bytes, then the text.
                        if (answer.Length > 3)
                            answers.Add(Encoding.ASCII.GetString(answer, 3, answer.Length - 3));
                    }
                }
                catch (SocketException)
                {
                    // The wait is over.
                }
            }
            return answers;
        }
    }
}
