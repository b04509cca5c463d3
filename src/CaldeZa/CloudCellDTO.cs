/*
 * Serializable data holders with public fields: CloudCellCollection wraps an array of
 * CloudCellDataResult records, each holding string identifiers, a file URL, a checksum, an hour
 * count, a status and a flag.
 */
using System;

namespace CaldeZa
{
    #region Cloud cell data
    [Serializable]
    public class CloudCellCollection
    {
        public CloudCellDataResult[] datas;
    }
    [Serializable]
    public class CloudCellDataResult
    {
        public string _id;
        public string gameDataId;
        public string datePlayUpdate;
        public string fileUrl;
        public string checkSum;
        public int hoursNumber;
        public string platformOS;
        public string status;
        public bool flagSaveAmazonS3;
    }
    #endregion
}
