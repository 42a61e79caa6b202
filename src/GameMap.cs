/*
 * Holds one map's sprite, computed land area, nation cap and default thresholds.
 */
using UnityEngine;

[System.Serializable]
public class GameMap {
    public string name;
    public Sprite sprite;
    public int landArea;
    public int maxNations;
    public int defaultKingdomThreshold;
    public int defaultEmpireThreshold;
}
