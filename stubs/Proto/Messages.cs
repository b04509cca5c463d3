// Stand-in for the generated multiplayer protocol messages (namespaces proto.msg_system, proto.msg_ingame; proto.msg_play, Proto only imported): protobuf-net contracts.
// The field numbers and enum values are this stand-in's own choice; the socket server (stubs/server) must use the same ones.
using ProtoBuf;

namespace proto.msg_system
{
    public enum MachineStatusCode
    {
        Idle = 0, MACHINE_STATUS_PREPARING = 1, MACHINE_ROOM_CREATED = 2, READY = 3, MACHINE_STATUS_RUNNIGN = 4,
        PLAYING = 5, GAMEPLAY = 6, STATUS_CODE_IN_GAME = 7, PAUSED = 8
    }

    public enum PauseStatusCode { PAUSE_BY_USER = 0, PAUSE_BY_APP_BG = 1 }

    [ProtoContract] public class LoginRequest
    {
        [ProtoMember(1)] public string accessCode;
        [ProtoMember(2)] public string gameId;
        [ProtoMember(3)] public int version;
    }

    [ProtoContract] public class LoginResponse
    {
        [ProtoMember(1)] public bool result;
        [ProtoMember(2)] public string cause;
        [ProtoMember(3)] public string accessCode;
        [ProtoMember(4)] public string playerId;
        [ProtoMember(5)] public int wattingSeconds;
        [ProtoMember(6)] public MachineStatus machineStatus;
        [ProtoMember(7)] public string reconnectToken;
        [ProtoMember(8)] public int framePerUpdate;
    }

    [ProtoContract] public class MachineStatus
    {
        [ProtoMember(1)] public MachineStatusCode status;
        [ProtoMember(2)] public string owner;
    }

    [ProtoContract] public class PlayerInfo
    {
        [ProtoMember(1)] public string playerId;
    }

    [ProtoContract] public class MessageMachineStatusChanged
    {
        [ProtoMember(1)] public MachineStatus status;
    }

    [ProtoContract] public class MessagePauseRequest
    {
        [ProtoMember(1)] public PauseStatusCode status;
    }

    [ProtoContract] public class MessagePauseResponse
    {
        [ProtoMember(1)] public PauseStatusCode status;
        [ProtoMember(2)] public PlayerInfo player;
        [ProtoMember(3)] public MachineStatus machineStatus;
    }

    [ProtoContract] public class MessageResumeRequest { }

    [ProtoContract] public class MessageResumeResponse
    {
        [ProtoMember(1)] public PlayerInfo player;
        [ProtoMember(2)] public MachineStatus machineStatus;
    }

    [ProtoContract] public class PingRequest
    {
        [ProtoMember(1)] public long index;
        [ProtoMember(2)] public string payload;
    }

    [ProtoContract] public class PingResponse
    {
        [ProtoMember(1)] public long index;
    }

    [ProtoContract] public class PlayerJoinResponse
    {
        [ProtoMember(1)] public PlayerInfo player;
        [ProtoMember(2)] public MachineStatus machineStatus;
    }

    [ProtoContract] public class PlayerLeaveResponse
    {
        [ProtoMember(1)] public PlayerInfo player;
        [ProtoMember(2)] public MachineStatus machineStatus;
    }

    [ProtoContract] public class UploadGameState
    {
        [ProtoMember(1)] public byte[] state;
        [ProtoMember(2)] public int frame;
    }
}

namespace proto.msg_ingame
{
    [ProtoContract] public class FrameInfo
    {
        [ProtoMember(1)] public byte[] input1;
        [ProtoMember(2)] public byte[] input2;
    }

    [ProtoContract] public class MessageFrameStart
    {
        [ProtoMember(1)] public int frame;
        [ProtoMember(2)] public byte[] state;
    }

    [ProtoContract] public class MessageInput
    {
        [ProtoMember(1)] public byte[] input;
    }
}

// Imported by the game but nothing in them is used: one marker type each makes the namespace exist.
namespace proto.msg_play { public static class MsgPlayNamespaceMarker { } }
namespace Proto { public static class ProtoNamespaceMarker { } }
