/*
 * Dialog type that adds nothing to BaseGameDialog.
 */
using UnityEngine.UI;

public class DialogSaveConflict: BaseGameDialog{}
