/// <summary>
/// What DialogWaitingMult is waiting for; written into its data as "Waiting", "Pause",
/// "Interrupt" or "WrongRom".
/// </summary>
public enum DIALOGWAITINSTATE
{
    WAITING,
    PAUSE,
    INTERRUPT,
    WRONGROM
}
