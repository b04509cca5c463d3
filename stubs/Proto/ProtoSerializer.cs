// Stand-in for the precompiled protobuf-net serializer of the multiplayer messages (global ProtoSerializer): a protobuf-net runtime model.
using System;
using System.IO;
using ProtoBuf.Meta;
using UnityEngine;

public sealed class ProtoSerializer
{
    static readonly RuntimeTypeModel model = RuntimeTypeModel.Create();

    public void Serialize(Stream dest, object value) { model.Serialize(dest, value); }

    public object Deserialize(Stream source, object value, Type type) { return model.Deserialize(source, value, type); }

    // Tagged log shipped beside the generated serializer: a tag logs when it is in the tag list loaded from Resources/Configs/debugTags.
    public static class PhoenixDebug
    {
        public static string tagsList = string.Empty;

        public static void Initialise()
        {
            tagsList = Resources.Load<TextAsset>("Configs/debugTags").text;
        }

        public static void Log(string tag, object message)
        {
            if (tagsList.Contains(tag)) Debug.Log("[" + tag + "] " + message);
        }

        public static void LogError(string tag, object message) { Debug.LogError("[" + tag + "] " + message); }
    }
}
