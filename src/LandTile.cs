/*
 * Holds one map cell's state: land and walkability flags, current and rightful nation, tile type,
 * attack count and fixed grid coordinates, plus pathfinding scratch fields where fCost is gCost
 * plus hCost and cameFromNode links back along a route.
 */
using UnityEngine;

public class LandTile {
    public bool land;
    public bool walkable;
    public Nation nation;
    public Nation rightfulOwner;
    public Type type;
    public int attacks;
    public readonly int x, y;

    public bool isCapital() {
        return type == Type.Capital;
    }
 
    public bool isCity() {
        return type == Type.City;
    }

    public bool isCore() {
        return type == Type.Core;
    }

    public bool isEmpty() {
        return type == Type.Empty;
    }

    /// <summary>
    /// The two-argument Vector3 constructor sets z to 0, so tiles sit on the flat plane.
    /// </summary>
    public Vector3 position => new Vector3(x, y);
    
    public LandTile(int x, int y) {
        this.x = x;
        this.y = y;
    }

    public int gCost, hCost, fCost;
    public LandTile cameFromNode;
    
    /// <summary>
    /// fCost is not kept in sync automatically, so call this after every change to gCost or hCost.
    /// </summary>
    public void CalculateFCost() {
        fCost = gCost + hCost;
    }

    public enum Type {
        Empty,
        Capital,
        Core,
        City
    }
}
