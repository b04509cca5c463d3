/*
 * Declares four serializable data shapes for game cells and pricing, each with only public fields.
 */
using System;

namespace CaldeZa
{
    [Serializable]
    public class GameCellDTO
    {
        public string checksum;
        public string dateCreate;
        public string dateUpdate;
        public string gameCellId;
        /// <summary>
        /// The only integer field in GameCellDTO; every other field is a string.
        /// </summary>
        public int hoursNumber;
        public string platformOS;
        public string status;
        public string lang;
        public string cheat;
        public string category;
    }
    
    /// <summary>
    /// Shares six fields with GameCellDTO and adds a url.
    /// </summary>
    [Serializable]
    public class GameCellDownloadDTO
    {
        public string gameCellId;
        public string dateUpdate;
        public string checksum;
        public string url;
        public string lang;

        public string cheat;
        public string category;
    }
    
    [Serializable]
    public class GameCellDownloadDTOCollection
    {
        public GameCellDownloadDTO[] data;
    }
    
    [Serializable]
    public class PremiumPrice
    {
        /// <summary>
        /// The price is kept as a string beside its currency code.
        /// </summary>
        public string price;
        public string currencyCode;
    }
}
