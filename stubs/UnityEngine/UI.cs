// Stand-in for the Unity engine, which can't be had here: UI, events, scenes and the pointer over UI.
using System.Collections.Generic;

namespace UnityEngine.Events {
    public delegate void UnityAction();

    public class UnityEvent {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) {
            listeners.Add(call);
        }

        public void Invoke() {
            foreach (var call in listeners.ToArray())
                call();
        }
    }
}

namespace UnityEngine.UI {
    public class Text : Behaviour {
        public string text = "";
    }

    public class Button : Behaviour {
        public Events.UnityEvent onClick = new Events.UnityEvent();
    }
}

namespace UnityEngine.SceneManagement {
    public static class SceneManager {
        internal static readonly Dictionary<int, System.Action> scenes = new Dictionary<int, System.Action>();
        internal static int requested = -1;

        // The host says what builds the scene of that index.
        public static void Register(int sceneBuildIndex, System.Action build) {
            scenes[sceneBuildIndex] = build;
        }

        // At the end of the frame every object goes and the scene is built anew.
        public static void LoadScene(int sceneBuildIndex) {
            requested = sceneBuildIndex;
        }
    }
}

namespace UnityEngine.EventSystems {
    public class EventSystem : MonoBehaviour {
        // The host says which UI element the pointer is on, for one frame.
        public static GameObject uiUnderPointer;

        public static EventSystem current => Engine.FindActive<EventSystem>(e => true);

        public bool IsPointerOverGameObject() => uiUnderPointer && uiUnderPointer.activeInHierarchy;
    }
}
