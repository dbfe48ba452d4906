using UnityEngine;

/// <summary>
/// Walks a villager round its trajectory: point after point, facing the next one, and from the
/// last back to the first.
/// </summary>
public class VillagerMovement : MonoBehaviour
{
    [SerializeField] private float speed = 1.5f;

    private Transform[] trajectory;
    private int nextPoint;

    public void SetTrajectory(Transform[] points)
    {
        trajectory = points;
        nextPoint = 0;
    }

    private void Update()
    {
        if (trajectory == null || trajectory.Length == 0)
            return;

        Vector3 point = trajectory[nextPoint].position;
        transform.position = Vector3.MoveTowards(transform.position, point, speed * Time.deltaTime);
        if (transform.position == point)
        {
            nextPoint = (nextPoint + 1) % trajectory.Length;
            return;
        }

        point.y = transform.position.y;
        transform.LookAt(point);
    }
}
