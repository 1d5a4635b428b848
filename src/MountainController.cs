/*
 * Scrolls a mountain layer left at a speed scaled by a fifth of the player's horizontal velocity,
 * and jumps it from -xToReset back to +xToReset so it loops.
 */
using UnityEngine;

public class MountainController : MonoBehaviour
{
    [SerializeField] private Rigidbody2D playerRigidbody;
    [SerializeField] private float speed = 0.1f;
    [SerializeField] private Transform mountainTransf;
    [SerializeField] private float xToReset = 22.5f;

    private void FixedUpdate()
    {
        mountainTransf.localPosition += Vector3.left * speed * (playerRigidbody.velocity.x/5) * Time.fixedDeltaTime;
        
        if(mountainTransf.localPosition.x < -xToReset)
        {
            mountainTransf.localPosition = Vector3.right * xToReset;
        }
    }
}
