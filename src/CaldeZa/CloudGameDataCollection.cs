/*
 * Wraps an array of CloudGameDataResult records, under the field datas, in one serializable
 * object.
 */
using System;

namespace CaldeZa
{
    [Serializable]
    public class CloudGameDataCollection
    {
        public CloudGameDataResult[] datas;
    }
}
