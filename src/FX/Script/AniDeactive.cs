/*
 * Deactivates its GameObject once the clip of the first child Animation has played out, counting
 * from each enable; inactive children are searched too.
 */
using System.Collections;
using UnityEngine;

public class AniDeactive : MonoBehaviour
{
    private void OnEnable()
    {
        var ani = transform.GetComponentInChildren<Animation>(true);
        StartCoroutine(CoWaitAndDeactive(ani));
    }

    IEnumerator CoWaitAndDeactive(Animation ani)
    {
        yield return new WaitForSeconds(ani.clip.length);
        gameObject.SetActive(false);
    }
}
