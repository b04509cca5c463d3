/*
 * Filters messages by an on/off switch, a minimum level or a tag list, then passes the text to
 * PhoenixDebug.Log, with tagged messages prefixed by the tag in brackets. ENABLE_LOG starts false,
 * so nothing is written until a caller sets it true.
 */
using System.Text;

namespace MyClasses
{
    public static class MyLogger
    {
		public static bool ENABLE_LOG = false;

		public enum ELevel
        {
            Info = 1,
            Warning = 2,
            Error = 3,
			FatalError = 4,
        }

		private static bool ENABLE_LOG_LEVEL = true;
		private static ELevel LOG_LEVEL = ELevel.Info;

		private static bool ENBLE_LOG_TAG = true;
		private static string[] TAGS = new string[] { null, "Control" }; // null for général

		private static StringBuilder mStringBuilder = new StringBuilder();

		/// <summary>
		/// Only a call with one string argument reaches this overload, because two strings always
		/// resolve to the tag overload. With LOG_LEVEL at Info, every level passes.
		/// </summary>
		public static void Log(string content, ELevel level = ELevel.Info)
        {
			if (ENABLE_LOG && ENABLE_LOG_LEVEL && level >= LOG_LEVEL)
            {
                _Log(content);
            }
        }

		public static void Log(ELevel level, string content) // just a overload for the Log(string, ELevel) to have flexibility
		{
			if (ENABLE_LOG && ENABLE_LOG_LEVEL && level >= LOG_LEVEL)
			{
				_Log(content);
			}
		}

        public static void Log(string tag, string content)
        {
			if (ENABLE_LOG && ENBLE_LOG_TAG)
            {
                // The message is written once per matching entry, and a null tag matches the null
                // entry and prints as [null].
                for (int i = 0; i < TAGS.Length; i++)
                {
					if (TAGS[i] == tag)
                    {
                        _Log(content, tag ?? "null");
                    }
                }
            }
        }

		private static void _Log(string content, string tag = null)
		{
			if (tag != null) // log with tag
			{
				// The shared builder is cleared before reuse, so tag Control with content Pressed
				// gives [Control] Pressed.
				MyLogger.mStringBuilder.Length = 0;
				MyLogger.mStringBuilder.Append('[');
				MyLogger.mStringBuilder.Append(tag);
				MyLogger.mStringBuilder.Append(']');
				MyLogger.mStringBuilder.Append(' ');
				MyLogger.mStringBuilder.Append(content);

				PhoenixDebug.Log(mStringBuilder.ToString());
			}
			else // normal log
			{
				PhoenixDebug.Log(content);
			}
		}
    }
}
