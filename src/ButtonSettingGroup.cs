/*
 * Lets the player swap two controls by turning on two buttons in a row. The first button turned on
 * is remembered. Turning on a different one asks GameInputController to swap their control types,
 * then every button is switched off and relabelled from the controller.
 */
using System.Collections.Generic;
using UnityEngine;

public class ButtonSettingGroup : MonoBehaviour
{
    ButtonSetting _LastSelectedButton;
    [SerializeField]
    List<ButtonSetting> _ButtonSettingList = new List<ButtonSetting>();

    public ButtonSettingGroup()
    {

    }

    void Awake()
    {

    }

    void Start()
    {
        InitDefault();
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Turning any toggle off, or turning the remembered one on again, only changes the pending
    /// selection. Nothing at all happens while GameInputController.Instance is null.
    /// </summary>
    public void OnBtnSettingGrpChangeValue(ButtonSetting btnSetting)
    {
        PhoenixDebug.Log(string.Format("[OnBtnSettingGrpChangeValue]{0}-{1}", btnSetting.name, btnSetting.IsOn));
        if (GameInputController.Instance == null)
        {
            return;
        }

        if (btnSetting.IsOn == true)
        {
            if (_LastSelectedButton != null && _LastSelectedButton != btnSetting)
            {
                GameInputController.Instance.SwapButton(_LastSelectedButton.ControlType, btnSetting.ControlType);
                InitDefault();
                _LastSelectedButton = null;
            }
            else
            {
                _LastSelectedButton = btnSetting;
            }
        }
        else
        {
            _LastSelectedButton = null;
        }
    }

    void InitDefault()
    {
        for (int i = 0; i < _ButtonSettingList.Count; i++)
        {
            var btn = _ButtonSettingList[i];
            btn.IsOn = false;
            btn.ButtonName = GameInputController.Instance.GetNameBtnByCtrlType(btn.ControlType);
            // Subscribes only when no handler is set, so the resets after each swap don't add the
            // group's handler twice.
            if (btn.OnChangeValueEvent == null)
            {
                btn.OnChangeValueEvent += OnBtnSettingGrpChangeValue;
            }
        }
    }
}
