// Stand-in for the Easy Movie Texture player component (global MediaPlayerCtrl): "plays" a clip in game time, nothing is drawn or heard.
using System;
using UnityEngine;

/// <summary>
/// Load only marks the clip pending; the next Update raises OnReady, and Play works only after
/// that. While playing, position advances by Time.deltaTime, OnEnd fires after ClipLength seconds
/// unless m_bLoop restarts it, and SetVolume only stores the value.
/// </summary>
public class MediaPlayerCtrl : MonoBehaviour
{
    public enum MEDIAPLAYER_ERROR { MEDIA_ERROR_UNKNOWN = 1 }
    enum State { NotReady, Ready, Playing, Paused, Stopped, End }

    /// <summary>Game seconds one clip lasts.</summary>
    const float ClipLength = 1f;

    public bool m_bLoop;
    public Action OnReady;
    public Action OnEnd;
    public Action OnVideoFirstFrameReady;
    public Action<MEDIAPLAYER_ERROR, MEDIAPLAYER_ERROR> OnVideoError;

    State state = State.NotReady;
    string clip;
    bool readyPending, firstFramePending;
    float position, volume = 1f;

    public void Load(string fileName)
    {
        clip = fileName;
        state = State.NotReady;
        position = 0f;
        readyPending = true;
        firstFramePending = true;
    }

    public void Play()
    {
        if (clip == null || state == State.NotReady) return;
        if (state == State.End || state == State.Stopped) position = 0f;
        state = State.Playing;
    }

    public void Pause() { if (state == State.Playing) state = State.Paused; }

    public void Stop()
    {
        if (state == State.NotReady) readyPending = false;
        state = State.Stopped;
        position = 0f;
    }

    public void SetVolume(float v) { volume = v; }

    void Update()
    {
        if (readyPending)
        {
            readyPending = false;
            state = State.Ready;
            OnReady?.Invoke();
            return;
        }
        if (state != State.Playing) return;
        if (firstFramePending)
        {
            firstFramePending = false;
            OnVideoFirstFrameReady?.Invoke();
        }
        position += Time.deltaTime;
        if (position < ClipLength) return;
        if (m_bLoop) { position = 0f; return; }
        state = State.End;
        OnEnd?.Invoke();
    }
}
