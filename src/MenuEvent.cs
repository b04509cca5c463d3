/// <summary>
/// Menu and app changes during an online match, turned into pause, resume or leave requests by
/// PhoenixMultiEventHandle.SendRequest.
/// </summary>
public enum MenuEvent
{
    ON_ENTER_PAUSE_MENU,
    ON_EXIT_PAUSE_MENU,
    ON_ENTER_BACKGROUND,
    ON_ENTER_FOREGROUND,
    ON_BACK_TO_MAINMENU
}
