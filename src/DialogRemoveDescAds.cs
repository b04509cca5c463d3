/// <summary>
/// Description dialog whose back button closes it by passing "true" to OnCloseClicked.
/// </summary>
public class DialogRemoveDescAds : BaseGameDialog
{
    private bool isCloseAll = true;

    public void OnButtonBackClicked()
    {
        OnCloseClicked("true");
    }
}
