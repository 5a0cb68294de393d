using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Routes over the hex grid, priced in ticks. Every client recomputes the paths of every order, so
/// the search is deterministic: a Dijkstra whose open set is ordered by a total key (cost, steps,
/// map_y, map_x), or (steps, cost, map_y, map_x) for the shortest path.
/// </summary>
public static class PathFinder
{
	// Ticks to enter a field. A turn is GameSetup.CALLUP_TICKS_INTERVAL ticks, and
	// GameSetup.MAX_PATH_LENGTH (one turn) takes an army 6 fields along a road, 4 over land or sea
	// and 2 through sand or snow.
	private static readonly int ROAD_TICKS = 2;
	private static readonly int LAND_TICKS = 3;
	private static readonly int SLOW_TICKS = 6;
	// A hop between two airports takes half a turn, whatever the distance.
	private static readonly int FLIGHT_TICKS = 6;
	// Road building only: a forced road crosses sea or mountains as a last resort.
	private static readonly int FORCED_TICKS = 12;

	private class Node
	{
		public int cost;
		public int steps;
		public MapField prev;
		public bool done;
	}

	/// <summary>
	/// Path from 'from' to 'to', both included, or null when there is none. party is the moving
	/// party's seat (-1 for none: no airport hops). roads is the road-building mode of the map
	/// generator: it ignores ports and ships, and crosses sea and mountains only when forced.
	/// army and reserved are null and false at every call site; no rule reads them. shortest asks
	/// for the fewest steps instead of the fewest ticks. limit returns only the part of the route
	/// that is reached within GameSetup.MAX_PATH_LENGTH ticks (null if not even one step is).
	/// </summary>
	public static MapField[] findPath(MapField from, MapField to, Army army, int party, bool roads = false, bool reserved = false, bool forced = false, bool shortest = false, bool limit = false)
	{
		if (from == null || to == null)
			return null;

		BetterList<MapField> airports = roads ? null : getAirports(party);
		Dictionary<MapField, Node> nodes = new Dictionary<MapField, Node>();
		SortedDictionary<long, MapField> open = new SortedDictionary<long, MapField>();

		Node start = new Node();
		nodes[from] = start;
		open.Add(key(start, from, shortest), from);

		while (open.Count > 0)
		{
			// Take the open field with the smallest key.
			MapField field = null;
			foreach (KeyValuePair<long, MapField> first in open)
			{
				field = first.Value;
				open.Remove(first.Key);
				break;
			}
			Node node = nodes[field];
			node.done = true;
			if (field == to)
				break;

			for (int i = 0; i < 6; i++)
				relax(field, field.neighbors[i], node, nodes, open, airports, roads, forced, shortest);
			if (isAirport(airports, field))
			{
				for (int i = 0; i < airports.size; i++)
					relax(field, airports[i], node, nodes, open, airports, roads, forced, shortest);
			}
		}

		Node end;
		if (!nodes.TryGetValue(to, out end) || !end.done)
			return null;

		List<MapField> path = new List<MapField>();
		for (MapField f = to; f != null; f = nodes[f].prev)
			path.Add(f);
		path.Reverse();

		if (limit)
		{
			int n = 1;
			int time = 0;
			while (n < path.Count && (time += moveCost(path[n - 1], path[n], roads)) <= GameSetup.MAX_PATH_LENGTH)
				n++;
			if (n < 2)
				return null;
			path.RemoveRange(n, path.Count - n);
		}
		return path.ToArray();
	}

	private static void relax(MapField field, MapField next, Node node, Dictionary<MapField, Node> nodes, SortedDictionary<long, MapField> open, BetterList<MapField> airports, bool roads, bool forced, bool shortest)
	{
		if (!walk(field, next, roads, forced, airports))
			return;

		Node candidate = new Node();
		candidate.cost = node.cost + moveCost(field, next, roads);
		candidate.steps = node.steps + 1;
		candidate.prev = field;

		Node old;
		if (nodes.TryGetValue(next, out old))
		{
			// Ties keep the first route found, which the fixed expansion order makes the same everywhere.
			if (old.done || key(candidate, next, shortest) >= key(old, next, shortest))
				return;
			open.Remove(key(old, next, shortest));
		}
		nodes[next] = candidate;
		open.Add(key(candidate, next, shortest), next);
	}

	// Total order of the open set; map coordinates are below 256 (road targets are stored as bytes).
	private static long key(Node node, MapField field, bool shortest)
	{
		long first = shortest ? node.steps : node.cost;
		long second = shortest ? node.cost : node.steps;
		return (first << 40) | (second << 16) | ((long)field.map_y << 8) | (long)field.map_x;
	}

	private static BetterList<MapField> getAirports(int party)
	{
		if (party < 0 || GameManager.getGameLogic() == null)
			return null;
		return GameManager.getGameLogic().getPartyAirports(party);
	}

	private static bool isAirport(BetterList<MapField> airports, MapField field)
	{
		for (int i = 0; airports != null && i < airports.size; i++)
		{
			if (airports[i] == field)
				return true;
		}
		return false;
	}

	private static bool isNeighbor(MapField from, MapField to)
	{
		for (int i = 0; i < 6; i++)
		{
			if (from.neighbors[i] == to)
				return true;
		}
		return false;
	}

	private static bool walk(MapField from, MapField to, bool roads, bool forced, BetterList<MapField> airports)
	{
		if (to == null || to.dummy || to == from)
			return false;

		// Flights go only between the party's own working airports.
		if (!isNeighbor(from, to))
			return isAirport(airports, from) && isAirport(airports, to);

		if (roads)
			return forced || (!to.isSea() && !to.isMountains());

		if (to.isMountains())
			return false;

		// Armies put to sea only from sea, from a port town or onto a waiting ship.
		if (to.isSea())
			return from.isSea() || from.isPortTown() || to.ship != null;

		return true;
	}

	/// <summary>
	/// Whether an army of the party may step from 'from' to 'to' (a neighbour, or one of the party's
	/// airports when 'from' is one too).
	/// </summary>
	public static bool canWalk(MapField from, MapField to, bool roads, Army army, int party)
	{
		return walk(from, to, roads, false, roads ? null : getAirports(party));
	}

	/// <summary>
	/// Ticks to step from 'from' to 'to'.
	/// </summary>
	public static int moveCost(MapField from, MapField to, bool roads = false)
	{
		if (!isNeighbor(from, to))
			return FLIGHT_TICKS;
		if (roads && (to.isSea() || to.isMountains()))
			return FORCED_TICKS;
		if (to.isSea())
			return LAND_TICKS;
		if (from.road && to.road)
			return ROAD_TICKS;
		if (to.type == FieldType.Sand || to.type == FieldType.Snow)
			return SLOW_TICKS;
		return LAND_TICKS;
	}

	/// <summary>
	/// Ticks to walk the path from index 'from' to its end.
	/// </summary>
	public static int getPathTime(MapField[] path, int from = 0)
	{
		int time = 0;
		for (int i = from; i < path.Length - 1; i++)
			time += moveCost(path[i], path[i + 1]);
		return time;
	}
}
