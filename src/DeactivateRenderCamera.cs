/*
 * On start, waits one second of scaled game time, then deactivates its own GameObject.
 */
using System.Collections;
using UnityEngine;

public class DeactivateRenderCamera : MonoBehaviour
{
   
    void Start()
    {
        StartCoroutine(DeactivateBackground());
    }

    IEnumerator DeactivateBackground()
    {
        yield return new WaitForSeconds(1.0f);

        gameObject.SetActive(false);
    }
}
