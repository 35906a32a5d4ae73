/*
 * Plays a level-up animation on a UI parent. ShowEffect picks green or red stripes by attribute
 * name and starts a coroutine that spawns 5 rows of 23 stripes, one per frame. Each stripe is
 * tweened upward with DOTween, and after 5 seconds every child of this object is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class LevelUpEffect : MonoBehaviour {

	public GameObject stripePrefab;
	public Sprite[] greenStripes;
	public Sprite[] redStripes;

	/// <summary>
	/// The comparison is exact and case-sensitive: only "Health" or "Damage" start an effect, and
	/// "health", null or any other string does nothing.
	/// </summary>
	public void ShowEffect(string attribute)
    {
        if(attribute == "Health")
        {
            StartCoroutine(ShowGreenStripes());
        }

        if (attribute == "Damage")
        {
            StartCoroutine(ShowRedStripes());
        }
    }

    IEnumerator ShowGreenStripes()
    {
        Vector2 position = new Vector2(30, -1200);

        for(int i = 0; i < 5; i++)
        {
            // Every row restarts at (30, -1200), so the 5 rows cover the same place and differ
            // only in timing.
            position = new Vector2(30, -1200);
            for (int j = 0; j < 23; j++)
            {
                yield return new WaitForEndOfFrame();
                GameObject stripe = Instantiate(stripePrefab, this.transform);
                stripe.GetComponent<RectTransform>().anchoredPosition = position;
                // The int overload of Random.Range excludes its upper bound, so the index stays in
                // range; an empty array still gives index 0, which throws and ends the coroutine.
                stripe.GetComponent<Image>().sprite = greenStripes[Random.Range(0, greenStripes.Length)];
                stripe.GetComponent<RectTransform>().sizeDelta = new Vector2(stripe.GetComponent<Image>().mainTexture.width, stripe.GetComponent<Image>().mainTexture.height);
                stripe.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);

                // Rises to y = 2000 over a random 0.5–1.0 s; the tween is not awaited.
                stripe.GetComponent<RectTransform>().DOAnchorPos(new Vector2(position.x, 2000), Random.Range(0.5f, 1.0f), false);
                // Leaves a 10-unit gap: with 40-pixel textures, x runs 30, 80, 130 and so on.
                position.x += stripe.GetComponent<Image>().mainTexture.width + 10;
            }
            yield return new WaitForSeconds(0.01f);
        }
        yield return new WaitForSeconds(5.0f);

        // Destroy acts at the end of the frame, so removing children here does not disturb the
        // loop; it also removes stripes of any other effect still running on this object.
        foreach(Transform item in this.transform)
        {
            Destroy(item.gameObject);
        }
    }

    /// <summary>
    /// Same sequence as ShowGreenStripes, picking from redStripes.
    /// </summary>
    IEnumerator ShowRedStripes()
    {
        Vector2 position = new Vector2(30, -1200);

        for (int i = 0; i < 5; i++)
        {
            position = new Vector2(30, -1200);
            for (int j = 0; j < 23; j++)
            {
                yield return new WaitForEndOfFrame();
                GameObject stripe = Instantiate(stripePrefab, this.transform);
                stripe.GetComponent<RectTransform>().anchoredPosition = position;
                stripe.GetComponent<Image>().sprite = redStripes[Random.Range(0, redStripes.Length)];
                stripe.GetComponent<RectTransform>().sizeDelta = new Vector2(stripe.GetComponent<Image>().mainTexture.width, stripe.GetComponent<Image>().mainTexture.height);
                stripe.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);

                stripe.GetComponent<RectTransform>().DOAnchorPos(new Vector2(position.x, 2000), Random.Range(0.5f, 1.0f), false);
                position.x += stripe.GetComponent<Image>().mainTexture.width + 10;
            }
            yield return new WaitForSeconds(0.01f);
        }
        yield return new WaitForSeconds(5.0f);

        foreach (Transform item in this.transform)
        {
            Destroy(item.gameObject);
        }
    }
}
