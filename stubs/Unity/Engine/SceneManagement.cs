// Stand-in for the Unity engine (UnityEngine.SceneManagement): the host's registered scenes, loaded one at a time.
using System;
using StandIn;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene : IEquatable<Scene>
    {
        readonly int handleValue, index;
        internal Scene(int handle, int buildIndex) { handleValue = handle; index = buildIndex; }

        public int handle { get { return handleValue; } }
        public int buildIndex { get { return index; } }
        public string name
        {
            get
            {
                if (handleValue == -1) return "DontDestroyOnLoad";
                return index >= 0 && index < Engine.scenes.Count ? Engine.scenes[index].Key : null;
            }
        }
        public bool isLoaded { get { return handleValue == -1 || (handleValue != 0 && handleValue == Engine.activeHandle); } }
        public bool IsValid() { return handleValue != 0; }
        public int rootCount { get { return GetRootGameObjects().Length; } }
        public GameObject[] GetRootGameObjects() { return isLoaded ? Engine.RootsOf(handleValue) : new GameObject[0]; }

        public bool Equals(Scene o) { return handleValue == o.handleValue; }
        public override bool Equals(object o) { return o is Scene s && Equals(s); }
        public override int GetHashCode() { return handleValue; }
        public static bool operator ==(Scene a, Scene b) { return a.handleValue == b.handleValue; }
        public static bool operator !=(Scene a, Scene b) { return a.handleValue != b.handleValue; }
    }

    public class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        internal static void RaiseLoaded(Scene s)
        {
            if (sceneLoaded == null) return;
            foreach (UnityAction<Scene, LoadSceneMode> h in sceneLoaded.GetInvocationList())
            {
                try { h(s, LoadSceneMode.Single); } catch (Exception e) { Debug.LogException(e); }
            }
        }

        public static int sceneCount { get { return Engine.activeIndex < 0 ? 0 : 1; } }
        public static int sceneCountInBuildSettings { get { return Engine.scenes.Count; } }
        public static Scene GetActiveScene() { return new Scene(Engine.activeHandle, Engine.activeIndex); }
        public static Scene GetSceneAt(int index) { return GetActiveScene(); }
        public static Scene GetSceneByName(string name) { Scene s = GetActiveScene(); return s.name == name ? s : default(Scene); }
        public static Scene GetSceneByBuildIndex(int buildIndex) { Scene s = GetActiveScene(); return s.buildIndex == buildIndex ? s : default(Scene); }

        static int IndexOf(string sceneName)
        {
            for (int i = 0; i < Engine.scenes.Count; i++) if (Engine.scenes[i].Key == sceneName) return i;
            Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
            return -1;
        }
        static bool Valid(int i)
        {
            if (i >= 0 && i < Engine.scenes.Count) return true;
            if (i >= 0) Debug.LogError("Scene with build index " + i + " couldn't be loaded because it has not been added to the build settings");
            return false;
        }

        /// <summary>Loads at the end of the current frame (at once when called between frames).</summary>
        public static void LoadScene(string sceneName) { LoadScene(IndexOf(sceneName)); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { LoadScene(IndexOf(sceneName)); }
        public static void LoadScene(int sceneBuildIndex) { if (Valid(sceneBuildIndex)) Engine.RequestLoad(sceneBuildIndex); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { LoadScene(sceneBuildIndex); }

        /// <summary>Progress climbs to 0.9 over two frames; the scene is switched at the end of a frame once activation is allowed.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(IndexOf(sceneName)); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return LoadSceneAsync(IndexOf(sceneName)); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            if (!Valid(sceneBuildIndex)) return null;
            return Engine.RequestLoadAsync(sceneBuildIndex);
        }
    }
}
