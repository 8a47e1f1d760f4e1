/*
 * Sends each small coin from the win text to the coins text along one eased path, and moves the
 * coins' Canvas between the Tutorial and Default sorting layers. It reaches every object through
 * the GameController on its own object.
 */
using DG.Tweening;
using UnityEngine;

public class AnimationCoins : MonoBehaviour
{
    private const float FLY_TIME = 0.5f;
    private const float DELAY_BETWEEN_COINS = 0.05f;

    public void animateAllCoins()
    {
        GameController game = GetComponent<GameController>();
        Vector3 from = game.winTextHolder.transform.position;
        Vector3 to = game.coinsTextHolder.transform.position;
        for (int i = 0; i < game.coinsSmallAnim.transform.childCount; i++)
        {
            Transform coin = game.coinsSmallAnim.transform.GetChild(i);
            coin.position = from;
            coin.gameObject.SetActive(true);
            // Coin i takes 0.5 + 0.05·i seconds, so of five coins the last lands at 0.7 s; each
            // coin deactivates itself when it arrives.
            coin.DOMove(to, FLY_TIME + i * DELAY_BETWEEN_COINS, false).SetEase(Ease.InQuad).OnComplete(() =>
            {
                coin.gameObject.SetActive(false);
            });
        }
    }

    public void bringToTutorial()
    {
        GetComponent<GameController>().coinsSmallAnim.GetComponent<Canvas>().sortingLayerName = "Tutorial";
    }

    public void sendBack()
    {
        GetComponent<GameController>().coinsSmallAnim.GetComponent<Canvas>().sortingLayerName = "Default";
    }
}
