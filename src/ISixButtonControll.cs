/// <summary>
/// An emulator whose pad can switch between the 3-button and the 6-button layout.
/// </summary>
public interface ISixButtonControll
{
    void EnableSixButtonControll(bool enable);
}
