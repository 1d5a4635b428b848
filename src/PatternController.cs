/*
 * Recycles two mushroom groups for an endless run. Each trigger moves the group the player has
 * left to distBetweenPattern past the other group's last mushroom, lays out its mushrooms from a
 * pattern chosen by the player's force and the score, and respawns its coins. MovePattern also
 * rescales mushrooms at distance thresholds and counter-scales the coins. Reset restores the
 * starting layout and must leave currentScale at initScale.
 */
using UnityEngine;

public class PatternController : MonoBehaviour
{
	[SerializeField] private bool testMode;
	/// <summary>
	/// True when pattern1 is the group to move on the next trigger; each trigger flips it.
	/// </summary>
	[HideInInspector] public bool onPattern1 = true;
	[SerializeField] private PlayerController playerController;
	[SerializeField] private Transform pattern1, pattern2;
	[SerializeField] private float distBetweenPattern = 8;
	[SerializeField] private Transform lastMushroom1, lastMushroom2;
	[SerializeField] private CoinsManager coinsManager1, coinsManager2, coinsManager3;
	[SerializeField] private Transform[] listMushroom1, listMushroom2;
	[SerializeField] private Vector3[] patternToTest, patternSimple;
	[SerializeField] private Pattern[] patternIntermediaire, patternHard, patternVeryHard;
	[SerializeField] private GameObject[] lightsMushroom;
	[SerializeField] private GameObject lightPlayer;
	[SerializeField] private SizeMushroomFloor[] sizeFloors;
	private Vector3 currentScale, initScale;
	private Vector3 coinsInitScale;
	private int count;
	private Vector3 pattern1InitPos, pattern2InitPos;

	void Start()
	{
		// Mushrooms per group. listMushroom2, patternSimple and every Pattern.pattern are indexed
		// up to this count, so each needs at least that many entries.
		count = listMushroom1.Length;
		pattern1InitPos = pattern1.position;
		pattern2InitPos = pattern2.position;
		// The first mushroom's scale is the baseline for both groups.
		initScale = listMushroom1[0].localScale;
		currentScale = initScale;
		coinsInitScale = coinsManager1.transform.localScale;
	}

	void OnTriggerEnter2D(Collider2D collision)
    {
		TriggerIt();
	}

    public void TriggerIt()
	{
        if (onPattern1)
        {
            // Only x is set, so the group lands at y 0, z 0. For example, group 2's last mushroom
            // at x 40 with distBetweenPattern 8 puts group 1 at x 48.
            pattern1.position = Vector3.right * (distBetweenPattern + lastMushroom2.position.x);
            onPattern1 = false;
            SelectPattern(listMushroom1);
            coinsManager1.Repop();
        }
        else
        {
            pattern2.position = Vector3.right * (distBetweenPattern + lastMushroom1.position.x);
            onPattern1 = true;
            SelectPattern(listMushroom2);
            coinsManager2.Repop();
        }
    }

    void SelectPattern(Transform[] listMushroom)
    {
        float force = playerController.GetCurrentForce();
        // Integer Range excludes the max, so this gives 0 to 99.
        int randomPattern = Random.Range(0, 100);


        // The branches are checked in order. Force up to 1.9 gets the simple layout. Force up to
        // 3, or any score below 80, gets intermediate. Only force above 3 with a score of at least
        // 80 reaches the third branch, which mixes hard and intermediate 50/50 up to 3.9. Above
        // that, very hard is used 70% of the time.
        if (force <= 1.9f)
        {
            for (int i = 0; i < count; i++)
            {
                listMushroom[i].localPosition = patternSimple[i];
            }
        }
        else if (force > 1.9f && force <= 3f || GameController.Instance.GetCurrentScore() < 80)
        {
            for (int i = 0; i < count; i++)
            {
                // Each pass redraws a pattern and relays every mushroom, so the last pass's layout
                // is the one that stays.
                MovePattern(listMushroom, patternIntermediaire);
            }
        }
        else if (force > 2.8f && force <= 3.9f)
        {
            if (randomPattern < 50)
            {
                MovePattern(listMushroom, patternHard);
            }
            else
            {
                MovePattern(listMushroom, patternIntermediaire);
            }
        }
        else
        {
            if (randomPattern < 70)
            {
                MovePattern(listMushroom, patternVeryHard);
            }
            else
            {
                MovePattern(listMushroom, patternHard);
            }
        }
    }

    void MovePattern(Transform[] listMushroom, Pattern[] patterns)
    {
        Pattern choosePattern = patterns[Random.Range(0, patterns.Length)];
        Vector3 scaleCoins = Vector3.one;

        // sizeFloors distances are compared against the player's x position.
        float playerDistance = playerController.transform.position.x;

        // In testMode, the chosen pattern's height spread is set to 0 and its positions are
        // replaced by patternToTest.
        if (testMode)
        {
            choosePattern.maxChampiHauteur = 0;
            choosePattern.pattern = patternToTest;
        }

        // A floor applies when the player's x has passed its distance and currentScale.x is still
        // at least its minimum. It draws a new x scale between its min and max, and the last
        // matching floor wins. The coins get the reciprocal scale: x 0.5 gives coins x 2. With no
        // match, the coins go back to scale 1.
        foreach (var sizeMush in sizeFloors)
        {
            if (playerDistance > sizeMush.distance && currentScale.x >= sizeMush.scaleMushroomMin.x)
            {
                currentScale = new Vector3(Random.Range(sizeMush.scaleMushroomMin.x, sizeMush.scaleMushroomMax.x), 1);
                scaleCoins.x = 1 / currentScale.x;
                scaleCoins.y = 1 / currentScale.y;
            }
        }

        for (int i = 0; i < count; i++)
        {
            // Random.Range(1,100) gives 1 to 99, so the second mushroom gets +0.7 on 49 of 99
            // draws. The scale is subtracted back afterwards, so the other mushrooms keep
            // currentScale. For example, 0.6 becomes 1.3 for that mushroom only.
            if (i == 1 && currentScale.x < 1 && Random.Range(1,100) < 50)
            {
                currentScale.x += .7f;
                listMushroom[i].localScale = currentScale;
                currentScale.x -= .7f;
            }
            else
                listMushroom[i].localScale = currentScale;
        }

        coinsManager1.transform.localScale = scaleCoins;
        coinsManager2.transform.localScale = scaleCoins;

        for (int i = 0; i < count; i++)
        {
            // Each mushroom sits at its pattern offset, raised by a random amount from 0 to
            // maxChampiHauteur.
            listMushroom[i].localPosition = choosePattern.pattern[i] + Vector3.up * Random.Range(0f, choosePattern.maxChampiHauteur);
        }
    }

    public void Reset()
    {
        onPattern1 = true;
        pattern1.position = pattern1InitPos;
        pattern2.position = pattern2InitPos;

        for (int i = 0; i < count; i++)
        {
            listMushroom1[i].localPosition = patternSimple[i];
        }

        for (int i = 0; i < count; i++)
        {
            listMushroom2[i].localPosition = patternSimple[i];
        }

        for (int i = 0; i < count; i++)
        {
            listMushroom1[i].localScale = initScale;
        }

        for (int i = 0; i < count; i++)
        {
            listMushroom2[i].localScale = initScale;
        }

        coinsManager1.transform.localScale = coinsInitScale;
        coinsManager2.transform.localScale = coinsInitScale;

        // coinsManager3 is respawned only here.
        coinsManager1.Repop();
        coinsManager2.Repop();
        coinsManager3.Repop();

        // MovePattern compares against currentScale, so the next run must start from initScale.
        currentScale = initScale;
    }

    /// <summary>
    /// Turns every mushroom light on and hides the player's light.
    /// </summary>
    public void ApplyLightMushroom()
	{
        foreach (GameObject go in lightsMushroom)
        {
            go.SetActive(true);
        }

        lightPlayer.SetActive(false);
    }
}
