/// <summary>
/// Number of action buttons on the touch controller, stored as KEY_BUTTON_LAYOUT.
/// </summary>
public enum LayoutButton
{
    Button3 = 3,
    Button6 = 6
}
