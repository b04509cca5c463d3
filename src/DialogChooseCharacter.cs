using System;
using UnityEngine.UI;

/// <summary>
/// Lets the player pick the character to switch to. The dialog data is the current character's
/// index; its button is disabled. The pick is reported as the value the game keeps in memory for
/// that character, which is twice the index.
/// </summary>
public class DialogChooseCharacter : BaseGameDialog
{
    private const int MEMORY_VALUE_STEP = 2;

    /// <summary>
    /// One button per character, in the game's order.
    /// </summary>
    public Button[] characterButtons;

    public Action<int> ChoosedCallBack;

    private int currentIndex = -1;

    public override void OnLoaded(string data)
    {
        base.OnLoaded(data);
        if (!int.TryParse(data, out currentIndex))
        {
            currentIndex = -1;
        }
        for (int i = 0; i < characterButtons.Length; i++)
        {
            characterButtons[i].interactable = i != currentIndex;
        }
    }

    /// <summary>
    /// A character button; index is its place in characterButtons. The current character is
    /// ignored.
    /// </summary>
    public void OnCharacterClicked(int index)
    {
        if (index == currentIndex || index < 0 || index >= characterButtons.Length)
        {
            return;
        }
        if (gameManager.SOUND_ENABLE)
        {
            AudioController.PlaySfx(SFX_ID.SELECT);
        }
        OnCloseClicked(NO_SFX);
        if (ChoosedCallBack != null)
        {
            ChoosedCallBack(index * MEMORY_VALUE_STEP);
        }
    }
}
