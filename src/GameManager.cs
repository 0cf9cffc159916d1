using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
// comment this out if you don't want to use hte input system solution
using UnityEngine.InputSystem;
/// <summary>
/// Per-scene run controller: scores distance and pickups, saves progress, handles death, tutorial
/// respawn and pausing.
/// </summary>
public class GameManager : MonoBehaviour
{
    [SerializeField] private PlayerMovement player;
    [SerializeField] private CamFollowScript cam;
    [SerializeField] private bool isTutorial;
    [SerializeField] private GameObject[] respawnPoints; //Add in inspector
    public delegate void OnPlayerDeathEvent();
    private int highScore;
    private int currentDistance;
    private int currentScore;
    private float rawScore;
    private bool newHighscore = false;

    private int collectiblesThisRun;
    private int collectibleCount;
    //keeps track of the previous position so we can store it throughout each level gen script
    private Vector2 prevPlayerPos;
    private Player_InputAction playerInput;
    PauseScript pauseScript;

    // Singleton for Level Generation
    public static GameManager instance;

    private bool isPaused;
    private bool playerDied;
    private Coroutine pauseCoroutine;
    public event Action<bool> PauseEvent;
    public event OnPlayerDeathEvent PlayerDeathEvent;
    private bool lockPause;
    private void Awake()
    {
        // If there is not already an instance of GameManager, set it to this.
        if (instance == null)
        {
            instance = this;
        }
        //If an instance already exists, then destroy that instance
        else
        {
            Debug.LogError("There is more than 1 LevelGenManager in the scene");
            // Only the extra component's object goes; the first instance stays the one reached
            // through instance.
            Destroy(gameObject);
            return;
        }

        if (player == null)
        {
            throw new Exception("Cannot play without a player. Please set one in the Inspector!");
        }

        // Subscribed in Awake, before any Start, so no death or pause signal from the player is
        // missed.
        player.PlayerSwitchStateEvent += OnPlayerStateUpdate;
        player.PlayerPauseEvent += OnPlayerPause;
        // Getting collectible count from PlayerPrefs
        collectibleCount = PlayerPrefs.GetInt("Collectibles", 0);
        // Seeds the best score so Update only flags a new best once the saved one is beaten.
        highScore = PlayerPrefs.GetInt("Score", 0);
    }
    // Start is called before the first frame update
    void Start()
    {
        playerInput = player.inputActions;

        GameObject pauseObject = new GameObject("PauseHandler");
        pauseScript = pauseObject.AddComponent<PauseScript>();

        if (!isTutorial)
        {
            // Tutorial runs are not counted; each load of a non-tutorial scene adds one run.
            PlayerPrefs.SetInt("Runs", PlayerPrefs.GetInt("Runs", 0) + 1);
        }
    }

    public void TutorialLockPauseMenu()
    {
        lockPause = true;
    }

    public PlayerMovement getPlayer()
    {
        return player;
    }

    public CamFollowScript getCam()
    {
        return cam;
    }

    /// <summary>
    /// Clears the new highscore flag
    /// </summary>
    private void LevelReset()
    {
        newHighscore = false;
    }

    private void Update()
    {
        //code to update score
        float distChanged = Vector2.Distance(new Vector2(player.transform.position.x, player.transform.position.y), prevPlayerPos);
        // Counts path length in any direction, so moving back also adds score. The first frame
        // also counts the distance from the origin, since prevPlayerPos starts at zero.
        rawScore += distChanged;
        currentDistance = (int)Mathf.Round(rawScore); // to the nearest whole number
        // Each pickup is worth 10: 153 units travelled with 4 pickups gives 193.
        currentScore = currentDistance + collectiblesThisRun * 10;
        if (currentScore > highScore)
        {
            newHighscore = true;
            highScore = currentScore;
        }
        prevPlayerPos = player.transform.position;
    }

    public void collectedCollectible()
    {
        collectiblesThisRun++;
        collectibleCount++;
        // Pickups are saved at once, so they persist even if the run is quit before death.
        PlayerPrefs.SetInt("Collectibles", collectibleCount);
    }

    private void OnPlayerStateUpdate(EPlayerMovementState newState)
    {
        switch (newState)
        {
            case EPlayerMovementState.Dead:
                OnPlayerDeath();
                break;
        }
    }

    private void OnPlayerDeath()
    {
        if (isTutorial)
        {
            RespawnPlayer();
            return;
        }

        // The best score reaches storage only on a non-tutorial death; quitting mid-run keeps the
        // old value.
        if (newHighscore)
        {
            saveScores();
        }

        playerDied = true;
        // playerDied is set first so no pause toggle can start after the death screen is raised.
        PlayerDeathEvent?.Invoke();
    }
    /// <summary>
    /// teleports player to the closest respawn point that is behind or matches the death x position, player can go backwards in certain levels
    /// </summary>
    private void RespawnPlayer()
    {
        PlayerMovement player = getPlayer();
        float deathX = player.transform.position.x;

        GameObject closestRespawnPoint = null;
        // Starts at negative infinity so any point at or left of the death x wins the first
        // comparison.
        float closestX = float.NegativeInfinity;

        foreach (GameObject pointObj in respawnPoints)
        {
            if (pointObj == null) continue;

            float pointX = pointObj.transform.position.x;

            // Only consider points to the left or equal to player's death point
            if (pointX <= deathX && pointX > closestX)
            {
                closestX = pointX;
                closestRespawnPoint = pointObj;
            }
        }

        // Teleport player to the closest point left of death point
        if (closestRespawnPoint != null)
        {
            player.Teleport(closestRespawnPoint.transform.position);
        }
    }
    private void saveScores()
    {
        PlayerPrefs.SetInt("Score", highScore);
    }

    public int[] getScores()
    {
        int[] scores = { currentScore, highScore };
        return scores;
    }

    public int getCollectibleCount()
    {
        return collectibleCount;
    }

    public int getCollectibleCountThisRun()
    {
        return collectiblesThisRun;
    }

    public void OnPlayerPause()
    {
        // The tutorial can lock the escape key while TogglePause stays callable from buttons.
        if (lockPause) return;
        TogglePause();
    }

    public void TogglePause()
    {
        // Ignores requests while an unpause countdown is running, so the two-second delay cannot
        // be overlapped.
        if (pauseCoroutine != null) return;
        pauseCoroutine = StartCoroutine(PauseCoroutine());
    }

    private IEnumerator PauseCoroutine()
    {
        if (playerDied) yield break;
        isPaused = !isPaused;

        // On resume the menu hides at once but time and audio stay frozen for two real-time
        // seconds.
        if (!isPaused)
        {
            PauseEvent?.Invoke(false);
            yield return new WaitForSecondsRealtime(2f);
            Time.timeScale = 1f;
            AudioListener.pause = false;
            pauseCoroutine = null;
            yield break;
        }

        Time.timeScale = 0f;
        AudioListener.pause = true;
        PauseEvent?.Invoke(true);
        pauseCoroutine = null;
    }

    public void returnToMenu()
    {
        // Real-time wait, so it still fires while timeScale is 0 from the pause menu.
        StartCoroutine(LoadMenuWithDelay(0.7f));
    }

    private IEnumerator LoadMenuWithDelay(float delay)
    {
        yield return new WaitForSecondsRealtime(delay);
        SceneManager.LoadScene("Main Menu");
    }
}
