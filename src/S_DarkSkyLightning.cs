/*
 * Makes a sprite flash in an endless coroutine started in Start. Each cycle raises its alpha to a
 * random peak, lowers it back to zero, then waits a fixed interval before the next flash.
 */
using System.Collections;
using UnityEngine;

public class S_DarkSkyLightning : MonoBehaviour
{
    public SpriteRenderer spriteRenderer;
    public float minAlpha = 0.1f;
    public float maxAlpha = 1.5f;
    public float lerpSpeed = 0.1f;
    public float timeBetweenLightning = 5f;

    private void Start()
    {
        StartCoroutine(Lightning());
    }

    private IEnumerator Lightning()
    {
        while (true)
        {
            float randomAlpha = Random.Range(minAlpha, maxAlpha);

            // Alpha rises by lerpSpeed per second, so with lerpSpeed 0.1 a peak of 0.5 takes about
            // five seconds to reach.
            while (spriteRenderer.color.a < randomAlpha)
            {
                spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, spriteRenderer.color.a + lerpSpeed * Time.deltaTime);
                yield return null;
            }

            // The fall uses the same rate and runs until alpha is no longer above zero.
            while (spriteRenderer.color.a > 0)
            {
                spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, spriteRenderer.color.a - lerpSpeed * Time.deltaTime);
                yield return null;
            }

            yield return new WaitForSeconds(timeBetweenLightning);
        }
    }
}
