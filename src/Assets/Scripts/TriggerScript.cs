/*
 * Sets triggered only when a collider enters while GameBarsController.stopSpin[barID] is true.
 * Leaving the trigger always clears it.
 */
using UnityEngine;

public class TriggerScript : MonoBehaviour
{

    [SerializeField]
    private int barID;

    [HideInInspector]
    public bool triggered = false;


    public void OnTriggerEnter2D(Collider2D collision)
    {
        if (GameBarsController.stopSpin[barID])
        {
            triggered = true;
        }
        else
        {
            triggered = false;
        }
    }

    public void OnTriggerExit2D(Collider2D collision)
    {
		//board collision exit
        triggered = false;
    }
}
