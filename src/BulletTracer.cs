/*
 * Tests line of sight on a tile grid. Tiles are unit squares whose centers sit at index + 0.5. The
 * segment between the start and end centers is tested against a shrunken square for each tile in
 * their bounding box. Every tile the segment crosses must pass the caller's predicate.
 */
using System;
using UnityEngine;


public class BulletTracer
{
    public BulletTracer()
    {
    }

	/// <summary>
	/// Trace a line and stops on obstacles. Return true, if trace was successful.
	/// </summary>
	public static bool Trace(int startI, int startJ, int endI, int endJ, Func<int, int, bool> IsShootable)
	{
		// The target tile must pass the predicate even if no square test would reach it.
		if(IsShootable(endI, endJ) == false)
		{
			return false;
		}

		// The squares are shrunk to 0.805 of a tile so a line that only clips a tile's corner is
		// not blocked. Example: (0,0) to (1,1) runs along i = j and misses the squares of (0,1)
		// and (1,0), whose ranges are 0.0975–0.9025 and 1.0975–1.9025.
		float tileSize = 1;
		float tileHalfSize = tileSize * 0.5f;

		int minI = Math.Min(startI, endI);
		int maxI = Math.Max(startI, endI);
		int minJ = Math.Min(startJ, endJ);
		int maxJ = Math.Max(startJ, endJ);
		
		float posI;
		float posJ;

		float startZ = startI + tileHalfSize;
		float startX = startJ + tileHalfSize;

		float endZ = endI + tileHalfSize;
		float endX = endJ + tileHalfSize;

		// The start tile is also tested, because the segment leaves its center through the
		// square's edge.
		for(int i = minI; i <= maxI; i++)
		{
			posI = i + tileHalfSize;
			for(int j = minJ; j <= maxJ; j++)
			{
				posJ = j + tileHalfSize;
				if(IsCollide(posI, posJ, tileSize * 0.805f, startZ, startX, endZ, endX) == false)
				{
					continue;
				}

				if(IsShootable(i, j) == false)
				{
					return false;
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Same trace as Trace, taking a different predicate.
	/// </summary>
	public static bool TraceNullAndJumpOver(int startI, int startJ, int endI, int endJ, Func<int, int, bool> IsExistAndCanJumpOver)
	{
	    return Trace(startI, startJ, endI, endJ, IsExistAndCanJumpOver);
	}

	/// <summary>
	/// A tile counts as hit when the segment crosses any of the square's four edges.
	/// </summary>
	private static bool IsCollide(float centerX, float ceneterZ, float size, float startX, float startZ, float endX, float endZ) {
		float half = size * 0.5f;
		if(IsCollideLineAndLine(centerX - half, ceneterZ - half, centerX + half, ceneterZ - half, startX, startZ, endX, endZ)) {
			return true;
		}
		if(IsCollideLineAndLine(centerX + half, ceneterZ - half, centerX + half, ceneterZ + half, startX, startZ, endX, endZ)) {
			return true;
		}
		if(IsCollideLineAndLine(centerX + half, ceneterZ + half, centerX - half, ceneterZ + half, startX, startZ, endX, endZ)) {
			return true;
		}
		if(IsCollideLineAndLine(centerX - half, ceneterZ + half, centerX - half, ceneterZ - half, startX, startZ, endX, endZ)) {
			return true;
		}

		return false;
	}
	
	/// <summary>
	/// Standard segment test: the bounding ranges must overlap on both axes, and each segment's
	/// endpoints must lie on opposite sides of the other segment or touch it.
	/// </summary>
	private static bool IsCollideLineAndLine(float p1StartX, float p1StartZ, float p1EndX, float p1EndZ, float p2StartX, float p2StartZ, float p2EndX, float p2EndZ) {
		return IntersectBound(p1StartX, p1EndX, p2StartX, p2EndX) &&
		       IntersectBound(p1StartZ, p1EndZ, p2StartZ, p2EndZ) &&
		       Area(p1StartX, p1StartZ, p1EndX, p1EndZ, p2StartX, p2StartZ) * Area(p1StartX, p1StartZ, p1EndX, p1EndZ, p2EndX, p2EndZ) <= 0 &&
               Area(p2StartX, p2StartZ, p2EndX, p2EndZ, p1StartX, p1StartZ) * Area(p2StartX, p2StartZ, p2EndX, p2EndZ, p1EndX, p1EndZ) <= 0;
	}

	/// <summary>
	/// Twice the signed triangle area; the sign tells which side of the first line the third point
	/// lies on.
	/// </summary>
	private static float Area(float x1, float y1, float x2, float y2, float x3, float y3) {
		return (x2-x1)*(y3-y1) - (y2-y1)*(x3-x1);
	}

	private static bool IntersectBound(float a, float b, float c, float d) {
		if (a>b) {
			Swap(ref a, ref b);
		}
		if (c>d) {
			Swap(ref c, ref d);
		}

		// Endpoints are sorted first, so the range order passed in does not matter.
		return Math.Max(a,c) <= Math.Min(b,d);
	}

	private static void Swap (ref float a, ref float b) {
		float c = b;
		b = a;
		a = c;
	}
}
