// Stand-in for UnityEngine.UI's Selectable and Button: interactable state, selection, and the click event the host invokes.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        // The one selected object, as the event system keeps it.
        internal static Selectable s_Selected;

        public bool interactable = true;

        public virtual void Select()
        {
            s_Selected = this;
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        // Listeners added at run time are not copied by Instantiate, as in Unity.
        private ButtonClickedEvent m_OnClick;

        public ButtonClickedEvent onClick
        {
            get => m_OnClick ??= new ButtonClickedEvent();
            set => m_OnClick = value;
        }
    }
}
