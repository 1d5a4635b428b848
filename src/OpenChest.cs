/*
 * On the first mouse press after the object is enabled, asks the game controller to open the
 * chest. A coroutine then shows the menu 1.8 seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OpenChest : MonoBehaviour
{
    [SerializeField] private GameObject Menu;

    private bool isClick;

    private void OnEnable()
    {
        // Re-enabling the object re-arms the click, so each activation opens one chest.
        isClick = false;
    }

    private void Update()
    {
        if(!isClick && Input.GetMouseButtonDown(0))
        {
            isClick = true;
            GameController.Instance.OpenChest();
            StartCoroutine(RemoveBlockRaycast());
        }
    }

    IEnumerator RemoveBlockRaycast ()
    {
        yield return new WaitForSeconds(1.8f);
        Menu.SetActive(true);

    }


}
