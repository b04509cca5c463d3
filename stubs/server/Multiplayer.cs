// Stand-in for the game's backend server (multiplayer socket side): rooms of two on 127.0.0.1, the SocketMessage framing and lockstep frames.
/*
 Wire (src/SocketMessage.cs, src/ConnectionManager.cs): varint length (flag byte + payload), flag = bit7 gzip | bits 6-5 group |
 bits 4-0 command, payload = a protobuf-net message of stubs/Proto/Messages.cs. Length 0 = group 0 command 0, no flag, no payload.
 Payloads over 6144 bytes are sent gzipped with bit7 set; gzipped ones are accepted.

   client -> server                                      server -> client
   SYSTEM(1) 0 LOGIN   LoginRequest{accessCode,gameId}   LoginResponse{result, cause, accessCode = room code, playerId,
                                                           wattingSeconds, machineStatus, reconnectToken, framePerUpdate}
   SYSTEM 1 PING       PingRequest{index}                PingResponse{index}, to the sender
   SYSTEM 2 -                                            MessageMachineStatusChanged{status}
   SYSTEM 3 PAUSE      MessagePauseRequest{status}       MessagePauseResponse{status, player, machineStatus{PAUSED, owner = pauser}}
   SYSTEM 4 RESUME     MessageResumeRequest{}            MessageResumeResponse{player, machineStatus}
   SYSTEM 5 -                                            PlayerLeaveResponse{player, machineStatus{MACHINE_STATUS_PREPARING}}
   SYSTEM 6 -                                            PlayerJoinResponse{player, machineStatus}
   SYSTEM 7 UPLOAD     UploadGameState{state, frame}     -
   SYSTEM 8 NETWORK_CHECK (no payload)                   - (never asked; a reply is ignored)
   INGAME(0) 0 -                                         FrameInfo{input1 = host's latest input, input2 = guest's}
   INGAME 1 READY      (no payload)                      -
   INGAME 2 -                                            MessageFrameStart{frame, state}
   INGAME 3 INPUT      MessageInput{input}               -

 Readings chosen where the client leaves it open:
 - Tokens: the lobby token (from /lobby/*) logs a player into a free slot of its room (slot 0 = host = input1); the
   reconnectToken of the LoginResponse logs the same slot in again, later, and takes it over from a stale socket.
 - Room code: the LoginResponse accessCode, a 6-digit number (the dialogs show it, DialogWaitingMult may uint.Parse it and
   encode it in base 36); /lobby/find takes it.
 - Starting: each waiting dialog starts the game on its own status (DialogQuickJoinRoom MACHINE_ROOM_CREATED, DiaLogCreateJoinHost
   STATUS_CODE_IN_GAME, DeeplinkingManager Idle, DialogMultiplayer GAMEPLAY). Once the room holds two, every player who came in
   with a lobby token and has not sent READY yet gets all four, in that order, now and again every second: the one dialog that
   listens reacts to its own and removes itself; the repeat covers the quick-join dialog, which listens only after it opened.
 - READY status (PhoenixMultiEventHandle: send READY again, close the waiting dialog) goes, when the room holds two again, to each
   player already in game that has not sent READY since (the one who stayed after a leave, a reconnected one).
 - START, once both sent READY: frame 0 without state for a new game; after a leave, the state the remaining player uploaded (the
   client uploads on PLAYER_LEAVE) with its frame, or without one the last frame sent and no state.
 - Frames: every framePerUpdate/60 s while both are in, started and nothing paused, the same FrameInfo goes to both; the client
   numbers frames itself from START, so both apply each input on the same frame.
 - MachineStatus.owner is the host, except while paused: then the player who paused (the client shows its owner the pause
   menu and the other a waiting dialog). Resume by that player -> PLAYING to both; by the other -> still PAUSED, to it alone.
 - Login fails (result false, cause = a text the game passes to LoadKey) for an unknown or expired token, another game code
   (_DIALOG_WAITING_MULTI_CONTENT_WRONGROM) or a full room. A closed socket is a leave; a room nobody is in is dropped after 2 min.
*/
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ProtoBuf;
using ProtoBuf.Meta;
using proto.msg_ingame;
using proto.msg_system;

namespace GameServerStandIn
{
    static class Multiplayer
    {
        public const long LobbyTokenMs = 5 * 60 * 1000;
        const int FramePerUpdate = 2, WaitingSeconds = 30, AnnounceMs = 1000, EmptyRoomMs = 2 * 60 * 1000, CompressOver = 6144;
        const int SYSTEM = 1, INGAME = 0;
        static readonly MachineStatusCode[] StartStatuses =
            { MachineStatusCode.MACHINE_ROOM_CREATED, MachineStatusCode.STATUS_CODE_IN_GAME, MachineStatusCode.Idle, MachineStatusCode.GAMEPLAY };

        class Conn
        {
            public TcpClient Client;
            public NetworkStream Stream;
            public Room Room;
            public int Slot;
        }

        class Player
        {
            public string Id, ReconnectToken;
            public Conn Conn;
            public bool Ready, Announce;
            public byte[] Input;
        }

        class Room
        {
            public string Code, GameCode, PausedBy;
            public readonly Player[] Slots = new Player[2];
            public bool Started, Running;
            public int MaxFrame, SavedFrame;
            public byte[] SavedState;
            public long EmptySince;
            public string HostId { get { return Code + "-1"; } }
            public bool Full { get { return Slots.All(p => p != null && p.Conn != null); } }
        }

        static readonly object gate = new object();
        static readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
        static readonly Dictionary<string, KeyValuePair<Room, long>> lobbyTokens = new Dictionary<string, KeyValuePair<Room, long>>();
        static readonly Random random = new Random();
        static TcpListener listener;
        static int generation;

        public static int Port { get; private set; }

        static long Now { get { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); } }

        public static void Start(int port)
        {
            lock (gate)
            {
                TcpListener l = new TcpListener(IPAddress.Loopback, port);
                l.Start();
                listener = l;
                Port = ((IPEndPoint)l.LocalEndpoint).Port;
                int gen = ++generation;
                new Thread(() => AcceptLoop(l)) { IsBackground = true, Name = "server-socket" }.Start();
                new Thread(() => TickLoop(gen)) { IsBackground = true, Name = "server-frames" }.Start();
            }
        }

        public static void Stop()
        {
            lock (gate)
            {
                generation++;
                if (listener != null) listener.Stop();
                listener = null;
                foreach (Room r in rooms.Values)
                    foreach (Player p in r.Slots)
                        if (p != null && p.Conn != null) { p.Conn.Room = null; p.Conn.Client.Close(); }
                rooms.Clear();
                lobbyTokens.Clear();
            }
        }

        /// The lobby: a token for a room. kind: create (new room), quickjoin (a waiting room of the game, else a new one), find (by code).
        public static string Lobby(string kind, string gameCode, string roomCode, out string token)
        {
            token = null;
            lock (gate)
            {
                Room room = null;
                if (kind == "find")
                {
                    if (string.IsNullOrEmpty(roomCode) || !rooms.TryGetValue(roomCode.Trim(), out room)) return "Room not found";
                    if (room.GameCode != gameCode) return "_DIALOG_WAITING_MULTI_CONTENT_WRONGROM";
                    if (FreeSlot(room) < 0) return "Room is full";
                }
                else if (kind == "quickjoin")
                    room = rooms.Values.FirstOrDefault(r => r.GameCode == gameCode && !r.Started && FreeSlot(r) >= 0 && r.Slots.Count(p => p != null && p.Conn != null) == 1);
                if (room == null)
                {
                    string code;
                    do code = random.Next(100000, 1000000).ToString(); while (rooms.ContainsKey(code));
                    room = new Room { Code = code, GameCode = gameCode, EmptySince = Now };
                    rooms[code] = room;
                }
                token = Guid.NewGuid().ToString("N");
                lobbyTokens[token] = new KeyValuePair<Room, long>(room, Now + LobbyTokenMs);
                return null;
            }
        }

        static int FreeSlot(Room r)
        {
            for (int i = 0; i < 2; i++) if (r.Slots[i] == null || r.Slots[i].Conn == null) return i;
            return -1;
        }

        #region Connections
        static void AcceptLoop(TcpListener l)
        {
            while (true)
            {
                TcpClient client;
                try { client = l.AcceptTcpClient(); }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException) { return; }
                client.NoDelay = true;
                client.SendTimeout = 5000;
                new Thread(() => Serve(client)) { IsBackground = true, Name = "server-client" }.Start();
            }
        }

        static void Serve(TcpClient client)
        {
            Conn c = new Conn { Client = client, Stream = client.GetStream() };
            try
            {
                while (true)
                {
                    int length = ReadVarint(c.Stream);
                    if (length < 0) break;
                    if (length > 16 * 1024 * 1024) throw new IOException("frame of " + length + " bytes");
                    int flag = 0;
                    byte[] payload = null;
                    if (length > 0)
                    {
                        byte[] head = ReadFully(c.Stream, 1);
                        if (head == null) break;
                        flag = head[0];
                        if (length > 1 && (payload = ReadFully(c.Stream, length - 1)) == null) break;
                    }
                    if (payload != null && (flag & 0x80) != 0) payload = Gunzip(payload);
                    lock (gate) OnMessage(c, (flag & 0x60) >> 5, flag & 0x1f, payload);
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is ProtoException || e is InvalidDataException || e is EndOfStreamException)
            {
                Console.WriteLine("[server] socket closed: " + e.Message);
            }
            lock (gate) Left(c);
            client.Close();
        }

        static void OnMessage(Conn c, int group, int cmd, byte[] payload)
        {
            if (group == SYSTEM && cmd == SystemHandler_LOGIN) { Login(c, Parse<LoginRequest>(payload)); return; }
            if (group == SYSTEM && cmd == SystemHandler_PING) { Send(c, SYSTEM, SystemHandler_PING, new PingResponse { index = Parse<PingRequest>(payload).index }); return; }
            Room room = c.Room;
            if (room == null) return;
            Player p = room.Slots[c.Slot];
            if (group == SYSTEM && cmd == SystemHandler_PAUSE) Pause(room, p, Parse<MessagePauseRequest>(payload).status);
            else if (group == SYSTEM && cmd == SystemHandler_RESUME) Resume(room, p);
            else if (group == SYSTEM && cmd == SystemHandler_UPLOAD)
            {
                UploadGameState u = Parse<UploadGameState>(payload);
                room.SavedState = u.state;
                room.SavedFrame = u.frame;
            }
            else if (group == INGAME && cmd == Ingame_READY)
            {
                p.Ready = true;
                p.Announce = false;
                TryStart(room);
            }
            else if (group == INGAME && cmd == Ingame_INPUT) p.Input = Parse<MessageInput>(payload).input;
        }

        // The command numbers of src/SystemHandler.cs and src/IngameHandler.cs.
        const int SystemHandler_LOGIN = 0, SystemHandler_PING = 1, SystemHandler_STATUS = 2, SystemHandler_PAUSE = 3, SystemHandler_RESUME = 4,
            SystemHandler_LEAVE = 5, SystemHandler_JOIN = 6, SystemHandler_UPLOAD = 7;
        const int Ingame_FRAME = 0, Ingame_READY = 1, Ingame_START = 2, Ingame_INPUT = 3;
        #endregion

        #region Room logic
        static void Login(Conn c, LoginRequest req)
        {
            if (c.Room != null) { Refuse(c, "Already logged in"); return; }
            string token = req.accessCode ?? string.Empty;
            KeyValuePair<Room, long> ticket;
            Room room = null;
            int slot = -1;
            bool fromLobby = lobbyTokens.TryGetValue(token, out ticket) && ticket.Value > Now && rooms.ContainsValue(ticket.Key);
            if (fromLobby) room = ticket.Key;
            else
                foreach (Room r in rooms.Values)
                    for (int i = 0; i < 2; i++)
                        if (r.Slots[i] != null && r.Slots[i].ReconnectToken == token) { room = r; slot = i; }
            if (room == null) { Refuse(c, "Room not found"); return; }
            if (req.gameId != room.GameCode) { Refuse(c, "_DIALOG_WAITING_MULTI_CONTENT_WRONGROM"); return; }
            Player p;
            if (fromLobby)
            {
                if ((slot = FreeSlot(room)) < 0) { Refuse(c, "Room is full"); return; }
                lobbyTokens.Remove(token);
                p = room.Slots[slot] = new Player { Id = room.Code + "-" + (slot + 1), ReconnectToken = Guid.NewGuid().ToString("N"), Announce = true };
            }
            else
            {
                p = room.Slots[slot];
                if (p.Conn != null) { p.Conn.Room = null; p.Conn.Client.Close(); }
            }
            p.Conn = c;
            p.Ready = false;
            c.Room = room;
            c.Slot = slot;
            Console.WriteLine("[server] room " + room.Code + ": " + p.Id + (fromLobby ? " joined" : " reconnected"));
            Send(c, SYSTEM, SystemHandler_LOGIN, new LoginResponse { result = true, accessCode = room.Code, playerId = p.Id, wattingSeconds = WaitingSeconds,
                machineStatus = Status(room), reconnectToken = p.ReconnectToken, framePerUpdate = FramePerUpdate });
            Player other = room.Slots[1 - slot];
            if (other == null || other.Conn == null) return;
            Send(other.Conn, SYSTEM, SystemHandler_JOIN, new PlayerJoinResponse { player = Info(p), machineStatus = Status(room) });
            if (room.Started)
            {
                room.Running = false;
                other.Ready = false;
            }
            foreach (Player q in room.Slots)
                if (!q.Announce && !q.Ready) SendStatus(q.Conn, MachineStatusCode.READY, room.HostId);
            Announce(room);
        }

        static void Refuse(Conn c, string cause)
        {
            Send(c, SYSTEM, SystemHandler_LOGIN, new LoginResponse { result = false, cause = cause });
        }

        static void Announce(Room room)
        {
            if (!room.Full) return;
            foreach (Player q in room.Slots)
                if (q.Announce)
                    foreach (MachineStatusCode s in StartStatuses) SendStatus(q.Conn, s, room.HostId);
        }

        static void TryStart(Room room)
        {
            if (!room.Full || room.Running || room.Slots.Any(q => !q.Ready)) return;
            int frame = 0;
            byte[] state = null;
            if (room.Started)
            {
                frame = room.SavedState != null ? room.SavedFrame : room.MaxFrame;
                state = room.SavedState;
            }
            room.SavedState = null;
            room.Started = room.Running = true;
            room.PausedBy = null;
            room.MaxFrame = frame + FramePerUpdate - 1;
            Console.WriteLine("[server] room " + room.Code + ": start at frame " + frame + (state != null ? " with a " + state.Length + "-byte state" : ""));
            foreach (Player q in room.Slots) Send(q.Conn, INGAME, Ingame_START, new MessageFrameStart { frame = frame, state = state });
        }

        static void Pause(Room room, Player p, PauseStatusCode status)
        {
            if (room.PausedBy == null) room.PausedBy = p.Id;
            MessagePauseResponse m = new MessagePauseResponse { status = status, player = Info(p), machineStatus = Status(room) };
            foreach (Player q in room.Slots) if (q != null && q.Conn != null) Send(q.Conn, SYSTEM, SystemHandler_PAUSE, m);
        }

        static void Resume(Room room, Player p)
        {
            bool change = room.PausedBy == p.Id;
            if (change) room.PausedBy = null;
            MachineStatus s = room.PausedBy != null ? Status(room) : new MachineStatus { status = MachineStatusCode.PLAYING, owner = room.HostId };
            MessageResumeResponse m = new MessageResumeResponse { player = Info(p), machineStatus = s };
            foreach (Player q in room.Slots) if (q != null && q.Conn != null && (change || q == p)) Send(q.Conn, SYSTEM, SystemHandler_RESUME, m);
        }

        static void Left(Conn c)
        {
            Room room = c.Room;
            if (room == null) return;
            c.Room = null;
            Player p = room.Slots[c.Slot];
            if (p == null || p.Conn != c) return;
            p.Conn = null;
            p.Ready = false;
            room.Running = false;
            if (room.PausedBy == p.Id) room.PausedBy = null;
            Console.WriteLine("[server] room " + room.Code + ": " + p.Id + " left");
            Player other = room.Slots[1 - c.Slot];
            if (other != null && other.Conn != null)
                Send(other.Conn, SYSTEM, SystemHandler_LEAVE, new PlayerLeaveResponse { player = Info(p), machineStatus = Status(room) });
            else room.EmptySince = Now;
        }

        static MachineStatus Status(Room room)
        {
            if (room.PausedBy != null) return new MachineStatus { status = MachineStatusCode.PAUSED, owner = room.PausedBy };
            MachineStatusCode s = room.Running ? MachineStatusCode.PLAYING : room.Full && !room.Started ? MachineStatusCode.MACHINE_ROOM_CREATED
                : MachineStatusCode.MACHINE_STATUS_PREPARING;
            return new MachineStatus { status = s, owner = room.HostId };
        }

        static PlayerInfo Info(Player p) { return new PlayerInfo { playerId = p.Id }; }

        static void SendStatus(Conn c, MachineStatusCode s, string owner)
        {
            Send(c, SYSTEM, SystemHandler_STATUS, new MessageMachineStatusChanged { status = new MachineStatus { status = s, owner = owner } });
        }

        static void TickLoop(int gen)
        {
            Stopwatch clock = Stopwatch.StartNew();
            double period = FramePerUpdate * 1000.0 / 60, next = period;
            long lastAnnounce = 0;
            while (true)
            {
                double wait = next - clock.Elapsed.TotalMilliseconds;
                if (wait > 0) Thread.Sleep((int)Math.Ceiling(wait));
                next += period;
                if (clock.Elapsed.TotalMilliseconds - next > 10 * period) next = clock.Elapsed.TotalMilliseconds + period;
                lock (gate)
                {
                    if (gen != generation) return;
                    foreach (Room r in rooms.Values)
                    {
                        if (!r.Running || r.PausedBy != null || !r.Full) continue;
                        FrameInfo f = new FrameInfo { input1 = r.Slots[0].Input, input2 = r.Slots[1].Input };
                        r.MaxFrame += FramePerUpdate;
                        foreach (Player q in r.Slots) Send(q.Conn, INGAME, Ingame_FRAME, f);
                    }
                    if (clock.ElapsedMilliseconds - lastAnnounce < AnnounceMs) continue;
                    lastAnnounce = clock.ElapsedMilliseconds;
                    foreach (Room r in rooms.Values) Announce(r);
                    long now = Now;
                    foreach (string t in lobbyTokens.Where(kv => kv.Value.Value <= now).Select(kv => kv.Key).ToList()) lobbyTokens.Remove(t);
                    foreach (Room r in rooms.Values.Where(r => r.Slots.All(p => p == null || p.Conn == null) && now - r.EmptySince > EmptyRoomMs).ToList())
                    {
                        rooms.Remove(r.Code);
                        Console.WriteLine("[server] room " + r.Code + " closed");
                    }
                }
            }
        }
        #endregion

        #region Framing
        static T Parse<T>(byte[] payload) where T : new()
        {
            if (payload == null || payload.Length == 0) return new T();
            using (MemoryStream ms = new MemoryStream(payload)) return Serializer.Deserialize<T>(ms);
        }

        /// A failed write closes the socket; its reader then reports the leave.
        static void Send(Conn c, int group, int command, object message)
        {
            byte[] payload;
            using (MemoryStream ms = new MemoryStream())
            {
                RuntimeTypeModel.Default.Serialize(ms, message);
                payload = ms.ToArray();
            }
            int flag = ((group << 5) & 0x60) | command;
            if (payload.Length > CompressOver)
            {
                using (MemoryStream zipped = new MemoryStream())
                {
                    using (GZipStream gz = new GZipStream(zipped, CompressionMode.Compress, true)) gz.Write(payload, 0, payload.Length);
                    payload = zipped.ToArray();
                }
                flag |= 0x80;
            }
            using (MemoryStream frame = new MemoryStream())
            {
                if (flag == 0 && payload.Length == 0) WriteVarint(frame, 0);
                else
                {
                    WriteVarint(frame, payload.Length + 1);
                    frame.WriteByte((byte)flag);
                    frame.Write(payload, 0, payload.Length);
                }
                try { c.Stream.Write(frame.GetBuffer(), 0, (int)frame.Length); }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException) { c.Client.Close(); }
            }
        }

        static void WriteVarint(Stream s, int v)
        {
            while ((v & ~0x7F) != 0) { s.WriteByte((byte)((v & 0x7F) | 0x80)); v >>= 7; }
            s.WriteByte((byte)v);
        }

        static int ReadVarint(Stream s)
        {
            int v = 0;
            for (int shift = 0; shift < 35; shift += 7)
            {
                int b = s.ReadByte();
                if (b < 0) return -1;
                v |= (b & 0x7F) << shift;
                if ((b & 0x80) == 0) return v;
            }
            throw new IOException("bad frame length");
        }

        static byte[] ReadFully(Stream s, int count)
        {
            byte[] buf = new byte[count];
            for (int read = 0, n; read < count; read += n)
                if ((n = s.Read(buf, read, count - read)) <= 0) return null;
            return buf;
        }

        static byte[] Gunzip(byte[] data)
        {
            using (GZipStream gz = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (MemoryStream output = new MemoryStream())
            {
                gz.CopyTo(output);
                return output.ToArray();
            }
        }
        #endregion
    }
}
