/*
 * Plays a win celebration on this object by scaling it in from zero, bursting particles and
 * optionally playing a sound, then scaling it out and deactivating it. There are two coroutine
 * sequences: a centered bounce version that also allows pausing again, and a card version that
 * first slides the object from a fixed offset to the origin. Awake caches the particle system and
 * AnimationScriptItem that both sequences start and stop.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class AnimationWin : MonoBehaviour
{
    public GameObject particleSystem;
    private ParticleSystem winParticles;
    private AnimationScriptItem animationScriptItem;
    public AudioSource winSound;

    void Awake()
    {
        winParticles = particleSystem.GetComponent<ParticleSystem>();
        animationScriptItem = GetComponent<AnimationScriptItem>();
    }

    void Start()
    {
        // Starts at zero scale so the first DOScale visibly grows the object in.
        transform.localScale = new Vector3(0.0f, 0f, 0f);
    }

    public void showWinGraphics()
    {
        StartCoroutine("showAndHide");
    }

    IEnumerator showAndHide()
    {
        animationScriptItem.startAnimation();
        transform.DOScale(1f, 0.7f).SetEase(Ease.InOutBounce);
        winParticles.Play();
        if (PlayerController.Data.sounds)
        {
            winSound.Play();
        }
        // The 0.7s grow has long finished, so this holds the graphic at full size.
        yield return new WaitForSeconds(1.8f);
        transform.DOScale(0f, 0.5f).SetEase(Ease.InBounce).OnComplete(()=> {
            animationScriptItem.stopAnimation();
            // Coroutines cannot start on an inactive object, so it must be reactivated before
            // either show method is called again.
            gameObject.SetActive(false);
        });
        // This runs as soon as the scale-out starts, not when it completes.
        GameController.canPause = true;
    }

    public void showWinGraphicsCard()
    {
        StartCoroutine("showAndHideCard");
    }

    IEnumerator showAndHideCard()
    {
        transform.position = new Vector3(-2.0729167f, -3.9947917f, 0f);
        yield return new WaitForEndOfFrame();
        // The frame waits let the new position take effect before the move tween begins.
        transform.DOMove(new Vector3(0f, 0f, 0f), 1f,false).SetEase(Ease.Linear);
        yield return new WaitForEndOfFrame();
        // The item animation starts only after the grow completes, unlike showAndHide, which
        // starts it at once.
        transform.DOScale(1f, 1f).OnComplete(()=>{
            animationScriptItem.startAnimation();
        });
        yield return new WaitForSeconds(0.2f);
        winParticles.Play();
        if (PlayerController.Data.sounds)
        {
            winSound.Play();
        }
        yield return new WaitForSeconds(1.8f);
        transform.DOScale(0f, 0.5f).OnComplete(() => {
            animationScriptItem.stopAnimation();
            gameObject.SetActive(false);
        });
    }
}
