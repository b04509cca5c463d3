/*
 * Extends the UI EventSystem with a static accessor, ESV2, that points at the instance whose Awake
 * ran most recently, after the base setup.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class EventSystemV2 : EventSystem 
{
    private static EventSystemV2 eventSystemV2;
    public static EventSystemV2 ESV2
    {
        get
        {
            return eventSystemV2;
        }
    }
    //singleton
    protected override void Awake()
    {
        base.Awake();
        eventSystemV2 = this;
    }

    
}
