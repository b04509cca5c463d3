using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net.Sockets;
using System.Threading;

/// <summary>
/// TCP client of the multiplayer server. Frames go both ways in the SocketMessage format: a varint
/// length, one flag byte, then the payload. Connecting and reading run on a background thread;
/// state, the connection events and the received messages wait here until the main thread (or the
/// emulator thread for INGAME messages) collects them.
/// </summary>
public class ConnectionManager
{
    private const int CONNECT_TIMEOUT_MS = 5000;
    /// <summary>
    /// Frames longer than this are taken as a broken stream and drop the connection.
    /// </summary>
    private const int MAX_FRAME_LENGTH = 16 * 1024 * 1024;

    private readonly object socketLock = new object();
    private readonly object eventLock = new object();
    private readonly object rcvLock = new object();

    private TcpClient client;
    private NetworkStream stream;
    private string host;
    private int port;
    /// <summary>
    /// Grows with every Connect, Reconnect and Disconnect, so a thread of an older connection can
    /// tell it no longer owns the socket and stays silent.
    /// </summary>
    private volatile int session;

    private volatile NetworkStatus _state = NetworkStatus.DISCONNECTED;
    private Queue<NetworkEvent> netEvents = new Queue<NetworkEvent>();
    /// <summary>
    /// True while the event at the head of netEvents has been read and not yet marked handled.
    /// </summary>
    private bool headRead;
    private List<SocketMessage> rcvMsgs = new List<SocketMessage>();
    private List<SocketMessage> rcvPhoenixMsgs = new List<SocketMessage>();

    public NetworkStatus state
    {
        get { return _state; }
    }

    /// <summary>
    /// The oldest connection event not yet handled, NONE when there is none. Setting NONE marks the
    /// event last read handled, so events raised within one frame come out one per frame, in order;
    /// one that arrived after the read (or after a Disconnect cleared the one read) stays queued.
    /// </summary>
    public NetworkEvent netEvent
    {
        get
        {
            lock (eventLock)
            {
                headRead = netEvents.Count > 0;
                return headRead ? netEvents.Peek() : NetworkEvent.NONE;
            }
        }
        set
        {
            lock (eventLock)
            {
                if (value == NetworkEvent.NONE)
                {
                    if (headRead && netEvents.Count > 0)
                    {
                        netEvents.Dequeue();
                    }
                    headRead = false;
                }
                else
                {
                    netEvents.Enqueue(value);
                }
            }
        }
    }

    public void Connect(string host, int port)
    {
        this.host = host;
        this.port = port;
        Open();
    }

    /// <summary>
    /// Opens the last host and port again. Without an earlier Connect it fails at once.
    /// </summary>
    public void Reconnect()
    {
        if (string.IsNullOrEmpty(host))
        {
            netEvent = NetworkEvent.CONNECTION_FAILED;
            return;
        }
        Open();
    }

    /// <summary>
    /// Closes the socket and drops whatever was received and not yet handled. CONNECTION_LOST is
    /// raised only when fireEvent is true.
    /// </summary>
    public void Disconnect(bool fireEvent)
    {
        lock (socketLock)
        {
            session++;
            CloseSocket();
            _state = NetworkStatus.DISCONNECTED;
        }
        lock (rcvLock)
        {
            rcvMsgs.Clear();
            rcvPhoenixMsgs.Clear();
        }
        lock (eventLock)
        {
            netEvents.Clear();
            headRead = false;
            if (fireEvent)
            {
                netEvents.Enqueue(NetworkEvent.CONNECTION_LOST);
            }
        }
    }

    /// <summary>
    /// Sends a message that has no payload.
    /// </summary>
    public void sendMessage(int groupId, int command)
    {
        Send(SocketMessage.ToArray(groupId, command));
    }

    /// <summary>
    /// Sends data serialized with MultiplayerManager's serializer. A payload over
    /// SocketMessage.COMPRESS_THRESHOLE bytes is sent gzip-compressed with the flag's bit 7 set.
    /// </summary>
    public void sendMessage<T>(int groupId, int command, T data)
    {
        Send(CompressIfLarge(SocketMessage.ToArray<T>(groupId, command, data)));
    }

    /// <summary>
    /// Messages of every group but INGAME received since the last call, for the main thread.
    /// </summary>
    public List<SocketMessage> getRcvMsgs()
    {
        return Drain(rcvMsgs);
    }

    /// <summary>
    /// INGAME messages (frames and game start) received since the last call. The emulator thread
    /// collects them through MultiplayerManager.PhoenixUpdate, next to the frame buffer they fill.
    /// </summary>
    public List<SocketMessage> getRcvPheonixMsgs()
    {
        return Drain(rcvPhoenixMsgs);
    }

    private List<SocketMessage> Drain(List<SocketMessage> queue)
    {
        lock (rcvLock)
        {
            List<SocketMessage> messages = new List<SocketMessage>(queue);
            queue.Clear();
            return messages;
        }
    }

    private void Open()
    {
        int id;
        lock (socketLock)
        {
            id = ++session;
            CloseSocket();
            _state = NetworkStatus.CONNECTING;
        }
        netEvent = NetworkEvent.CONNECTING;
        // A device without network fails at once, as its socket would.
        if (UnityEngine.Application.internetReachability == UnityEngine.NetworkReachability.NotReachable)
        {
            lock (socketLock)
            {
                if (id == session)
                {
                    _state = NetworkStatus.DISCONNECTED;
                }
            }
            netEvent = NetworkEvent.CONNECTION_FAILED;
            return;
        }
        string targetHost = host;
        int targetPort = port;
        Thread thread = new Thread(() => Run(id, targetHost, targetPort));
        thread.IsBackground = true;
        thread.Name = "ConnectionManager";
        thread.Start();
    }

    /// <summary>
    /// Connects, then reads frames until the stream ends or fails.
    /// </summary>
    private void Run(int id, string targetHost, int targetPort)
    {
        TcpClient newClient = new TcpClient();
        newClient.NoDelay = true;
        try
        {
            if (!newClient.ConnectAsync(targetHost, targetPort).Wait(CONNECT_TIMEOUT_MS))
            {
                throw new TimeoutException("connect to " + targetHost + ":" + targetPort + " timed out");
            }
        }
        catch (Exception e)
        {
            newClient.Close();
            PhoenixDebug.Log("MULTI", "Connection failed: " + e.Message);
            lock (socketLock)
            {
                if (id != session)
                {
                    return;
                }
                _state = NetworkStatus.DISCONNECTED;
            }
            netEvent = NetworkEvent.CONNECTION_FAILED;
            return;
        }

        NetworkStream newStream;
        lock (socketLock)
        {
            if (id != session)
            {
                newClient.Close();
                return;
            }
            client = newClient;
            stream = newStream = newClient.GetStream();
            _state = NetworkStatus.CONNECTED;
        }
        netEvent = NetworkEvent.CONNECTED;

        try
        {
            ReadLoop(id, newStream);
        }
        catch (Exception e)
        {
            PhoenixDebug.Log("MULTI", "Connection read ended: " + e.Message);
        }
        ConnectionLost(id);
    }

    private void ReadLoop(int id, NetworkStream input)
    {
        byte[] one = new byte[1];
        while (id == session)
        {
            int length = ReadVarint(input);
            if (length < 0)
            {
                return;
            }
            if (length > MAX_FRAME_LENGTH)
            {
                throw new IOException("frame of " + length + " bytes");
            }
            // A zero length carries no flag byte: it is group 0, command 0 without payload.
            int flag = 0;
            byte[] payload = null;
            if (length > 0)
            {
                if (!ReadFully(input, one, 1))
                {
                    return;
                }
                flag = one[0];
                if (length > 1)
                {
                    payload = new byte[length - 1];
                    if (!ReadFully(input, payload, payload.Length))
                    {
                        return;
                    }
                }
            }
            SocketMessage message = payload != null ? SocketMessage.decode(flag, payload) : SocketMessage.decode(flag);
            lock (rcvLock)
            {
                if (id != session)
                {
                    return;
                }
                if (message.groupId == MessageGroup.INGAME)
                {
                    rcvPhoenixMsgs.Add(message);
                }
                else
                {
                    rcvMsgs.Add(message);
                }
            }
        }
    }

    private void Send(byte[] frame)
    {
        int id;
        lock (socketLock)
        {
            if (stream == null || _state != NetworkStatus.CONNECTED)
            {
                PhoenixDebug.Log("MULTI", "Not connected, message dropped");
                return;
            }
            id = session;
            try
            {
                // A device that lost its network fails the write, as its socket would.
                if (UnityEngine.Application.internetReachability == UnityEngine.NetworkReachability.NotReachable)
                {
                    throw new IOException("network unreachable");
                }
                stream.Write(frame, 0, frame.Length);
                stream.Flush();
                return;
            }
            catch (Exception e)
            {
                PhoenixDebug.Log("MULTI", "Send failed: " + e.Message);
            }
        }
        ConnectionLost(id);
    }

    /// <summary>
    /// Closes the socket of connection id and raises CONNECTION_LOST, unless that connection was
    /// already replaced or closed on purpose.
    /// </summary>
    private void ConnectionLost(int id)
    {
        lock (socketLock)
        {
            if (id != session)
            {
                return;
            }
            session++;
            CloseSocket();
            _state = NetworkStatus.DISCONNECTED;
        }
        netEvent = NetworkEvent.CONNECTION_LOST;
    }

    private void CloseSocket()
    {
        if (client != null)
        {
            client.Close();
        }
        client = null;
        stream = null;
    }

    private static byte[] CompressIfLarge(byte[] frame)
    {
        int offset = 0;
        int length = 0;
        for (int shift = 0; ; shift += 7)
        {
            byte b = frame[offset++];
            length |= (b & 0x7F) << shift;
            if ((b & 0x80) == 0)
            {
                break;
            }
        }
        int payloadLength = length - 1;
        if (payloadLength <= SocketMessage.COMPRESS_THRESHOLE)
        {
            return frame;
        }
        byte flag = frame[offset];
        byte[] packed;
        using (MemoryStream output = new MemoryStream())
        {
            using (GZipStream gzip = new GZipStream(output, CompressionMode.Compress, true))
            {
                gzip.Write(frame, offset + 1, payloadLength);
            }
            packed = output.ToArray();
        }
        using (MemoryStream result = new MemoryStream())
        {
            WriteVarint(result, packed.Length + 1);
            result.WriteByte((byte)(flag | SocketMessage.COMPRESS_MASK_FLAG));
            result.Write(packed, 0, packed.Length);
            return result.ToArray();
        }
    }

    private static void WriteVarint(Stream output, int value)
    {
        while ((value & ~0x7F) != 0)
        {
            output.WriteByte((byte)((value & 0x7F) | 0x80));
            value >>= 7;
        }
        output.WriteByte((byte)value);
    }

    /// <summary>
    /// Returns -1 when the stream ends before the length.
    /// </summary>
    private static int ReadVarint(Stream input)
    {
        int value = 0;
        for (int shift = 0; shift < 35; shift += 7)
        {
            int b = input.ReadByte();
            if (b < 0)
            {
                return -1;
            }
            value |= (b & 0x7F) << shift;
            if ((b & 0x80) == 0)
            {
                return value;
            }
        }
        throw new IOException("bad frame length");
    }

    private static bool ReadFully(Stream input, byte[] buffer, int count)
    {
        int read = 0;
        while (read < count)
        {
            int n = input.Read(buffer, read, count - read);
            if (n <= 0)
            {
                return false;
            }
            read += n;
        }
        return true;
    }
}
