/*
 * Keeps this object at its starting position shifted right by the player's x, so it follows the
 * player only horizontally.
 */
using UnityEngine;

public class BottomLimitCamera : MonoBehaviour
{
    [SerializeField] private Transform _playerTransform;

    private Vector2 initPos;

    private void Start()
    {
        initPos = transform.position;
    }

    private void FixedUpdate()
    {
        transform.position = initPos + Vector2.right * _playerTransform.position.x;
    }
}
