/*
 * Drives the bouncing player through one force coefficient. Each collision starts Jump, which
 * scores the landing, raises or lowers the coefficient depending on whether SetPerfect was called,
 * clamps it, and launches the body at a fixed angle. A click calls Dive, which pushes straight
 * down with force that grows with the last recorded height. Init resets state for a new run and
 * swaps particle sets if a skin change is pending.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PeldeLix.Tools.Extensions;
using UnityEngine.EventSystems;

public class PlayerController : MonoBehaviour
{
	[SerializeField] private float angle = 60;
	[SerializeField] private float initJumpForce = 8;
	[SerializeField] private float coefForceOnPerfect = 1.2f;
	[SerializeField] private float reduceForceOnExitPerfect = 1.5f;
	[SerializeField] private float coefDiveForceByHauteur = 2.5f;
	[SerializeField] private float maxForce = 3.8f;
	[SerializeField] private float minForce = 1.2f;
	[SerializeField] private float timeBeforeDiveAgain = 0.3f;
	[SerializeField] private float minDiveForce = 20;
	[SerializeField] private float gravityscale= 3;
	[SerializeField] private float vitesseFade = 0.1f;
	[SerializeField] private float speedRotate = 1;

	[SerializeField] private ParticleSystem particleSystemCombo1, particleSystemCombo2, particleSystemCombo3, particleSystemCombo4;
	[SerializeField] private Skin skin;
	[SerializeField] private GameObject fireBall;
	[SerializeField] private GameObject HammerEffects;
	[SerializeField] private GameObject trail;
	[SerializeField] private GameObject[] FxDive1, FxDive2, FxDive3, FxDive4;
	[SerializeField] private SpriteRenderer fadeSprite;
	[SerializeField] private Rigidbody2D playerRigidBody;
	[SerializeField] private Transform PlayerVisual;
	[SerializeField] private GameObject ParticlesSystems;

	private GameController gameController;
	private BackgroundController backgroundController;
	/// <summary>
	/// Assigned in Start, so it is null until an instance has started.
	/// </summary>
	public static PlayerController Instance;

	[HideInInspector] public 
	bool _gameStart;
	private bool  _isPerfect,
				 _tutoActivate,
				  _firstDive = true,
				 _diving,
				 _changeSkin,
				 _canDive = true;

	/// <summary>
	/// _currentForceCoef scales the jump impulse, and PatternController reads it through
	/// GetCurrentForce to pick difficulty.
	/// </summary>
	private float  _currentPosY,
				   _currentForceCoef = 1,
				    _alphaReset;

	private int indexDiveFx;
	private GameObject newParticle;
	private bool isFirstMushroom;

	void Start()
	{
		Instance = this;
		gameController = GameController.Instance;
		backgroundController = BackgroundController.Instance;
		// Starting alpha of the fade sprite; each Init restores it before fading out again.
		_alphaReset = fadeSprite.color.a;
		StopParticle();
	}

    public void Init()
	{
		_canDive = true;
		isFirstMushroom = true;
		_isPerfect = false;
		_diving = false;
		StopPlayer();
		playerRigidBody.position = Vector2.zero;
		_firstDive = true;

        if (_changeSkin)
        {
            ChangeParticle();
        }

		Color c = fadeSprite.color;
		c.a = _alphaReset;
		fadeSprite.color = c; 
		// Lowers alpha every 0.01 s until SetAlpha cancels itself.
		InvokeRepeating("SetAlpha", 0, 0.01f);
	}

    void SetAlpha()
    {
        // The check runs before the decrement, so the last call takes alpha one step below 0. With
        // vitesseFade 0.1, each call subtracts 0.001, so fading from alpha 1 takes about 1000
        // calls.
        if (fadeSprite.color.a <= 0)
        {
            CancelInvoke("SetAlpha");
        }

		Color c = fadeSprite.color;
		c.a -= vitesseFade / 100;
		fadeSprite.color = c;
	}

    /// <summary>
    /// Freezes the body and reopens diving. SlowMoController calls this without an argument, so the
    /// coefficient drops to 1 when the tutorial pause starts.
    /// </summary>
    public void StopPlayer(float currentForce = 1)
	{
		_diving = false;
		_canDive = true;
		_currentForceCoef = currentForce;
		playerRigidBody.velocity = Vector2.zero;
		playerRigidBody.gravityScale = 0;
		StopParticle(true);
	}

	/// <summary>
	/// Turning gravity back on also sets _gameStart, which enables input in Update and rotation in
	/// FixedUpdate.
	/// </summary>
	public void SetGravity()
	{
		trail.SetActive(true);
		playerRigidBody.gravityScale = gravityscale;
		_gameStart = true;
	}

	public float GetCurrentForce()
	{
		return _currentForceCoef;
	}

	public float GetCurrentPosY()
	{
		return _currentPosY;
	}

	void Update() 
	{
		if (!_gameStart) return;
		// A dive needs the post-jump cooldown to have ended, no active tutorial and no selected UI
		// element, so UI clicks don't trigger dives.
		if (Input.GetMouseButtonDown(0) && _canDive && !_tutoActivate && EventSystem.current.currentSelectedGameObject == null)
        {
			Dive();
		}
	}

	void FixedUpdate()
	{
		// While diving, _currentPosY is not updated, so Dive uses the height from the last
		// non-diving physics step.
		if (_diving || !_gameStart)
		{
			PlayerVisual.localEulerAngles = Vector3.zero;
			return;
		}

		PlayerVisual.Rotate(Vector3.back * speedRotate * playerRigidBody.velocity.magnitude * Time.deltaTime);
		_currentPosY = playerRigidBody.position.y;
	}

	public void Dive(float coef = -1)
	{
		_diving = true;
		SlowMoController.Instance.UnSlow();
		// Bonus height levels 2 to 5 pick one of four effect arrays; other values show none.
		// indexDiveFx cycles 0, 1, 2, so each array needs three entries. Toggling the object off
		// and on restarts the effect.
		switch (gameController.GetBonusHauteur())
		{
			case 2:
				FxDive1[indexDiveFx].transform.position = transform.position;
				FxDive1[indexDiveFx].SetActive(false);
				FxDive1[indexDiveFx].SetActive(true);
				break;
			case 3:
				FxDive2[indexDiveFx].transform.position = transform.position;
				FxDive2[indexDiveFx].SetActive(false);
				FxDive2[indexDiveFx].SetActive(true);
				break;
			case 4:
				FxDive3[indexDiveFx].transform.position = transform.position;
				FxDive3[indexDiveFx].SetActive(false);
				FxDive3[indexDiveFx].SetActive(true);
				break;
			case 5:
				FxDive4[indexDiveFx].transform.position = transform.position;
				FxDive4[indexDiveFx].SetActive(false);
				FxDive4[indexDiveFx].SetActive(true);
				break;
		}

		playerRigidBody.velocity = Vector2.zero;
		// With coefDiveForceByHauteur 2.5, height 10 gives 25, while height 4 gives 10 and is
		// raised to minDiveForce 20.
		var dive = coefDiveForceByHauteur * _currentPosY;

		if (dive < minDiveForce)
			dive = minDiveForce;

		// Only a positive coef replaces the coefficient; the default -1 keeps it. SlowMoController
		// passes 1.7.
		if (coef > 0)
			_currentForceCoef = coef;

		playerRigidBody.AddForce(dive * Vector2.down, ForceMode2D.Impulse);
		_canDive = false;
		indexDiveFx++;

		if (indexDiveFx == 3)
			indexDiveFx   = 0;

		if (_firstDive)
		{
			_firstDive = false;
		}
	}

	/// <summary>
	/// Scores first, then adjusts the coefficient. A coefficient of 2 becomes 2.4 on a perfect
	/// landing or about 1.33 otherwise. The first mushroom of a run overrides the result with 1.8,
	/// and the clamp to minForce and maxForce comes last.
	/// </summary>
	IEnumerator Jump()
	{
		gameController.AddToScore(_isPerfect);
		_canDive = false;
		StopParticle();
		if (_isPerfect)
			_currentForceCoef *= coefForceOnPerfect;
		else
			_currentForceCoef /= reduceForceOnExitPerfect;

		backgroundController.ChangeWorld(playerRigidBody.position.x, false);

		if (isFirstMushroom)
		{
			_currentForceCoef = 1.8f;
			isFirstMushroom = false;
		}

		_currentForceCoef = Mathf.Clamp(_currentForceCoef, minForce, maxForce);
		playerRigidBody.velocity = Vector2.zero;

		var rot = Quaternion.AngleAxis(angle, Vector3.forward);
		// Right rotated by angle around z; at 60° the direction is (0.5, 0.866), scaled by
		// initJumpForce and the coefficient.
		var force = rot * (Vector3.right) * initJumpForce * _currentForceCoef;
		playerRigidBody.AddForce(force, ForceMode2D.Impulse);
		_isPerfect = false;
		_diving = false;
		// Diving stays blocked for timeBeforeDiveAgain after each bounce.
		yield return new WaitForSeconds(timeBeforeDiveAgain);
		_canDive = true;
	}

    /// <summary>
    /// Always stops every effect first. Level 4 also shows the fireball, and numbers outside 1 to 4
    /// leave everything stopped.
    /// </summary>
    public void PlayParticle(int num)
	{
		StopParticle();
        switch (num)
        {
			case 1:
				particleSystemCombo1.Play(true);
				break;
			case 2:
				particleSystemCombo2.Play(true);
				break;
			case 3:
				particleSystemCombo3.Play(true);
				break;
			case 4:
				fireBall.SetActive(true);
				particleSystemCombo4.Play(true);
				break;
			default:
				break;
		}
	}

    public void StopParticle(bool withTrail = false)
    {
        particleSystemCombo1.Stop();
        particleSystemCombo2.Stop();
        particleSystemCombo3.Stop();
        particleSystemCombo4.Stop();
        fireBall.SetActive(false);
		if (withTrail) trail.SetActive(false);
	}

	public void HammerEffect()
	{
		HammerEffects.transform.position = transform.position;
		HammerEffects.SetActive(false);
		HammerEffects.SetActive(true);
	}

	/// <summary>
	/// Every collision starts a Jump, whatever the other collider is.
	/// </summary>
	void OnCollisionEnter2D(Collision2D collision)
	{
		StartCoroutine(Jump());
	}

	public void SetPerfect()
	{
		_isPerfect = true;
	}

	public void MultiplyCoefForce(float coef)
	{
		_currentForceCoef *= coef;
	}

	/// <summary>
	/// Only records the new skin; the particle swap waits for the next Init.
	/// </summary>
	public void SkinHasBeenChange(Skin newSkin)
	{
		skin = newSkin;
		newParticle           = skin.prefabParticleSystems;
		_changeSkin		      = true;
	}

    public void ActivateTuto(bool tutoActivated)
	{
		_tutoActivate = tutoActivated;
	}

	/// <summary>
	/// Replaces the first child of ParticlesSystems with an instance of the skin's prefab. The
	/// instance's first four children become combo systems 1 to 4 in order, so the prefab needs
	/// four children with a ParticleSystem each. After this, newParticle holds the instance rather
	/// than the prefab.
	/// </summary>
	public void ChangeParticle()
	{
		Destroy(ParticlesSystems.GetChilds()[0]);
		newParticle                       = Instantiate(newParticle, ParticlesSystems.transform);

		particleSystemCombo1              = newParticle.GetChilds()[0].GetComponent<ParticleSystem>();
		particleSystemCombo2              = newParticle.GetChilds()[1].GetComponent<ParticleSystem>();
		particleSystemCombo3              = newParticle.GetChilds()[2].GetComponent<ParticleSystem>();
		particleSystemCombo4              = newParticle.GetChilds()[3].GetComponent<ParticleSystem>();

		_changeSkin = false;

	}
}
