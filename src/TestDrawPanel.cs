/*
 * A UGUI panel that, on each enter, draws two lines, two circles and two arcs through MyUtilities
 * debug helpers, all at z = 100 and sharing one duration value. Init only calls the base, and the
 * per-frame update does nothing.
 */
using MyClasses;
using UnityEngine;

public class TestDrawPanel : MyUGUIPanel
{
    public TestDrawPanel(MyUGUIManager.EPanelID id, string prefabName, bool isInitWhenLoadScene, bool isEnableTouchFX, bool isHUD)
        : base(id, prefabName, isInitWhenLoadScene, isEnableTouchFX, isHUD)
    {

    }

    public override void OnUGUIInit()
    {
        base.OnUGUIInit();
    }

    public override void OnUGUIEnter()
    {
        base.OnUGUIEnter();

        // Passed as the duration to all six draw calls.
        float sDuration = 100.0f;

        MyUtilities.DrawDebugLine(new Vector3(-75.0f, 25.0f, 100.0f), new Vector3(0.0f, 25.0f, 100.0f), new Color(1.0f, 0.0f, 0.0f), sDuration);
        // Called with a start, the direction Vector3.right and a length of 50 instead of an end
        // point.
        MyUtilities.DrawDebugLine(new Vector3(-75.0f, 20.0f, 100.0f), Vector3.right, 50.0f, new Color(0.75f, 0.0f, 0.0f), sDuration);
        MyUtilities.DrawDebugCircle(new Vector3(0.0f, 5.0f, 100.0f), Vector3.forward, 10.0f, new Color(0.0f, 1.0f, 0.0f), sDuration);
        // Same centre and radius as the previous circle; only the axis vector differs (up instead
        // of forward).
        MyUtilities.DrawDebugCircle(new Vector3(0.0f, 5.0f, 100.0f), Vector3.up, 10.0f, new Color(0.0f, 0.75f, 0.0f), sDuration);
        MyUtilities.DrawDebugArc(new Vector3(0.0f, -40.0f, 100.0f), Vector3.up, Vector3.forward, 20.0f, 60.0f, new Color(0.0f, 0.0f, 1.0f), sDuration);
        MyUtilities.DrawDebugArc(new Vector3(0.0f, -35.0f, 100.0f), Vector3.up, Vector3.forward, 10.0f, 60.0f, new Color(0.0f, 0.0f, 0.75f), sDuration);
    }

    /// <summary>
    /// Empty override that, unlike the others here, does not call the base method.
    /// </summary>
    public override void OnUGUIUpdate(float deltaTime)
    {
    }
}
