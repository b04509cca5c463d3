/*
 * A singleton that lasts across scenes and maps event names to UnityEvents. Static methods add,
 * remove and fire listeners by name without the caller holding a reference.
 */
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine;

public class EventManager : MonoBehaviour 
{
    
    private Dictionary<string, UnityEvent> eventDictionary;

    private static EventManager eventManager;

    public EventManager(){
        
    }
    
    /// <summary>
    /// The first access finds a component in the scene and creates its dictionary. It returns null
    /// when no EventManager exists.
    /// </summary>
    public static EventManager instance
    {
        get
        {
            if (!eventManager)
            {
                eventManager = FindObjectOfType(typeof(EventManager)) as EventManager;

                if (eventManager)
                {
                    eventManager.Init ();
                }
            }

            return eventManager;
        }
    }
    void Awake(){
        // A second EventManager in a later scene destroys itself, so listeners stay on the first
        // one.
        if (instance && instance.gameObject != gameObject)
        {
            Destroy(gameObject);
            return;
        }
        DontDestroyOnLoad (gameObject);
    }
    void Init ()
    {
        if (eventDictionary == null)
        {
            eventDictionary = new Dictionary<string, UnityEvent>();
        }
    }

    /// <summary>
    /// The first listener for a name creates that name's UnityEvent. Later listeners join the same
    /// event.
    /// </summary>
    public static void StartListening (string eventName, UnityAction listener)
    {
        UnityEvent thisEvent = null;
        if (instance.eventDictionary.TryGetValue (eventName, out thisEvent))
        {
            thisEvent.AddListener (listener);
        }
        else
        {
            thisEvent = new UnityEvent ();
            thisEvent.AddListener (listener);
            instance.eventDictionary.Add (eventName, thisEvent);
        }
    }

    public static void StopListening (string eventName, UnityAction listener)
    {
        // Returns when no instance has been cached yet, so stopping before any use does nothing.
        if (eventManager == null) return;
        UnityEvent thisEvent = null;
        if (instance.eventDictionary.TryGetValue (eventName, out thisEvent))
        {
            thisEvent.RemoveListener (listener);
        }
    }

    public static void TriggerEvent (string eventName)
    {
        UnityEvent thisEvent = null;
        // Firing a name with no instance or no listeners does nothing.
        if (instance && instance.eventDictionary.TryGetValue (eventName, out thisEvent))
        {
            thisEvent.Invoke ();
        }
    }
}
