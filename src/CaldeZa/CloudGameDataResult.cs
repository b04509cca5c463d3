/*
 * Describes one game data record by its identifiers and status, all stored as strings.
 */
using System;

namespace CaldeZa
{
    [Serializable]
    public class CloudGameDataResult
    {
        public string _id;
        public string gameId;
        public string userId;
        public string status;
    }
}
