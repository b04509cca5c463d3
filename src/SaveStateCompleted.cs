/// <summary>
/// Reports whether a save state was written.
/// </summary>
public delegate void SaveStateCompleted(bool success);
