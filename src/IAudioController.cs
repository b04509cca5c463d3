using UnityEngine;

/// <summary>
/// Music and sound effects: music on/off and volume kept in PlayerPrefs, snapshot fades, and
/// one-shot effects.
/// </summary>
public interface IAudioController
{
    void SetMusicValue(float value);
    void TurnOn();
    void TurnOff();
    bool IsTurnOn();
    float GetValue();
    void FadeUp(float fadeTime);
    void FadeDown(float fadeTime);
    void PlayMusic(AudioClip sound);
    void StopMusic();
    void PlaySfx(AudioClip clip);
    void PlaySfx(SFX_ID id);
}
