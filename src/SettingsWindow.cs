/*
 * Opens the control settings window by instantiating its prefab under this window. Passing false
 * to SetParent keeps the prefab's local layout rather than its world position.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsWindow : MonoBehaviour
{
    public GameObject _PrefabControlSettings;
    public SettingsWindow()
    {

    }

    void Awake()
    {
        
    }

    public void OnClickControlSetting()
    {
        var controlSettings = Instantiate(_PrefabControlSettings);
        controlSettings.transform.SetParent(this.transform, false);
    }
}
