// Stand-in for UnityEngine's RectTransformUtility (screen point to rect-local point, overlay canvas) and the Camera it takes.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
    }

    public static class RectTransformUtility
    {
        // With no camera (a Screen Space Overlay canvas) world space is screen space.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 p = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, 0f));
            localPoint = new Vector2(p.x, p.y);
            return true;
        }
    }
}
