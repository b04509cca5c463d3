/*
 * Declares the same five string fields as CloudControllerConfigResult, as a separate serializable
 * type for uploads.
 */
using System;

namespace CaldeZa
{
    [Serializable]
    public class CloudControllerConfigUploadResult
    {
        public string _id;
        public string gameDataId;
        public string userId;
        public string fileUrl;
        public string status;
    }
}
