/*
 * Shows saved stats: high score, total collectibles and run count from PlayerPrefs, one per line
 * in a single text field, plus the stored username; missing keys show 0 and "Space Cadet".
 */
using TMPro;
using UnityEngine;

public class StatSetter : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI userName;
    [SerializeField] private TextMeshProUGUI textStats;

    private void Start()
    {
        UpdateStatusText();
    }

    public void UpdateStatusText()
    {
        int highScore = PlayerPrefs.GetInt("Score", 0);
        int collectibles = PlayerPrefs.GetInt("Collectibles", 0);
        int runs = PlayerPrefs.GetInt("Runs", 0);

        string combinedText = highScore.ToString() + "\n" + collectibles.ToString() + "\n" + runs.ToString();
        textStats.text = combinedText;
        userName.text = PlayerPrefs.GetString("Username", "Space Cadet");
    }
}
