/*
 * Plain data holders for names tied to map locations, each name flagged as owned or free.
 */
using UnityEngine;

public class FixedName
{
    public string name;
    /// <summary>
    /// Starts false.
    /// </summary>
    public bool owned;

    public FixedName(string name)
    {
        this.name = name;
    }
}

public class LocationNameGroup
{
    public Vector2 pos;
    public int range;
    public FixedName[] names;

    public LocationNameGroup(Vector2 pos, int range, FixedName[] names)
    {
        this.pos = pos;
        this.range = range;
        this.names = names;
    }
}
