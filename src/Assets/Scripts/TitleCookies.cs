/*
 * Restarts the particles on every fourth press: the counter runs 0→4, then resets.
 */
using UnityEngine;

public class TitleCookies : MonoBehaviour {

    public ParticleSystem particles;
    private int downCounter = 0;

    public void OnPoinerDown()
    {
        if(downCounter > 3)
            downCounter = 0;

        if (downCounter == 3)
        {
            particles.Stop();
            particles.Play();
        }

        downCounter++;
    }	
}
