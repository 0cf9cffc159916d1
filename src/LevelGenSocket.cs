using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A point where a tile is attached. After SpawnTile, prefabSockets holds the sockets of the tile
/// it spawned.
/// </summary>
public class LevelGenSocket: MonoBehaviour
{
    private LevelGenManager levelGenManager;
    private LevelGenTile assignedTile;
    private GameObject spawnedTile;
    //connnected sockets on the same tile
    [SerializeField] public List<LevelGenSocket> DebugLinkedSockets;
    // Made here, so a connector whose Start runs first can already hand its sockets over.
    private List<LevelGenSocket> linkedSockets = new List<LevelGenSocket>();
    //all sockets on the prefab behind this socket
    [SerializeField] public List<LevelGenSocket> prefabSockets;

    [SerializeField] public bool DebugMeasureToGround; //Debug measure distance to ground for generating Levels
    
    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        levelGenManager = LevelGenManager.instance;
        // Copied, so sockets received from the connector are added to this list and not to the
        // serialized one.
        linkedSockets.AddRange(DebugLinkedSockets);

        if (DebugMeasureToGround)
        {
            const float maxDistance = 100f;
            RaycastHit2D hit = Physics2D.Raycast(transform.position, Vector2.down, maxDistance);
            
            Debug.Log("Hit distance: " + hit.distance.ToString());
        }
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }


    public List<LevelGenSocket> getLinkedSockets()
    {
        return linkedSockets;
    }

    public void receiveLinkedSockets(List<LevelGenSocket> linkedSockets)
    {
        this.linkedSockets.AddRange(linkedSockets);
    }

    public List<LevelGenSocket> SpawnTile(LevelGenTile tile)
    {
        assignedTile = tile;
        
        // The tile is placed at the socket first, then shifted so its connector lands on the
        // socket. Socket at (10,2) and connector at (11,1) give a gap of (-1,1).
        spawnedTile = Instantiate(assignedTile.prefab,
            new Vector3(transform.position.x, transform.position.y, 0),
            Quaternion.identity); //Quaternions not supported in 2D => spawns with Rotation 0

        LevelGenSpawnConnector[] spawnConnectors = spawnedTile.GetComponentsInChildren<LevelGenSpawnConnector>(true);

        // Exactly one connector is required, inactive children included.
        if (spawnConnectors.Length != 1)
        {
            throw new Exception("Tile has no levelConnectors or more than one levelConnector! Please fix in tile: " + assignedTile.prefab.name);
        }
        
        prefabSockets = spawnConnectors[0].getLevelSockets();

        Vector2 gapToFirstSocket = new Vector2(transform.position.x, transform.position.y) - spawnConnectors[0].getPos();

        spawnedTile.transform.position = new Vector3(spawnedTile.transform.position.x + gapToFirstSocket.x, spawnedTile.transform.position.y + gapToFirstSocket.y, 0);
        
        return prefabSockets;
    }

    public List<LevelGenSocket> getPrefabSocket()
    {
        return prefabSockets;
    }

    public bool prefabHasConnection(LevelGenSocket socket)
    {
        return (prefabSockets.IndexOf(socket) != -1);
    }

    /// <summary>
    /// Destroys the spawned tile and this component. The socket's GameObject remains.
    /// </summary>
    public void RemoveSocket()
    {
        Destroy(spawnedTile);
        Destroy(this);
    }
    
}
