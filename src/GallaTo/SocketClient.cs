/*
 * A background thread connects, then reads newline-separated JSON and hands each parsed message to
 * the onMessageReceive subscribers. Send, from any thread, writes one line under a lock that the
 * thread also takes when it sets up and tears down the link. Connect must be called after
 * construction, and until the thread has connected, Send drops messages. When the peer closes the
 * link or an error occurs, Close clears the link and the thread reference, so a later Connect can
 * start again.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using LitJson;
using UnityEngine;

namespace GallaTo
{
    /// <summary>
    /// TCP link to the desktop client the editor runs beside (UserInfo.mmdClient). Messages are
    /// UTF-8 JSON texts, one per line, both ways. The host is the one in the app's host URL, or
    /// this machine when there is none. Constructing one makes it the Instance.
    /// </summary>
    public class SocketClient
    {
        public static SocketClient Instance { get; private set; }

        public delegate void MessageReceiveDelegate(JsonData msg);

        /// <summary>
        /// Raised on the receiving thread for every line that parses as JSON.
        /// </summary>
        public event MessageReceiveDelegate onMessageReceive;

        private string Host = "localhost";
        private int Port = 9898;

        private TcpClient client;
        private StreamWriter writer;
        private Thread receiveThread;
        /// <summary>
        /// Guards client and writer, which the receiving thread sets and clears while callers of
        /// Send read them.
        /// </summary>
        private readonly object sendLock = new object();

        public SocketClient()
        {
            Instance = this;
            // An absolute URL with a host replaces localhost with that host; an empty, relative or
            // hostless URL keeps localhost.
            string hostUrl = Dranonor.BaseApp.Instance != null ? Dranonor.BaseApp.Instance.hostUrl : string.Empty;
            Uri uri;
            if (!string.IsNullOrEmpty(hostUrl) && Uri.TryCreate(hostUrl, UriKind.Absolute, out uri) && !string.IsNullOrEmpty(uri.Host))
            {
                Host = uri.Host;
            }
        }

        /// <summary>
        /// Connects in the background; Send before the link is up is dropped with a log line.
        /// </summary>
        public void Connect()
        {
            // Only one receiving thread runs at a time; Close clears this field, so Connect works
            // again once the link has ended.
            if (receiveThread != null)
            {
                return;
            }
            receiveThread = new Thread(Run);
            receiveThread.IsBackground = true;
            receiveThread.Name = "SocketClient";
            receiveThread.Start();
        }

        private void Run()
        {
            try
            {
                TcpClient c = new TcpClient();
                c.Connect(Host, Port);
                NetworkStream stream = c.GetStream();
                lock (sendLock)
                {
                    client = c;
                    // The writer is published under the lock only after Connect succeeds. The
                    // encoding writes no byte order mark ahead of the first line, and AutoFlush
                    // sends each Write at once.
                    writer = new StreamWriter(stream, new UTF8Encoding(false));
                    writer.AutoFlush = true;
                }
                Debug.Log("SocketClient connected to " + Host + ":" + Port);

                using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                {
                    string line;
                    // ReadLine returns null when the peer closes the stream, which ends the loop
                    // and reaches Close in finally.
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.Trim().Length == 0)
                        {
                            continue;
                        }
                        JsonData msg;
                        try
                        {
                            // A line that fails to parse is logged and skipped; the link stays
                            // open.
                            msg = JsonMapper.ToObject(line);
                        }
                        catch (Exception e)
                        {
                            Debug.LogWarning("SocketClient: not JSON: " + e.Message);
                            continue;
                        }
                        // The local copy keeps the handler from turning null between the check and
                        // the call. An exception from a handler reaches the outer catch and ends
                        // the link.
                        MessageReceiveDelegate handler = onMessageReceive;
                        if (handler != null)
                        {
                            handler(msg);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("SocketClient: " + e.Message);
            }
            finally
            {
                Close();
            }
        }

        public void Send(string jsonStr)
        {
            lock (sendLock)
            {
                if (writer == null)
                {
                    Debug.LogWarning("SocketClient: not connected, message dropped");
                    return;
                }
                try
                {
                    // Line breaks are flattened so that one message stays one line. For example,
                    // "{\r\n\"a\":1\n}" is sent as "{ \"a\":1 }" followed by the terminating
                    // newline.
                    writer.Write(jsonStr.Replace("\r", string.Empty).Replace("\n", " "));
                    writer.Write('\n');
                }
                catch (Exception e)
                {
                    // A failed write is only logged; the link is left to the receiving thread to
                    // close.
                    Debug.LogWarning("SocketClient: send failed: " + e.Message);
                }
            }
        }

        private void Close()
        {
            // Clearing writer under the lock makes later Sends drop their messages instead of
            // writing to a closed stream.
            lock (sendLock)
            {
                if (client != null)
                {
                    client.Close();
                }
                client = null;
                writer = null;
            }
            receiveThread = null;
        }
    }
}
