// Stand-in for Lean GUI: LeanButton (OnClick, interactable), LeanWindow (on/off), LeanPulse, LeanDrag and LeanSnap holding their state.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Lean.Gui
{
    public class LeanButton : Selectable
    {
        public class ButtonEvent : UnityEvent { }

        // Listeners added at run time are not copied by Instantiate, as in Unity.
        private ButtonEvent onClick;

        public ButtonEvent OnClick => onClick ??= new ButtonEvent();
    }

    public class LeanWindow : MonoBehaviour
    {
        [SerializeField] private bool on;

        private UnityEvent onOn;
        private UnityEvent onOff;

        public UnityEvent OnOn => onOn ??= new UnityEvent();
        public UnityEvent OnOff => onOff ??= new UnityEvent();

        public bool On
        {
            get => on;
            set { if (value) TurnOn(); else TurnOff(); }
        }

        public void TurnOn()
        {
            if (on) return;
            on = true;
            OnOn.Invoke();
        }

        public void TurnOff()
        {
            if (!on) return;
            on = false;
            OnOff.Invoke();
        }
    }

    public class LeanPulse : MonoBehaviour
    {
        public class IntEvent : UnityEvent<int> { }

        // How many more pulses are allowed; -1 means no limit.
        public int RemainingPulses = -1;

        private IntEvent onPulse;

        public IntEvent OnPulse => onPulse ??= new IntEvent();

        public void Pulse()
        {
            if (RemainingPulses == 0) return;
            if (RemainingPulses > 0) RemainingPulses--;
            OnPulse.Invoke(RemainingPulses);
        }
    }

    public class LeanDrag : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class LeanSnap : MonoBehaviour
    {
        public float HorizontalIntervalPixel = 10f;
        public float HorizontalOffset;
        public float VerticalIntervalPixel = 10f;
        public float VerticalOffset;
    }
}
