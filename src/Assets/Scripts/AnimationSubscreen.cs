/*
 * Slides its object 1440 units sideways in 0.3 s to show or hide a subscreen, or shrinks it to
 * nothing and then deactivates it.
 */
using DG.Tweening;
using UnityEngine;

public class AnimationSubscreen : MonoBehaviour
{
    private const float SLIDE_X = 1440f;
    private const float SLIDE_TIME = 0.3f;

    public void ShowDialog()
    {
        transform.localPosition = new Vector3(-SLIDE_X, transform.localPosition.y, 0f);
        transform.DOLocalMoveX(0f, SLIDE_TIME, false).SetEase(Ease.OutQuad);
    }

    public void HideDialog()
    {
        transform.DOLocalMoveX(-SLIDE_X, SLIDE_TIME, false).SetEase(Ease.InQuad);
    }

    public void HideDialogRightAndShow()
    {
        // Exits to the right, then re-enters from the left.
        transform.DOLocalMoveX(SLIDE_X, SLIDE_TIME, false).SetEase(Ease.InQuad).OnComplete(ShowDialog);
    }

    public void HidePaylines()
    {
        // The scale is reset to 1 after the shrink so the next show is full size; the game is
        // notified only in the PAYTABLE or MENU state.
        transform.DOScale(0f, SLIDE_TIME).SetEase(Ease.InQuad).OnComplete(() =>
        {
            gameObject.SetActive(false);
            transform.localScale = new Vector3(1f, 1f, 1f);
            if (GameController.currentState == GameState.PAYTABLE || GameController.currentState == GameState.MENU)
            {
                GameController.Game.onHideSubmenu();
            }
        });
    }
}
