/*
 * Serializable record of four strings: access token, refresh token, expiry date and time.
 */
using System;

namespace CaldeZa
{
    [Serializable]
    public class TokenResult
    {
        public string accessToken;
        public string refreshToken;
        public string expireDate;
        public string time;
    }
}
