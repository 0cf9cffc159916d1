using System.Collections.Generic;
using UnityEngine;

public class NGIOManager : MonoBehaviour
{
    private const string AppID = "YOUR_APP_ID";
    private const string AesKey = "YOUR_AES_KEY";

    private string userName = "Space Cadet";
    private bool loggedIn = false;

    public static NGIOManager instance;
    // Singleton for NG.io manager
    private void Awake()
    {
        // If there is not already an instance of NGIOManager, set it to this.
        if (instance == null)
        {
            instance = this;
        }
        //If an instance already exists, then destroy that instance
        else
        {
            Debug.LogError("There is more than 1 LevelGenManager in the scene");
            Destroy(gameObject);
        }
    }
    void Start()
    {
        // Options for the Newgrounds.io init; the portal sign-in and player name depend on it.
        Dictionary<string, object> options = new Dictionary<string, object>
        {
            { "version", "1.0.0" },               // game version
            { "checkHostLicense", true },
            { "autoLogNewView", true },
            { "preloadMedals", true },
            { "preloadScoreBoards", true }
        };

        NGIO.Init(AppID, AesKey, options);
    }

    void Update()
    {
        // Starts a new status coroutine every frame, so the callback can run many times; it only
        // matters once status reaches ready.
        StartCoroutine(NGIO.GetConnectionStatus(OnConnectionStatusChanged));
    }

    private void OnConnectionStatusChanged(string status)
    {
        // Status values before ready are ignored; the name keeps its default until then.
        if (status != "ready") return;

        if (NGIO.hasUser)
        {
            userName = NGIO.user.name;
            Debug.Log("Logged in as: " + userName);
            // loggedIn is never cleared here, so a session that ends later still reads as logged
            // in.
            loggedIn = true;
        }
        else
        {
            Debug.Log("User not logged in.");
        }
    }

    /// <summary>
    /// Returns the NG.io username if available, otherwise "Space Cadet".
    /// </summary>
    public string getUserName()
    {
        return userName;
    }

    /// <summary>
    /// returns true if user is logged in
    /// </summary>
    /// <returns></returns>
    public bool isLoggedIn()
    {
        return loggedIn;
    }
}
