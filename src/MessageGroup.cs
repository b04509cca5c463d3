/// <summary>
/// Group ids sit in header bits 5–6, so only 0–3 fit.
/// </summary>
public class MessageGroup {
	public const int INGAME = 0;
	public const int SYSTEM = 1;
}
