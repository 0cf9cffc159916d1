/*
 * Marks the anchor point of a tile prefab. LevelGenSocket.SpawnTile finds it, reads its sockets,
 * and moves the tile so this object lands on the spawning socket. In Start, each listed socket
 * receives the full list, including itself, as its linked sockets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LevelGenSpawnConnector : MonoBehaviour
{
    [SerializeField] private List<LevelGenSocket> levelObjSockets;
    
    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        List<LevelGenSocket> allSockets = new List<LevelGenSocket>(levelObjSockets);
        foreach (var socket in levelObjSockets)
        {
            socket.receiveLinkedSockets(allSockets);
        }

        // The empty check runs after the linking loop; with no sockets the loop links nothing,
        // then this throws.
        if (levelObjSockets.Count == 0)
        {
            throw new Exception("LevelConnectors has no Sockets! Select one or more than one in the inspector!");
        }

        
    }

    public List<LevelGenSocket> getLevelSockets()
    {
        return levelObjSockets;
    }

    public Vector2 getPos()
    {
        return gameObject.transform.position;
    }
    
}
