/*
 * Moves a cloud right at its given speed in world units per second and destroys it once x passes
 * the end position.
 */
using UnityEngine;

public class CloudScript : MonoBehaviour
{
    private float _speed;

    private float _xEnd;

    public void StartFloating(float speed, float xEnd)
    {
        _speed = speed;
        _xEnd = xEnd;
    }

    private void Update()
    {
        var transform1 = transform;
        transform1.Translate(Vector3.right * (Time.deltaTime * _speed));
        if (transform1.position.x > _xEnd) Destroy(gameObject);
    }
}
