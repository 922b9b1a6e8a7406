/*
 * Spawns decorative clouds that drift to the right. Two clouds start at random x positions so the
 * sky is not empty at launch. After that, one cloud spawns at the left edge, the negative of
 * xStartEnd, after 2 seconds and then every 5 to 24 seconds.
 */
using UnityEngine;

public class CloudGeneratorScript : MonoBehaviour
{
    [SerializeField] private GameObject[] clouds;

    [SerializeField] private float xStartEnd;

    private void Start()
    {
        SpawnCloud(true);
        SpawnCloud(true);
        Invoke(nameof(AttemptSpawn), 2f);
    }

    private void AttemptSpawn()
    {
        SpawnCloud();
        Invoke(nameof(AttemptSpawn), Random.Range(5, 25));
    }

    private void SpawnCloud(bool first = false)
    {
        var cloud = Instantiate(clouds[Random.Range(0, clouds.Length)]);
        var yPosition = Random.Range(0f, 4f);
        var scale = Random.Range(0.8f, 1.5f);
        cloud.transform.position = new Vector3(first ? Random.Range(xStartEnd * -1, xStartEnd) : xStartEnd * -1,
            yPosition);
        cloud.transform.localScale = new Vector2(scale, scale);
        var speed = Random.Range(0.25f, 1f);
        cloud.GetComponent<CloudScript>().StartFloating(speed, xStartEnd);
    }
}
