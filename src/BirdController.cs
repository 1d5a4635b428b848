/*
 * Moves the object right at a constant speed and wraps it back to xToGoBack, at depth 1, once it
 * passes xToReset.
 */
using UnityEngine;

public class BirdController : MonoBehaviour
{
    [SerializeField] float speed;
    [SerializeField] float xToReset;
    [SerializeField] float xToGoBack;

    private void FixedUpdate()
    {
        transform.localPosition += Vector3.right * speed * Time.deltaTime;

        if (transform.localPosition.x > xToReset)
        {
            transform.localPosition = new Vector3(xToGoBack, transform.localPosition.y, 1);
        }
    }
}
