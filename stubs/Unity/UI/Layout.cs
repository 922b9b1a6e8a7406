// Stand-in for UnityEngine.UI's GridLayoutGroup and AspectRatioFitter: they keep their layout settings.
namespace UnityEngine.UI
{
    public class GridLayoutGroup : MonoBehaviour
    {
        public Vector2 cellSize = new Vector2(100f, 100f);
        public Vector2 spacing = new Vector2(0f, 0f);
        public int constraintCount = 2;
    }

    public class AspectRatioFitter : MonoBehaviour
    {
        public float aspectRatio = 1f;
    }
}
