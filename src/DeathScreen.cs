/*
 * Shows the death screen with a score breakdown when GameManager raises its player death event. It
 * then reloads the level scene when the player's reset event fires. The reload has three
 * conditions: the screen must be showing, 0.5 s of real time must have passed since it opened, and
 * no reload may have been triggered yet. The delay keeps the input that caused the death from
 * restarting at once.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class DeathScreen : MonoBehaviour
{
    /// <summary>
    /// handles activity of deathscreen
    /// </summary>
    [SerializeField] private GameObject toggleObject;
    [SerializeField] private GameObject toggleBG;

    private GameManager gameManager;

    [SerializeField] private TextMeshProUGUI scoreText;

    [SerializeField] private TextMeshProUGUI textStats;

    [SerializeField] private FadeToBlackScript fader;

    private bool quickResetTriggerd;

    private bool deathScreenTriggered;


    bool canQuickReset;
    void Start()
    {
        gameManager = GameManager.instance;
        //subscribe to event for when player dies
        gameManager.PlayerDeathEvent += ToggleDeathScreen;
        gameManager.getPlayer().PlayerDeathResetEvent += QuickReset;
    }

    IEnumerator unlockQuickReset()
    {
        // Realtime wait, so the unlock still happens if the game's time scale is 0 on death.
        yield return new WaitForSecondsRealtime(0.5f);
        canQuickReset = true;
    }

    public void ToggleDeathScreen()
    {
        UpdateStatusText();
        toggleObject.SetActive(true);
        toggleBG.SetActive(true);
        deathScreenTriggered = true;
        StartCoroutine(unlockQuickReset());
    }

    public void UpdateStatusText()
    {
        // Each collectible counts 10 points: score 250 with 7 collectibles shows 180 base, 70
        // collectible points and a count of 7.
        int score = gameManager.getScores()[0];
        scoreText.text = score.ToString();
        int collecScore = gameManager.getCollectibleCountThisRun() * 10;
        int score2 = score-collecScore;
        int collectbalesCount = gameManager.getCollectibleCountThisRun();
        

        string statusText = score2.ToString()+
            "\n"+collecScore.ToString()+
            "\n"+collectbalesCount.ToString();
        textStats.text = statusText;
    }
    public void QuickReset()
    {
        if (quickResetTriggerd) {
            return;
        }

        if (!canQuickReset)
        {
            return;
        }

        if (fader == null)
        {
            Debug.LogWarning("QuickReset called before fader was ready — ignoring.");
            return;
        }

        // Setting the flag before loading makes any further reset event a no-op.
        quickResetTriggerd = true;
        runAgain();
    }
    public void runAgain()
    {
        if(!deathScreenTriggered)
        { 
            return;
        }

        // WaitForSeconds uses scaled time, so this delay only counts down while Time.timeScale is
        // above zero.
        StartCoroutine(LoadSceneWithDelay("LevelGen", 0.7f));


    }
    private IEnumerator LoadSceneWithDelay(string sceneName, float delay)
    {
        yield return new WaitForSeconds(delay);
        UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName);
    }


    public void returnToMenu()
    {
        fader.FadeIn(0.5f);
        gameManager.returnToMenu();
    }

}
