// Stand-in for the Unity engine's scene, UI and input modules, not the engine itself: only what the
// scripts in src/ call.
using System;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        /// <summary>
        /// No scene content is loaded: the operation is done a frame later.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            Debug.Log("Loading scene " + sceneName);
            return new AsyncOperation { doneFrame = Engine.frame + 1 };
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text { get; set; }
    }
}

namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        public struct CallbackContext
        {
        }

        public event Action<CallbackContext> performed;

        public bool enabled { get; private set; }

        public void Enable() => enabled = true;

        public void Disable() => enabled = false;

        /// <summary>
        /// The host's part, not a Unity API: a press of the bound control raises performed while enabled.
        /// </summary>
        public void Press()
        {
            if (enabled) performed?.Invoke(new CallbackContext());
        }
    }
}
