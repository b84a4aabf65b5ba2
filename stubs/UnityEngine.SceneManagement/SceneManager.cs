// Stand-in for Unity's UnityEngine.SceneManagement: Scene and SceneManager. There are no scene files:
// the host fills SceneManager.SceneBuilder, which creates a scene's objects from its name.
// LoadScene takes effect, as in Unity, after the current frame (or, called between frames, at the
// start of the next EngineLoop.Frame()): the active scene's root objects that are not
// DontDestroyOnLoad are destroyed, a new active Scene of that name is made, then SceneBuilder(name)
// runs (every object it creates belongs to that scene; Awake/OnEnable wait until it returns, then run
// in creation order). LoadSceneAsync does the same on a following frame, once allowSceneActivation
// is true (progress stays at 0.9 until then).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal readonly int m_Handle;
        readonly string m_Name;
        internal Scene(int handle, string name) { m_Handle = handle; m_Name = name; }
        public string name => m_Name;

        public GameObject[] GetRootGameObjects()
        {
            int h = m_Handle;
            return Engine.Objects.Where(g => g.transform.parent is null && g.m_Scene.m_Handle == h).ToArray();
        }
        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            rootGameObjects.AddRange(GetRootGameObjects());
        }
    }

    public class SceneManager
    {
        static int s_NextHandle = 1;
        internal static Scene s_Active = new Scene(s_NextHandle++, "");
        internal static readonly Scene DontDestroyScene = new Scene(-1, "DontDestroyOnLoad");
        static string s_Pending;

        // Host-facing: builds a scene's objects from its name.
        public static Action<string> SceneBuilder;

        internal static Scene CreationScene => s_Active;
        public static Scene GetActiveScene() => s_Active;

        public static void LoadScene(string sceneName) => s_Pending = sceneName;

        public static AsyncOperation LoadSceneAsync(string sceneName) => new AsyncOperation(op =>
        {
            op.progress = 0.9f;
            if (!op.allowSceneActivation) return false;
            Load(sceneName);
            return true;
        });

        internal static void ProcessPending()
        {
            var name = s_Pending;
            s_Pending = null;
            if (name != null) Load(name);
        }

        static void Load(string name)
        {
            var old = s_Active.m_Handle;
            foreach (var go in Engine.Objects.ToArray())
                if (go && go.transform.parent is null && go.m_Scene.m_Handle == old) Engine.DestroyNow(go);
            s_Active = new Scene(s_NextHandle++, name);
            Engine.Suspend();
            try { SceneBuilder?.Invoke(name); }
            catch (Exception e) { Debug.LogException(e); }
            finally { Engine.Resume(); }
        }

        internal static void Reset()
        {
            s_Active = new Scene(s_NextHandle++, "");
            s_Pending = null;
        }
    }
}
