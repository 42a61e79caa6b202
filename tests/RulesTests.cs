/*
 * Checks pathfinding, war counting, name codes and grid rules directly on the classes, without the
 * Player or a scene. The assembly attribute turns off parallel runs across the whole test
 * assembly, since these tests and the Player tests share static state such as Map, Settings and
 * Engine. Grid builds small land grids from drawn rows and creates a Nation at the first tile of
 * each letter.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The rules the jobs rest on that run without a scene.</summary>
public class RulesTests
{
    /// <summary>Builds a land grid from rows drawn top down: '.' water, '#' no nation, a letter a nation's tile.</summary>
    static SimpleGrid<LandTile> Grid(Dictionary<char, Nation> nations, params string[] rows)
    {
        int w = rows[0].Length, h = rows.Length;
        // Cells are 0.2 units from the origin, and every null cell from the factory is replaced in
        // the loop.
        SimpleGrid<LandTile> grid = new SimpleGrid<LandTile>(w, h, 0.2f, default(Vector3), () => null);
        for (int y = 0; y < h; y++)
        {
            for (int x = 0; x < w; x++)
            {
                // Rows are drawn top down, so the first drawn row is the highest y.
                char c = rows[h - 1 - y][x];
                LandTile tile = new LandTile(x, y) { land = c != '.', walkable = c != '.' };
                if (char.IsLetter(c))
                {
                    // The first tile of each letter founds the nation, and later tiles with that
                    // letter join it.
                    if (!nations.ContainsKey(c)) nations[c] = new Nation(tile) { name = c.ToString() };
                    tile.nation = nations[c];
                }
                grid.SetValue(x, y, tile);
            }
        }
        // Map.longerMeasurement is static, so each grid built here overwrites it with its larger
        // side, which is 6 for the 6 x 2 grids below.
        Map.longerMeasurement = Mathf.Max(w, h);
        return grid;
    }

    [Fact]
    public void FindNationReachesTheTargetOrFallsBackToTheFirstThirdNation()
    {
        var n = new Dictionary<char, Nation>();
        GridPathfinding reachable = new GridPathfinding(Grid(n, "AAABBB", "AAABBB"));
        Assert.Same(n['B'], reachable.FindNation(0, 0, 5, 0));

        n = new Dictionary<char, Nation>();
        GridPathfinding blocked = new GridPathfinding(Grid(n, "AAC.BB", "AAC.BB"));
        // Water at x = 3 cuts A off from B, so the result falls back to C, the third nation
        // reached.
        Assert.Same(n['C'], blocked.FindNation(0, 0, 5, 0));

        n = new Dictionary<char, Nation>();
        GridPathfinding alone = new GridPathfinding(Grid(n, "AA##BB", "AA##BB"));
        // Unowned land in between gives no third nation, so the result is null.
        Assert.Null(alone.FindNation(0, 0, 5, 0));
    }

    [Fact]
    public void FindNationWithAnyTargetTakesTheFirstOtherNationMet()
    {
        var n = new Dictionary<char, Nation>();
        // The top row is drawn first, so C sits at (2, 0) on the bottom row, between A's start and
        // B at (5, 0).
        GridPathfinding pathfinding = new GridPathfinding(Grid(n, "AAAAAB", "AACAAB"));
        // With true, the first other nation met wins; with false, the search goes on to the named
        // target B.
        Assert.Same(n['C'], pathfinding.FindNation(0, 0, 5, 0, true));
        Assert.Same(n['B'], pathfinding.FindNation(0, 0, 5, 0, false));
    }

    [Fact]
    public void RebelWarsCountHalfOnlyPastTwo()
    {
        Nation nation = new Nation(new LandTile(0, 0));
        nation.wars.AddRange(new[] { new War(null, 1, true), new War(null, 1, true), new War(null, 1, false) });
        // Two wars of the first kind and one of the second count as 3, and adding two more of the
        // first kind leaves it at 3.
        Assert.Equal(3f, nation.warCountModifier);
        nation.wars.AddRange(new[] { new War(null, 1, true), new War(null, 1, true) });
        Assert.Equal(3f, nation.warCountModifier);
    }

    [Fact]
    public void NameCodesAlwaysHoldOnePartAndParseToNames()
    {
        Engine.Reset();
        NameGenerator generator = new GameObject("names", typeof(NameGenerator)).GetComponent<NameGenerator>();
        Random.InitState(3);
        for (int i = 0; i < 500; i++)
        {
            int[] code = generator.GetRandomNameCode();
            Assert.InRange(code[0], -1, Names.firstName.Count - 1);
            // The last part may be -1 only when the first is not, so every code holds at least one
            // part.
            Assert.InRange(code[1], code[0] < 0 ? 0 : -1, Names.lastName.Count - 1);
        }
        Assert.Equal("Redland", generator.ParseNameCode(new[] { 0, 0 }));
        Assert.Equal("Red", generator.ParseNameCode(new[] { 0, -1 }));
        Assert.Equal("Haven", generator.ParseNameCode(new[] { -1, 1 }));
        // Each part is followed by an underscore.
        Assert.Equal("0_-1_", generator.GetNameCodeAsString(new[] { 0, -1 }));
    }

    [Fact]
    public void GridClampsReadsIgnoresOutsideWritesAndPlacesCells()
    {
        SimpleGrid<int> grid = new SimpleGrid<int>(4, 3, 2f, new Vector3(1, 1), () => 0);
        int changes = 0;
        grid.OnGridValueChanged += (s, e) => changes++;
        grid.SetValue(0, 2, 7);
        grid.SetValue(4, 0, 9);
        // x = 4 is past the width of 4, so that write is dropped and fires no change event.
        Assert.Equal(1, changes);
        // Reads clamp: x = -3 goes to 0 and y = 5 goes to 2, and both land on the cell written
        // with 7.
        Assert.Equal(7, grid.GetValue(-3, 2));
        Assert.Equal(7, grid.GetValue(0, 5));
        // A cell's position is the origin plus its index times the cell size: (1 + 1·2, 1 + 2·2) =
        // (3, 5), and the centre adds half a cell, giving (4, 6).
        Assert.Equal(new Vector3(3, 5), grid.GetWorldPosition(1, 2));
        Assert.Equal(new Vector3(4, 6), grid.GetWorldPosition(1, 2, true));
        grid.GetXY(new Vector3(0.5f, 4), out int x, out int y);
        // GetXY floors without clamping: (0.5 - 1) / 2 = -0.25 gives -1, and (4 - 1) / 2 = 1.5
        // gives 1.
        Assert.Equal((-1, 1), (x, y));
    }
}
