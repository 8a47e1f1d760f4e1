/*
 * Texts is set in Awake so any script can call reloadCoinsValues. That method copies lines, bet,
 * total bet, coins, win and free-spin count from PlayerController.Data into the serialized Text
 * fields, so Data must be set before it runs.
 */
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

public class TextController : MonoBehaviour
{

    public static TextController Texts;

    [SerializeField]
    private Text freeSpinsText;
    [SerializeField]
    private Text winText;
    [SerializeField]
    private Text coinsText;
    [SerializeField]
    private Text linesText;
    [SerializeField]
    private Text betText;
    [SerializeField]
    private Text totalBetText;


    void Awake()
    {
        Texts = this;
    }

    // Use this for initialization
    void Start()
    {

    }

    public void reloadCoinsValues()
    {
        linesText.text = PlayerController.Data.lines.ToString();
        betText.text = PlayerController.Data.currentBet.ToString();
        totalBetText.text = PlayerController.Data.totalBet.ToString();
        coinsText.text = PlayerController.Data.coins.ToString();
        winText.text = PlayerController.Data.currentWin.ToString();
        setFreeSpinsTextValue(PlayerController.Data.numberOfFreeSpins);
    }

    public void setFreeSpinsTextValue(int i)
    {
        // The label starts with the localized "free_spins" text, so it must be rebuilt after a
        // language change.
        freeSpinsText.text = LanguageManager.Instance.GetTextValue("free_spins")+ " "+ i;
    }

}
