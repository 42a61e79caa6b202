/*
 * Holds one nation's state: its capital, cities, core tiles, wars, lineage links, and area, with
 * the largest area it has ever reached tracked automatically. Start and end times are stored as
 * raw Time.time values. The public year properties report them relative to Settings.dayZeroTime,
 * and getAge uses the raw values.
 */
using UnityEngine;
using System.Collections.Generic;

public class Nation
{
	public int[] nameCode;
	public string name;
	public int colorId;
	public Color color;
	public LandTile capital;
	public List<War> wars;
	public List<LandTile> cities;
	public List<LandTile> cores;
	public bool destroyed;

    public float warCountModifier
	{ // Discount the multiple rebel wars
		get
		{
			// Example: 5 wars with 3 rebel wars gives 5 - 1.5 = 3.5. With 2 or fewer rebel wars,
			// nothing is discounted.
			int rebelWarCount = this.wars.FindAll(war => war.rebelWar).Count;
			if (rebelWarCount > 2)
            {
				return this.wars.Count - (rebelWarCount / 2f); 
            }
			return this.wars.Count;
		}
	}

	float _startYear;
	public float startYear
	{
		get { return _startYear - Settings.dayZeroTime; }
		set { _startYear = value; }
	}

	float _endYear;
	public float endYear
	{
		get { return _endYear - Settings.dayZeroTime; }
		set { _endYear = value; }
	}

	int _area;
	public int area {
		get { return _area; }
		// maxArea only ever rises, so it keeps the peak area even after the nation shrinks.
		set { _area = value; maxArea = Mathf.Max(maxArea, _area); }
	}

	public int maxArea;
	public int citiesToBuild;
	public float revoltPercent;
	public int totalWars;
	public Nation destroyedBy;
	public Nation revoltedFrom;
    public Nation alliance;
    public int attacksAgainstAlly;

    public List<Nation> revoltedNations;
	public List<Nation> destroyedKingdoms;

    public Nation(LandTile capital)
	{
		this.capital = capital;
		startYear = Time.time;
		destroyedKingdoms = new List<Nation>();
		revoltedNations = new List<Nation>();
		cities = new List<LandTile>();
		cores = new List<LandTile>();
		wars = new List<War>();
    }

	public float getAge()
	{
		if (destroyed)
			return _endYear - _startYear;
		return Time.time - _startYear;
	}

	public override string ToString()
	{
		return name;
	}
}
