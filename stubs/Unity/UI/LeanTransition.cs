// Stand-in for Lean Transition: a transition method component and the graphic-colour transition (LeanGraphicColor).
using UnityEngine;
using UnityEngine.UI;

namespace Lean.Transition
{
    public abstract class LeanMethod : MonoBehaviour
    {
        public abstract void BeginThisTransition();
    }
}

namespace Lean.Transition.Method
{
    // Fades Data.Target's colour to Data.Value over Data.Duration seconds.
    public class LeanGraphicColor : LeanMethod
    {
        [System.Serializable]
        public class State
        {
            public Graphic Target;
            public Color Value = new Color(1f, 1f, 1f, 1f);
            public float Duration;
        }

        public State Data = new State();

        private Graphic target;
        private Color from;
        private float elapsed;
        private bool running;

        public override void BeginThisTransition()
        {
            target = Data.Target;
            if (target == null) return;
            from = target.color;
            elapsed = 0f;
            running = true;
            if (Data.Duration <= 0f) Step(0f);
        }

        protected internal override void EngineUpdate()
        {
            if (running) Step(Time.deltaTime);
        }

        private void Step(float dt)
        {
            if (target == null) { running = false; return; }
            elapsed += dt;
            // k grows linearly with elapsed time, because this stub has no Ease or Blend setting,
            // unlike Lean Transition's LeanGraphicColor.
            float k = Data.Duration <= 0f ? 1f : Mathf.Clamp01(elapsed / Data.Duration);
            target.color = Color.Lerp(from, Data.Value, k);
            if (k >= 1f) running = false;
        }
    }
}
