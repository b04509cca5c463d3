/*
 * Holds the fields returned for a cell upload, all as serializable public strings.
 */
using System;

namespace CaldeZa
{
    [Serializable]
    public class CloudCellUploadResult
    {
        public string datePlayUpdate;
        public string fileUrl;
        public string cellName;
        public string id;
    }
}
