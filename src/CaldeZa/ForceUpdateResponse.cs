/*
 * Holds a version reply: a supported flag, a download URL and an integer version.
 */
using System;

namespace CaldeZa
{
    [Serializable]
    public class ForceUpdateResponse
    {
        public bool supported;
        public string downloadUrl;
        public int version;
    }
}
