using TMPro;
using UnityEngine;

/// <summary>
/// Shows both scores and the collectible count at the top of the screen.
/// </summary>
public class IngameScoreScript : MonoBehaviour
{
    /// <summary>
    /// handles score on top of the screen 
    /// </summary>
    [SerializeField] private TextMeshProUGUI scoreText;
    [SerializeField] private TextMeshProUGUI collectiblesText;

    private GameManager gameManager;

    void Start()
    {
        gameManager = GameManager.instance;
        updateScore();
    }

    // Update is called once per frame
    void Update()
    {
        // The text is rebuilt every frame, so it always matches the manager's values.
        updateScore();
    }

    private void updateScore()
    {
        scoreText.text = gameManager.getScores()[0].ToString() + "\n" + gameManager.getScores()[1].ToString();
        // Uses the overall collectible count, not the count for this run.
        collectiblesText.text = gameManager.getCollectibleCount().ToString();
    }
    

}
