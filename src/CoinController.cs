/*
 * Any trigger contact adds one coin and hides this coin.
 */
using UnityEngine;

public class CoinController : MonoBehaviour
{
    private void OnTriggerEnter2D(Collider2D collision)
    {
        GameController.Instance.AddCoins(1, false);
        gameObject.SetActive(false);
    }
}
