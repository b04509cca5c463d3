/*
 * Carries a single serializable field, a username string, and nothing else.
 */
using System;

namespace CaldeZa
{
    [Serializable]
    public class Me
    {
        public string username;
    }
}
