// Stand-in for the Unity engine's UI module (not the engine itself): the controls as the app's
// scripts call them, with no rendering. See the README.
namespace UnityEngine
{
    /// <summary>The root of the UI: the stand-in draws nothing.</summary>
    public class Canvas : Behaviour
    {
    }
}

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake()
        {
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.EventSystems;

    /// <summary>No mesh is ever drawn here.</summary>
    public class VertexHelper
    {
        public void Clear()
        {
        }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEngine.Events.UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public abstract class Graphic : UIBehaviour
    {
        public bool raycastTarget = true;
        protected bool useLegacyMeshGeneration { get; set; }

        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
        }
    }
}
