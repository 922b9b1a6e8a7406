// Stand-in for UnityEngine's CanvasGroup and SpriteRenderer: they hold their alpha, raycast flag and colour.
namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool blocksRaycasts = true;
    }

    public class SpriteRenderer : Component
    {
        public Color color = new Color(1f, 1f, 1f, 1f);
    }
}
