/*
 * Drives endless level generation. A single instance tracks three groups of sockets: sockets
 * already passed (lastSockets), the current targets, and the next targets. These groups move
 * forward each time the player's x goes beyond any current target. On each advance, an older
 * passed group is removed. Of the next targets, only those on the prefab behind the current socket
 * nearest the player are kept, and each one spawns a tile. The sockets of those new tiles become
 * the next targets. Tiles are drawn from a shuffled pool filtered by a difficulty taken from the
 * first score every frame. A testing mode instead cycles through a fixed list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class LevelGenTile
{ 
    public GameObject prefab;
    public int difficulty;
    public EPlayerMovementState exitPlayerState;
}

public class LevelGenManager : MonoBehaviour
{
    //There should only ever be one
    public static LevelGenManager instance;
    
    private GameManager gameManager;
    private PlayerMovement player;

    /// <summary>
    /// This is recomputed from the score every frame, so a value set through setDifficulty lasts
    /// only until the next Update.
    /// </summary>
    private int currentDifficulty = 1;
    private List<LevelGenSocket> lastSockets;
    private List<LevelGenSocket> currentTargetSockets;
    private List<LevelGenSocket> nextTargetSockets;
    [SerializeField] private List<LevelGenTile> tilePrefabs;
    [SerializeField] private bool tileTestingMode;

    [SerializeField]
    public LevelGenSocket
        DebugStartPrefab; // Only for debug! This will create a starting Level so that the generation can start
    [SerializeField] private List<LevelGenTile> scriptedTestTiles;
    private List<LevelGenTile> currentSpawnPool;
    private float spawnDistance = 25f;

    private EPlayerMovementState _currentExitState;
    private int _tilesRemainingWithSameType;
    /// <summary>
    /// The pool size at the last refresh, used to refill the pool once half of it has been drawn.
    /// </summary>
    private int _normalPoolSize;


    // Start is called once before the first execution of Update after the MonoBehaviour is created
    private void Start()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Debug.LogError("There is more than 1 LevelGenManager in the scene");
            Destroy(gameObject);
        }
        
        gameManager = GameManager.instance;
        player = gameManager.getPlayer();
        
        lastSockets = new List<LevelGenSocket>();
        currentTargetSockets = new List<LevelGenSocket>();
        nextTargetSockets = new List<LevelGenSocket>();
        
        currentSpawnPool = new List<LevelGenTile>();
        
        // With no start socket, every list stays empty, no target is ever passed, and nothing is
        // generated.
        if(DebugStartPrefab != null)
        {
            currentTargetSockets.Add(DebugStartPrefab);
            // The start socket's own prefab sockets become the first next targets.
            nextTargetSockets = DebugStartPrefab.getPrefabSocket();
        }
    }

    private void Update()
    {
        if (hasPlayerPassedCurrentTargetSocket())
        {
            determineNewSocketTargets();
        }
        CheckDifficultyUpdate();
    }

    private void CheckDifficultyUpdate()
    {
        // For example, a score of 800 gives difficulty 2. Exactly 1500 also gives 2, because the
        // comparisons are strict.
        int currentScore = gameManager.getScores()[0];
        if (currentScore > 1500)
        {
            currentDifficulty = 3;
        } else if (currentScore > 750)
        {
            currentDifficulty = 2;
        }
        else
        {
            currentDifficulty = 1;
        }
        Debug.Log(currentDifficulty);
    }

    private void determineNewSocketTargets()
    {
        // The oldest passed socket and the sockets linked to it are removed only when more than
        // one passed socket remains, so at least one stays behind the player.
        if (lastSockets.Count > 1)
        {
            despawnSockets(lastSockets[0]);
        }
        
        List<LevelGenSocket> nextNextTargetSockets = new List<LevelGenSocket>();

        // This is picked before the current targets are moved. Update calls this method only after
        // a current target was passed, so that list is not empty here and the pick is not null.
        LevelGenSocket nextActualSocketTarget = selectNextSpawnSocket();
        
        
        //Move current Socket targets to last sockets
        foreach (LevelGenSocket socket in currentTargetSockets)
        {
            lastSockets.Add(socket);
        }
        currentTargetSockets.Clear();

        
        
        //Move next Socket targets to current sockets
        foreach (var socket in nextTargetSockets)
        {            
            // Only sockets on the prefab behind the chosen socket grow tiles. Sockets on other
            // branches are dropped from tracking without spawning anything.
            if (nextActualSocketTarget.prefabHasConnection(socket))
            {
                // using a foreach to cast it because i cant cast a List<Subclass> straight up
                foreach (var item in SpawnNextTile(socket))
                {
                    nextNextTargetSockets.Add(item);
                }
                currentTargetSockets.Add(socket);
            }
        }
        
        nextTargetSockets.Clear();
        nextTargetSockets = nextNextTargetSockets;
    }

    private bool hasPlayerPassedCurrentTargetSocket()
    {
        foreach (var socket in currentTargetSockets)
        {
            // Only x is compared: a socket counts as passed once it lies left of the player, and
            // one passed socket is enough.
            if (socket.transform.position.x - player.transform.position.x < 0)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Destroys the spawned tile and the socket component for this socket and for each linked
    /// socket that is still in lastSockets. Linked sockets that are no longer listed are skipped.
    /// </summary>
    private void despawnSockets(LevelGenSocket socket)
    {
        foreach (LevelGenSocket removedSocket in socket.getLinkedSockets())
        {
            if (lastSockets.Remove(removedSocket))
            {
                removedSocket.RemoveSocket();
            }
        }
        socket.RemoveSocket();
        lastSockets.Remove(socket);
    }

    private LevelGenSocket selectNextSpawnSocket()
    {
        // Returns the current target closest to the player in straight-line distance, where a tie
        // keeps the earlier socket, or null when there are no targets.
        if (currentTargetSockets.Count == 1)
        {
            return currentTargetSockets[0];
        }

        if (currentTargetSockets.Count > 1)
        {
            LevelGenSocket closestSocket = currentTargetSockets[0];
            float closestDistance = Vector2.Distance(currentTargetSockets[0].transform.position, player.transform.position);
            foreach (LevelGenSocket socket in currentTargetSockets)
            {
                if (socket == closestSocket)
                {
                    continue;
                }

                float distance = Vector2.Distance(socket.transform.position, player.transform.position);

                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closestSocket = socket;
                }
            }

            return closestSocket;
        }

        return null;
    }

    public void resetAll()
    {
    }

    public int getDifficulty()
    {
        return currentDifficulty;
    }

    public void setDifficulty(int newDiff)
    {
        currentDifficulty = newDiff;
    }

    public List<LevelGenSocket> SpawnNextTile(LevelGenSocket socket)
    {
        // Testing mode takes scriptedTestTiles in list order and refills from that list whenever
        // it runs empty, so the sequence repeats.
        if (tileTestingMode)
        {
            if (currentSpawnPool.Count == 0)
            {
                currentSpawnPool.AddRange(scriptedTestTiles);
            }
            LevelGenTile tile = currentSpawnPool[0];
            currentSpawnPool.Remove(tile);
            return socket.SpawnTile(tile);
        }

        // The pool is refilled when it is empty or when half of the last refresh has been used.
        // With 7 tiles, the refill happens once 3 or fewer remain, because 7 / 2 is 3 in integer
        // division. The refill replaces whatever tiles are left.
        if (currentSpawnPool.Count == 0 || (_normalPoolSize > 0 && currentSpawnPool.Count <= (_normalPoolSize / 2)))
        {
            RefreshNormalPool();
        }

        LevelGenTile chosen = null;

        // During a run, the first pool tile with the current exit state is taken. If no tile
        // matches, the run ends and the front tile is used instead.
        if (_tilesRemainingWithSameType > 0)
        {

            chosen = currentSpawnPool.FirstOrDefault(t => t.exitPlayerState == _currentExitState);
            
            if (chosen == null)
            {
                _tilesRemainingWithSameType = 0;
                chosen = currentSpawnPool[0];
            }
        }
        else
        {
            chosen = currentSpawnPool[0];
        }

        currentSpawnPool.Remove(chosen);
        
        // A run counts down; when no run is active, the chosen tile's state becomes the state to
        // match.
        if (_tilesRemainingWithSameType > 0)
        {
            _tilesRemainingWithSameType--;
        }
        else
        {
            _currentExitState = chosen.exitPlayerState;
            _tilesRemainingWithSameType = 0;
        }

        return socket.SpawnTile(chosen);
    }
    
    private void RefreshNormalPool()
    {
        // Keeps tiles at the current difficulty and at the one below it; at difficulty 2, tiles of
        // difficulty 1 and 2 qualify.
        List<LevelGenTile> pool = tilePrefabs.Where(t => t.difficulty >= (currentDifficulty - 1) && t.difficulty <= currentDifficulty).ToList();

        
        // A Fisher–Yates shuffle: each position, from the end, swaps with a random index at or
        // before it. The integer Random.Range excludes its upper bound, hence i + 1.
        for (int i = pool.Count - 1; i > 0; i--)
        {
            int randomIndex = Random.Range(0, i + 1);
            (pool[i], pool[randomIndex]) = (pool[randomIndex], pool[i]);
        }

        currentSpawnPool = pool;
        _normalPoolSize = currentSpawnPool.Count;
    }
}
