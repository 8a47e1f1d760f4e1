/*
 * Switches its object's Image between an on and an off sprite, either once or in a loop that runs
 * until it is stopped; stopping leaves the off sprite showing.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class AnimationScriptItem : MonoBehaviour
{
    public Sprite onDefault;
    public Sprite offDefault;

    private const float BLINK_TIME = 0.3f;

    public virtual void setOnState()
    {
        show(onDefault);
    }

    public virtual void setOffState()
    {
        show(offDefault);
    }

    public void startAnimation()
    {
        StopCoroutine("blink");
        StartCoroutine("blink");
    }

    public void stopAnimation()
    {
        StopCoroutine("blink");
        show(offDefault);
    }

    protected void show(Sprite sprite)
    {
        GetComponent<Image>().sprite = sprite;
    }

    IEnumerator blink()
    {
        // Each cycle shows on for 0.3 s, then off for 0.3 s.
        while (true)
        {
            show(onDefault);
            yield return new WaitForSeconds(BLINK_TIME);
            show(offDefault);
            yield return new WaitForSeconds(BLINK_TIME);
        }
    }
}
