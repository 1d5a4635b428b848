/*
 * Scrolls a wave strip left at speed times one plus an eighth of the player's x velocity, so it
 * still moves when the player stops, and shifts it right by wavesSize once it passes -(10 +
 * wavesSize).
 */
using UnityEngine;

public class WaterController : MonoBehaviour
{

    [SerializeField] Rigidbody2D playerRigidbody;
    [SerializeField] private float speed = 1f;
    [SerializeField] private Transform waveTransf;
    [SerializeField] float wavesSize;
    private float wavesY;

    private void FixedUpdate()
    {
        waveTransf.localPosition += Vector3.left * speed * (1 + playerRigidbody.velocity.x/8) * Time.fixedDeltaTime;
        if (waveTransf.localPosition.x < -(10 + wavesSize))
        {
            waveTransf.localPosition += Vector3.right * wavesSize;
        }
    }
}
