using System.Collections;
using MyClasses;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Scene change with a fade: half the duration fading out to the colour (the music fades down with
/// it), then the scene loads, then the other half fading back in. A request made while a fade is
/// running changes the scene that fade loads, so the latest request wins.
/// </summary>
public static class Transition
{
    private static Fader fader;
    private static string pendingScene;
    private static bool isFading;

    /// <summary>
    /// The colour currently over the screen; its alpha goes 0 → 1 → 0 during a transition.
    /// </summary>
    public static Color FadeColor { get; private set; }

    public static void LoadLevel(string sceneName, float duration, Color fadeColor, AudioController audio)
    {
        pendingScene = sceneName;
        if (isFading)
        {
            return;
        }
        if (fader == null)
        {
            GameObject go = new GameObject("Transition");
            Object.DontDestroyOnLoad(go);
            fader = go.AddComponent<Fader>();
        }
        isFading = true;
        fader.StartCoroutine(Fade(Mathf.Max(0f, duration), fadeColor, audio));
    }

    private static IEnumerator Fade(float duration, Color fadeColor, AudioController audio)
    {
        float half = duration / 2f;
        if (audio != null && audio.volumeDown != null)
        {
            audio.FadeDown(half);
        }
        yield return FadeTo(fadeColor, 0f, 1f, half);

        string sceneName = pendingScene;
        isFading = false;
        PhoenixDebug.Log("SCENE", "Transition loads " + sceneName);
        SceneManager.LoadScene(sceneName);

        if (audio != null && audio.volumeUp != null)
        {
            audio.FadeUp(half);
        }
        yield return FadeTo(fadeColor, 1f, 0f, half);
    }

    private static IEnumerator FadeTo(Color color, float fromAlpha, float toAlpha, float time)
    {
        float elapsed = 0f;
        while (elapsed < time)
        {
            color.a = Mathf.Lerp(fromAlpha, toAlpha, elapsed / time);
            FadeColor = color;
            yield return null;
            elapsed += Time.deltaTime;
        }
        color.a = toAlpha;
        FadeColor = color;
    }

    /// <summary>
    /// Runs the fades; it outlives scene loads.
    /// </summary>
    private class Fader : MonoBehaviour
    {
    }
}
