/*
 * Generic envelope putting a payload of type T beside status, code and message fields.
 */
using System;

namespace CaldeZa
{
    [Serializable]
    public class ResultMessage<T>
    {
        public int status;
        public int code;
        public string message;
        public T data;
    }
}
