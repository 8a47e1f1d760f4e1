/*
 * Runs the pause menu: a main panel, an options panel, and one shared subMenu container that holds
 * the Instructions, Languages, ResetGame and about panels. Each show method slides the current
 * panel out to x -1440, slides the new one in to 0, resizes subMenu and records the panel in
 * subState. Each hide method slides the panels back, with the outgoing one going to 1440, and
 * deactivates them when the tween completes. Update sends Escape to the hide method that matches
 * subState. resetSubstateAfterDelay later steps subState back to OPTIONS or to 0. The music, sound
 * and language buttons write PlayerController.Data and then save it.
 */
using UnityEngine;
using System.Collections;

using UnityEngine.UI;
using DG.Tweening;
using SmartLocalization;
using System.Collections.Generic;

public class MenuController : MonoBehaviour
{

    /// <summary>
    /// These are the subState codes. The two-digit codes 21–23 mark panels opened from the options
    /// panel, and resetSubstateAfterDelay checks for them so that closing one returns to OPTIONS
    /// instead of 0.
    /// </summary>
    private const int INSTRUCTIONS = 1;
    private const int OPTIONS = 2;
    private const int LANGUAGES = 21;
    private const int ABOUT = 22;
    private const int RESET = 23;

    public GameObject mainMenu;
    public GameObject optionsMenu;
    public GameObject subMenu;
    public GameObject Instructions;
    public GameObject Languages;
    public GameObject ResetGame;
    public GameObject about;
    public GameObject background;
    /// <summary>
    /// A button's index in this list must equal its language id (0 en, 1 de, 2 es, 3 fr, 4 it, 5
    /// pt-BR), because changeActiveLangSprite compares each index with Data.lang.
    /// </summary>
    public List<AnimationScriptItem> langButtonsList;

    /// <summary>
    /// These are the slide durations in seconds for the DOTween moves.
    /// </summary>
    private float SHOW_TIME = 0.4f;
    private float HIDE_TIME = 0.3f;

    public GameObject musicButton;
    public GameObject soundsButton;
    private AnimationScriptItem animMusic;
    private AnimationScriptItem animSounds;

    /// <summary>
    /// A value of 0 means only the main panel is showing. The other values are the constants above.
    /// </summary>
    public int subState;


    /// <summary>
    /// The background is kept off until OnEnable turns it on, so it shows only while this menu is
    /// enabled.
    /// </summary>
    void Awake()
    {
        background.SetActive(false);
    }

    void Start()
    {
        animMusic = musicButton.GetComponent<AnimationScriptItem>();
        animSounds = soundsButton.GetComponent<AnimationScriptItem>();
        subState = 0;//If zero, there is no other menu displayed.        

        //Just in case the GameController was loaded after this Start execution, lets wait a while to the text values are init
        StartCoroutine("lateInitAudioTexts");
        
    }

    /// <summary>
    /// A zero-duration tween snaps the background to the local origin.
    /// </summary>
    void OnEnable()
    {
        background.SetActive(true);
        background.transform.DOLocalMove(new Vector3(0, 0, 0), 0, false).SetEase(Ease.OutQuad);

        //subMenus should already be hide due to the code patterns on show/hideXXXXXX methods
        
    }

    /// <summary>
    /// A zero-duration tween moves the background to y 1920. The object is deactivated in
    /// OnComplete, so it goes off only after the move has been applied.
    /// </summary>
    void OnDisable()
    {
        background.transform.DOLocalMove(new Vector3(0, 1920, 0), 0, false).SetEase(Ease.OutQuad).OnComplete(() =>
        {
            background.SetActive(false);
        });
    }

    /// <summary>
    /// Waits 0.3 s before reading PlayerController.Data and the localized strings for the audio
    /// button labels.
    /// </summary>
    IEnumerator lateInitAudioTexts()
    {
        //dirty wait time, set larget for low end devices
        //this risk can be resolved converting the SmartLocalization into an strict singleton
        yield return new WaitForSeconds(0.3f);
        initAudioButtonTexts();
    }

    public void OnResumeClicked()
    {
        GetComponent<AnimationSubscreen>().HidePaylines();
    }

    public void OnExitClicked()
    {
        Application.Quit();
    }

    /// <summary>
    /// Yes: resets the betting data, closes both the reset and options panels, hides the whole menu
    /// and sets subState to 0 at once. No: only the reset panel closes; 0.5 s later
    /// resetSubstateAfterDelay still sees RESET and sets OPTIONS, which matches the options panel
    /// sliding back in.
    /// </summary>
    public void resetClicked(bool yes)
    {
        if (yes)
        {
            PlayerController.Player.resetPlayerData();
            hideReset();
            hideOptions();
            GetComponent<AnimationSubscreen>().HidePaylines();

            subState = 0;
        }
        else
        {
            hideReset();
            StartCoroutine("resetSubstateAfterDelay");
        }
    }
    
    /// <summary>
    /// subState is still OPTIONS when the delay ends, so it becomes 0.
    /// </summary>
    public void OnOptionsBackClicked()
    {
        hideOptions();
        StartCoroutine("resetSubstateAfterDelay");
    }

    public void OnInstructionClicked()
    {
        showInstructions();
    }

    public void OnOptionsClicked()
    {
        showOptions();
    }

    public void OnLanguagesClicked()
    {
        showLanguages();
    }

    /// <summary>
    /// The id-to-culture mapping must stay the same as in PlayerController.Awake, which turns the
    /// stored id back into a language on the next start. An id outside 0–5 changes no language here
    /// but is still stored. On the next start Awake treats it as English. The language is switched
    /// before the audio labels and coin texts are rebuilt so they pick up the new strings. Data is
    /// saved before the panel hides.
    /// </summary>
    public void OnChangeLanguage(int id)
    {
        switch (id)
        {
            case 0:
                LanguageManager.Instance.ChangeLanguage("en");
                break;

            case 1:
                LanguageManager.Instance.ChangeLanguage("de");
                break;

            case 2:
                LanguageManager.Instance.ChangeLanguage("es");
                break;

            case 3:
                LanguageManager.Instance.ChangeLanguage("fr");
                break;

            case 4:
                LanguageManager.Instance.ChangeLanguage("it");
                break;

            case 5:
                LanguageManager.Instance.ChangeLanguage("pt-BR");
                break;
        }
        
        PlayerController.Data.lang = id;
        changeActiveLangSprite();
        initAudioButtonTexts();
        TextController.Texts.reloadCoinsValues();
        PlayerController.Save();
        hideLanguages();
    }

    /// <summary>
    /// For an in-range Data.lang exactly one button is on. For -1 or an out-of-range id, all
    /// buttons are off.
    /// </summary>
    private void changeActiveLangSprite()
    {
        for (int i = 0; i < langButtonsList.Count; i++)
        {
            if (PlayerController.Data.lang == i)
            {
                langButtonsList[i].setOnState();
            }
            else
            {
                langButtonsList[i].setOffState();
            }
        }
    }

    /// <summary>
    /// The direction of the toggle comes from the stored flag. The button's visual state and label
    /// are updated to match, and then Data is saved.
    /// </summary>
    public void OnMusicClicked()
    {
        GameController gc = GameController.Game;

        if (PlayerController.Data.music) 
        {
            gc.stopMusic();
            setMusicOffState();
        }
        else
        {
            gc.startMusic();
            setMusicOnState();
        }
        
        PlayerController.Save();
    }

    /// <summary>
    /// setSoundsOffState and setSoundsOnState also switch every AudioSource under
    /// PlayerController.soundsGroup, so the label, the button state and the actual audio change
    /// together.
    /// </summary>
    public void OnSoundsClicked()
    {
        GameController gc = GameController.Game;

        if (PlayerController.Data.sounds)
        {
            setSoundsOffState();
            gc.stopSounds();
        }
        else
        {
            setSoundsOnState();
            gc.startSounds();
        }

        PlayerController.Save();
    }

    /// <summary>
    /// Called after the startup delay and again after a language change to rebuild the labels. The
    /// sounds branch also enables or disables the AudioSources as a side effect.
    /// </summary>
    private void initAudioButtonTexts()
    {
        
        if (PlayerController.Data.music)
        {
            setMusicOnState();
        }
        else
        {
            setMusicOffState();
        }

        if (PlayerController.Data.sounds)
        {
            setSoundsOnState();
        }
        else
        {
            setSoundsOffState();
        }
    }

    /// <summary>
    /// The label is the localized "music" text and the localized "off" text joined by one space.
    /// </summary>
    private void setMusicOffState()
    {
        animMusic.setOffState();
        musicButton.GetComponentInChildren<Text>().text = LanguageManager.Instance.GetTextValue("music") + " " + LanguageManager.Instance.GetTextValue("off");
    }
    private void setMusicOnState()
    {
        animMusic.setOnState();
        musicButton.GetComponentInChildren<Text>().text = LanguageManager.Instance.GetTextValue("music") + " " + LanguageManager.Instance.GetTextValue("on");
    }
    private void setSoundsOffState()
    {
        animSounds.setOffState();
        soundsButton.GetComponentInChildren<Text>().text = LanguageManager.Instance.GetTextValue("sounds") + " " + LanguageManager.Instance.GetTextValue("off");
        PlayerController.Player.disableSounds();
    }
    private void setSoundsOnState()
    {
        animSounds.setOnState();
        soundsButton.GetComponentInChildren<Text>().text = LanguageManager.Instance.GetTextValue("sounds") + " " + LanguageManager.Instance.GetTextValue("on");
        PlayerController.Player.enableSounds();
    }

    public void OnResetClicked()
    {
        showReset();
    }

    public void OnAboutClicked()
    {
        showAbout();
    }

    /// <summary>
    /// Slides the main panel out and the subMenu in, then resizes subMenu to 953×1506 over 0.1 s.
    /// Each child panel sets its own height: 1071 for Languages, 480 for reset and 870 for about.
    /// </summary>
    private void showInstructions()
    {
        subState = INSTRUCTIONS;
        subMenu.SetActive(true);
        mainMenu.GetComponent<RectTransform>().DOLocalMoveX(-1440, SHOW_TIME, false).SetEase(Ease.OutQuad);
        subMenu.GetComponent<RectTransform>().DOLocalMoveX(0, SHOW_TIME, false).SetEase(Ease.OutQuad);
        subMenu.GetComponent<RectTransform>().DOSizeDelta(new Vector2(953,1506),0.1f,false);
        Instructions.SetActive(true);
    }

    /// <summary>
    /// The panels are deactivated in OnComplete, so they stay visible while sliding out. This
    /// method schedules the subState reset itself.
    /// </summary>
    public void hideInstructions()
    {
        subMenu.GetComponent<RectTransform>().DOLocalMoveX(1440, HIDE_TIME, false).SetEase(Ease.OutQuad);
        mainMenu.GetComponent<RectTransform>().DOLocalMoveX(0, HIDE_TIME, false).SetEase(Ease.OutQuad).OnComplete(() =>
        {
            subMenu.SetActive(false);
            Instructions.SetActive(false);
        });

        StartCoroutine("resetSubstateAfterDelay");

        
    }

    /// <summary>
    /// Options uses its own panel rather than subMenu, so no resize is needed.
    /// </summary>
    private void showOptions()
    {
        subState = OPTIONS;
        optionsMenu.SetActive(true);
        mainMenu.GetComponent<RectTransform>().DOLocalMoveX(-1440, SHOW_TIME, false).SetEase(Ease.OutQuad);
        optionsMenu.GetComponent<RectTransform>().DOLocalMoveX(0, SHOW_TIME, false).SetEase(Ease.OutQuad);
    }

    /// <summary>
    /// subState is not changed here. Callers either start resetSubstateAfterDelay or set subState
    /// themselves.
    /// </summary>
    private void hideOptions()
    {
        optionsMenu.GetComponent<RectTransform>().DOLocalMoveX(1440, HIDE_TIME, false).SetEase(Ease.OutQuad);
        mainMenu.GetComponent<RectTransform>().DOLocalMoveX(0, HIDE_TIME, false).SetEase(Ease.OutQuad).OnComplete(() =>
        {
            optionsMenu.SetActive(false);
        });
    }

    /// <summary>
    /// The options panel slides out instead of the main panel, so closing Languages brings the
    /// options panel back. The active language button is refreshed each time the panel opens.
    /// </summary>
    private void showLanguages()
    {
        subState = LANGUAGES;
        subMenu.SetActive(true);
        optionsMenu.GetComponent<RectTransform>().DOLocalMoveX(-1440, SHOW_TIME, false).SetEase(Ease.OutQuad);
        subMenu.GetComponent<RectTransform>().DOLocalMoveX(0, SHOW_TIME, false).SetEase(Ease.OutQuad);
        subMenu.GetComponent<RectTransform>().DOSizeDelta(new Vector2(953, 1071), 0.1f, false);
        Log.l(" "+ subMenu.GetComponent<RectTransform>().sizeDelta);
        Languages.SetActive(true);
        changeActiveLangSprite();
    }

    public void hideLanguages()
    {
        subMenu.GetComponent<RectTransform>().DOLocalMoveX(1440, HIDE_TIME, false).SetEase(Ease.OutQuad);
        optionsMenu.GetComponent<RectTransform>().DOLocalMoveX(0, HIDE_TIME, false).SetEase(Ease.OutQuad).OnComplete(() =>
        {
            Languages.SetActive(false);
            subMenu.SetActive(false);
        });

       StartCoroutine("resetSubstateAfterDelay");
    }

    public void showReset()
    {
        subState = RESET;
        subMenu.SetActive(true);
        optionsMenu.GetComponent<RectTransform>().DOLocalMoveX(-1440, SHOW_TIME, false).SetEase(Ease.OutQuad);
        subMenu.GetComponent<RectTransform>().DOLocalMoveX(0, SHOW_TIME, false).SetEase(Ease.OutQuad);
        subMenu.GetComponent<RectTransform>().DOSizeDelta(new Vector2(953, 480), 0.1f, false);
        ResetGame.SetActive(true);
    }

    /// <summary>
    /// Unlike hideLanguages and hideAbout, this does not schedule the subState reset. Its callers
    /// do that or set subState to 0.
    /// </summary>
    private void hideReset()
    {
        subMenu.GetComponent<RectTransform>().DOLocalMoveX(1440, HIDE_TIME, false).SetEase(Ease.OutQuad);
        optionsMenu.GetComponent<RectTransform>().DOLocalMoveX(0, HIDE_TIME, false).SetEase(Ease.OutQuad).OnComplete(() =>
        {
            ResetGame.SetActive(false);
            subMenu.SetActive(false);
        });
    }

    private void showAbout()
    {
        subState = ABOUT;
        subMenu.SetActive(true);
        optionsMenu.GetComponent<RectTransform>().DOLocalMoveX(-1440, SHOW_TIME, false).SetEase(Ease.OutQuad);
        subMenu.GetComponent<RectTransform>().DOLocalMoveX(0, SHOW_TIME, false).SetEase(Ease.OutQuad);
        subMenu.GetComponent<RectTransform>().DOSizeDelta(new Vector2(953, 870), 0.1f, false);
        about.SetActive(true);
    }

    public void hideAbout()
    {
        subMenu.GetComponent<RectTransform>().DOLocalMoveX(1440, HIDE_TIME, false).SetEase(Ease.OutQuad);
        optionsMenu.GetComponent<RectTransform>().DOLocalMoveX(0, HIDE_TIME, false).SetEase(Ease.OutQuad).OnComplete(() =>
        {
            about.SetActive(false);
            subMenu.SetActive(false);
        });

        StartCoroutine("resetSubstateAfterDelay");
         
    }


    /// <summary>
    /// Escape is handled only while GameController.currentState is MENU. Each branch copies the
    /// matching back button. The options and reset branches start the delayed reset here because
    /// their hide methods do not.
    /// </summary>
    public void Update()
    {
        if(Input.GetKeyUp(KeyCode.Escape))
        {
            switch(GameController.currentState)
            {
                case GameState.MENU:
                    if(subState == 0)
                    {
                        GetComponent<AnimationSubscreen>().HidePaylines();
                    }
                    else if(subState == INSTRUCTIONS)
                    {
                        hideInstructions();
                    }
                    else if(subState == LANGUAGES)
                    {
                        hideLanguages();
                    }
                    else if (subState == OPTIONS)
                    {
                        hideOptions();
                        StartCoroutine("resetSubstateAfterDelay");
                    }
                    else if (subState == RESET)
                    {
                        hideReset();
                        StartCoroutine("resetSubstateAfterDelay");
                    }
                    else if (subState == ABOUT)
                    {
                        hideAbout();                        
                    }
                    
                    break;
            }
        }
    }

    /// <summary>
    /// The 0.5 s wait is longer than HIDE_TIME (0.3 s), so subState changes only after the slide
    /// ends. Example: Escape in LANGUAGES calls hideLanguages, and 0.5 s later subState is OPTIONS.
    /// A second Escape then hides options, and 0.5 s after that subState is 0.
    /// </summary>
    IEnumerator resetSubstateAfterDelay()
    {
        //This wait is to prevent incoherences in the state machine (for example two Press ESC on sub states execute at the same time)
        yield return new WaitForSeconds(0.5f);
        if(subState == LANGUAGES || subState == ABOUT || subState == RESET){
            subState = OPTIONS;
        }else{
            subState = 0;
        }
    }
}
