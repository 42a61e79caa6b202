/*
 * Runs A*-style searches over a SimpleGrid of LandTile cells and keeps each search's costs and
 * parent links on the tiles themselves. Every search first resets gCost and cameFromNode on all
 * tiles, and openList and closedList are shared fields rebuilt per call, so two searches on one
 * grid cannot overlap. FindPath returns the chain of tiles back to the start once it reaches any
 * tile of the end tile's nation. FindNation walks only owned tiles and reports which nation it
 * reaches, falling back to the first foreign nation it meets. Moves are 8-directional and cost 10
 * straight or 14 diagonal.
 */
using System.Collections.Generic;
using UnityEngine;

public class GridPathfinding {

    private const int MOVE_STRAIGHT_COST = 10;
    private const int MOVE_DIAGONAL_COST = 14;

    private SimpleGrid<LandTile> grid;
    private List<LandTile> openList;
    private List<LandTile> closedList;

    public GridPathfinding(SimpleGrid<LandTile> grid) {
        this.grid = grid;
    }

    public Nation FindNation(int startX, int startY, int endX, int endY, bool allowAnyTarget = false) {
        Nation backupTarget = null;
        LandTile startNode = grid.GetValue(startX, startY);
        LandTile endNode = grid.GetValue(endX, endY);

        // These lists are instance fields, so each call replaces the previous call's lists.
        openList = new List<LandTile>() { startNode };
        this.closedList = new List<LandTile>();

        // Resets every tile so that costs and parent links from an earlier search cannot leak into
        // this one.
        for (int x = 0; x < grid.width; x++) {
            for (int y = 0; y < grid.height; y++) {
                LandTile pathNode = grid.GetValue(x, y);
                pathNode.gCost = int.MaxValue;
                pathNode.CalculateFCost();
                pathNode.cameFromNode = null;
            }
        }

        startNode.gCost = 0;
        startNode.hCost = CalculateDistance(startNode, endNode);
        startNode.CalculateFCost();

        while (openList.Count > 0) {
            LandTile currentNode = GetLowestFCostNode(openList);

            // Once a fallback nation is known, the search stops after closing more than twice
            // Map.longerMeasurement tiles and returns that fallback. Blocked and foreign
            // neighbours count toward this total because they are closed too.
            if (backupTarget != null && closedList.Count > Map.longerMeasurement * 2f) {
                break;
            }

            // With allowAnyTarget, foreign-owned neighbours are allowed into the open list, so the
            // first one expanded in fCost order is returned.
            if (allowAnyTarget && currentNode.nation != null && currentNode.nation != startNode.nation) {
                return currentNode.nation;
            }

            // Success means reaching any tile of the end tile's nation, not necessarily the end
            // tile itself. If the end tile has no nation this never matches.
            if (currentNode.nation != null && currentNode.nation == endNode.nation) {
                return currentNode.nation;
            }

            openList.Remove(currentNode);
            closedList.Add(currentNode);

            foreach (LandTile neighbour in GetNeighbourList(currentNode)) {
                if (closedList.Contains(neighbour))
                    continue;

                // Unowned or unwalkable tiles are closed at once, so this search only crosses
                // owned land.
                if (!neighbour.walkable || neighbour.nation == null) {
                    closedList.Add(neighbour);
                    continue;
                }

                // return backup target if end is not found
                if (!allowAnyTarget && neighbour.nation != startNode.nation && neighbour.nation != endNode.nation) {
                    // Only the first foreign nation met is kept. Its tile is closed, so the search
                    // never passes through it.
                    if (backupTarget == null) {
                        backupTarget = neighbour.nation;
                    }

                    closedList.Add(neighbour);
                    continue;
                }

                // Adds 10 for a straight step or 14 for a diagonal one, computed with the same
                // octile formula as the heuristic.
                int tentativeGCost = currentNode.gCost + CalculateDistance(currentNode, neighbour);
                if (tentativeGCost < neighbour.gCost) {
                    neighbour.cameFromNode = currentNode;
                    neighbour.gCost = tentativeGCost;
                    neighbour.hCost = CalculateDistance(neighbour, endNode);
                    neighbour.CalculateFCost();

                    if (!openList.Contains(neighbour))
                        openList.Add(neighbour);
                }
            }
        }

        // Out of nodes on the openList and target not found
        if (backupTarget != null) {
            // The open list ran out before the end nation was reached, so the first foreign nation
            // met is returned.
            return backupTarget;
        }

        return null;
    }

    public List<LandTile> FindPath(int startX, int startY, int endX, int endY) {
        LandTile startNode = grid.GetValue(startX, startY);
        LandTile endNode = grid.GetValue(endX, endY);

        openList = new List<LandTile> { startNode };
        closedList = new List<LandTile>();

        for (int x = 0; x < grid.width; x++) {
            for (int y = 0; y < grid.height; y++) {
                LandTile pathNode = grid.GetValue(x, y);
                pathNode.gCost = int.MaxValue;
                pathNode.CalculateFCost();
                pathNode.cameFromNode = null;
            }
        }

        startNode.gCost = 0;
        startNode.hCost = CalculateDistance(startNode, endNode);
        startNode.CalculateFCost();

        while (openList.Count > 0) {
            LandTile currentNode = GetLowestFCostNode(openList);
            // Like FindNation, this succeeds at the first tile owned by the end tile's nation. If
            // the end tile is unowned, the walkable region is exhausted and null is returned.
            if (currentNode.nation != null && currentNode.nation == endNode.nation) {
                return CalculatePath(currentNode);
            }

            openList.Remove(currentNode);
            closedList.Add(currentNode);

            foreach (LandTile neighbour in GetNeighbourList(currentNode)) {
                if (closedList.Contains(neighbour))
                    continue;

                // Only walkability blocks a tile here. Unowned and foreign tiles may be crossed,
                // unlike in FindNation.
                if (!neighbour.walkable) {
                    closedList.Add(neighbour);
                    continue;
                }

                int tentativeGCost = currentNode.gCost + CalculateDistance(currentNode, neighbour);
                if (tentativeGCost < neighbour.gCost) {
                    neighbour.cameFromNode = currentNode;
                    neighbour.gCost = tentativeGCost;
                    neighbour.hCost = CalculateDistance(neighbour, endNode);
                    neighbour.CalculateFCost();

                    if (!openList.Contains(neighbour))
                        openList.Add(neighbour);
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Returns up to eight tiles; bounds are checked here, so a corner tile gets 3 and an edge tile
    /// gets 5.
    /// </summary>
    private List<LandTile> GetNeighbourList(LandTile tile) {
        List<LandTile> neighbourList = new List<LandTile>();

        if (tile.x - 1 >= 0) {
            neighbourList.Add(grid.GetValue(tile.x - 1, tile.y));
            if (tile.y - 1 >= 0)
                neighbourList.Add(grid.GetValue(tile.x - 1, tile.y - 1));
            if (tile.y + 1 < grid.height)
                neighbourList.Add(grid.GetValue(tile.x - 1, tile.y + 1));
        }
        if (tile.x + 1 < grid.width) {
            neighbourList.Add(grid.GetValue(tile.x + 1, tile.y));
            if (tile.y - 1 >= 0)
                neighbourList.Add(grid.GetValue(tile.x + 1, tile.y - 1));
            if (tile.y + 1 < grid.height)
                neighbourList.Add(grid.GetValue(tile.x + 1, tile.y + 1));
        }
        if (tile.y - 1 >= 0)
            neighbourList.Add(grid.GetValue(tile.x, tile.y - 1));
        if (tile.y + 1 < grid.height)
            neighbourList.Add(grid.GetValue(tile.x, tile.y + 1));

        return neighbourList;
    }

    /// <summary>
    /// The list runs from the reached tile back to the start, with the start tile last. The start
    /// tile's cameFromNode stays null after the reset, which ends the walk.
    /// </summary>
    private List<LandTile> CalculatePath(LandTile endNode) {
        List<LandTile> path = new List<LandTile>();
        path.Add(endNode);
        LandTile currentNode = endNode;
        while (currentNode.cameFromNode != null) {
            path.Add(currentNode.cameFromNode);
            currentNode = currentNode.cameFromNode;
        }

        return path;
    }

    /// <summary>
    /// Linear scan over the open list; on a tie the tile that appears first in the list wins.
    /// </summary>
    private LandTile GetLowestFCostNode(List<LandTile> pathNodeList) {
        LandTile lowestFCostNode = pathNodeList[0];

        for (int i = 1; i < pathNodeList.Count; i++) {
            if (pathNodeList[i].fCost < lowestFCostNode.fCost) {
                lowestFCostNode = pathNodeList[i];
            }
        }
        return lowestFCostNode;
    }

    private int CalculateDistance(LandTile a, LandTile b) {
        int xDistance = Mathf.Abs(a.x - b.x);
        int yDistance = Mathf.Abs(a.y - b.y);
        int remaining = Mathf.Abs(xDistance - yDistance);

        // Octile distance: for example, dx 3 and dy 5 give 14 * 3 + 10 * 2 = 62.
        return MOVE_DIAGONAL_COST * Mathf.Min(xDistance, yDistance) + MOVE_STRAIGHT_COST * remaining;
    }
}
