/*
 * Repop reactivates every object in Coins, using the length that Start cached from the array.
 */
using UnityEngine;

public class CoinsManager : MonoBehaviour
{
    [SerializeField] GameObject[] Coins;
    private int length;

    public void Start()
    {
        length = Coins.Length;
    }

    public void Repop()
    {
        int index = Random.Range(2, length);
        Coins[0].SetActive(true);
        for (int i = 1; i < length; i++)
        {
            Coins[i].SetActive(true);
        }
    }
}
