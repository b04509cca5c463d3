/// <summary>
/// Which table of reminder intervals NotificationDispatcher uses.
/// </summary>
public enum NOTIFICATION_MODE
{
    TEST,
    QA,
    RELEASE
}
