/// <summary>
/// Touch controller skin, stored as KEY_CONTROLLER_STYLE and used as the index into
/// ControlLayoutManager.controllerStyles: LQ is the modern 8-way d-pad, HQ the arcade stick.
/// </summary>
public enum GraphicsType
{
    LQ = 0,
    HQ = 1
}
