/*
 * Blinks one payline by switching every MeshRenderer its FastLineRenderer reports every 0.25 s,
 * and stops with the line shown.
 */
using System.Collections;
using DigitalRuby.FastLineRenderer;
using UnityEngine;

public class AnimationPaylines : MonoBehaviour
{
    private const float BLINK_TIME = 0.25f;

    public void startAnimatePaylines()
    {
        // Stopping first keeps a repeated call from running two blinks at once; the first step
        // hides the line.
        StopCoroutine("blink");
        StartCoroutine("blink");
    }

    public void stopAnimatePaylines()
    {
        StopCoroutine("blink");
        showLine(true);
    }

    private void showLine(bool visible)
    {
        foreach (MeshRenderer m in GetComponent<FastLineRenderer>().getRenderers())
        {
            m.enabled = visible;
        }
    }

    IEnumerator blink()
    {
        bool visible = true;
        while (true)
        {
            visible = !visible;
            showLine(visible);
            yield return new WaitForSeconds(BLINK_TIME);
        }
    }
}
