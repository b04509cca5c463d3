/// <summary>
/// Listener of a MultiEvent. data is the event's payload, or null when the event was raised off
/// the main thread.
/// </summary>
public delegate void EventDelegate(MultiEvent e, object data);
