/*
 * Binds one UI toggle and its label to an InControl control type and reports toggle changes to a
 * listener. The Toggle is fetched from the same GameObject in Awake, so IsOn works only after
 * Awake has run.
 */
using UnityEngine;
using UnityEngine.UI;
using InControl;
using System;

public class ButtonSetting : MonoBehaviour
{

    [SerializeField]
    InputControlType _ControlType = InputControlType.None;
    public InputControlType ControlType { get { return _ControlType; } set { _ControlType = value; } }

    [SerializeField]
    Text _TxtButton;
    public string ButtonName { get { return _TxtButton.text; } set { _TxtButton.text = value; } }

    Toggle _Toggle;
    public bool IsOn { get { return _Toggle.isOn; } set { _Toggle.isOn = value; } }

    public Action<ButtonSetting> OnChangeValueEvent;

    // Use this for initialization
    void Awake()
    {
        _Toggle = this.GetComponent<Toggle>();
    }

    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void OnChangeValue()
    {
        // With no listener attached the change is ignored; otherwise the listener receives this
        // component, so a single handler can serve many buttons.
        if (OnChangeValueEvent != null)
        {
            OnChangeValueEvent(this);
        }
    }
}
