/*
 * Carries a controller configuration record's identifiers, status and file URL as serializable
 * string fields.
 */
using System;

namespace CaldeZa
{
    [Serializable]
    public class CloudControllerConfigResult
    {
        public string _id;
        public string gameDataId;
        public string userId;
        public string status;
        public string fileUrl;
    }
}
