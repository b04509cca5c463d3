/*
 * Holds a domain and port, with a token and an expiry time stored as a long.
 */
using System;

namespace CaldeZa
{
    [Serializable]
    public class LoobyDataResult
    {
        public string domain;
        public int port;
        public string token;
        public long expiredTime;
    }
}
