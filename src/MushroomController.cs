/*
 * Makes a mushroom react when the player lands on it. A trigger entry marks the next bounce as
 * perfect, tells the player, and for a golden mushroom multiplies the player's force by
 * coefGoldenMultiply; a collision then plays PerfectBounce or Bounce. After one second the
 * animator is rebound and both flags clear, so further collisions in that second are ignored.
 */
using System.Collections;
using UnityEngine;

public class MushroomController : MonoBehaviour
{
    [SerializeField]
    private PlayerController
        playerController;

    [SerializeField]
    private Animator
        mushroomAnimator;

    [SerializeField]
    private bool
        _isGolden;

    private bool
    _hasBeenTouch,
    _isPerfect;

    [SerializeField]
    private float
        coefGoldenMultiply = 1.5f;

    void OnCollisionEnter2D( Collision2D collision )
    {
        if ( !_hasBeenTouch ) StartCoroutine( GetTouched() );
    }

    void OnTriggerEnter2D( Collider2D collision )
    {
        _isPerfect = true;

        this.playerController.SetPerfect();
        if ( this._isGolden ) this.playerController.MultiplyCoefForce( this.coefGoldenMultiply );
    }

    IEnumerator GetTouched()
    {
        this.mushroomAnimator.enabled = true;

        // The perfect animation plays only if the trigger fired before this collision.
        if ( _isPerfect ) mushroomAnimator.SetTrigger( "PerfectBounce" );
        else mushroomAnimator.SetTrigger( "Bounce" );

        _hasBeenTouch = true;

        yield return new WaitForSeconds( 1 );

        mushroomAnimator.enabled = false;
        mushroomAnimator.Rebind();

        this._isPerfect = false;
        this._hasBeenTouch = false;
    }
}
