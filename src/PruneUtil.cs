/*
 * Static helpers for level names, aspect scaling and testing branches against 2D colliders. Branch
 * tests sample three points: start, end and middle. The collider extensions use OverlapPoint by
 * default. Given a positive squared radius, they instead test distance from the collider's
 * position, or from the first segment of an edge collider. Shared static fields hold intermediate
 * values and are overwritten on every call.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;
using System.Linq;

public static class PruneUtil
{
    /// <summary>
    /// Removes "_iPhone" and everything after it from the loaded scene name, so "Level1_iPhone"
    /// matches "Level1".
    /// </summary>
    public static bool IsLevel(string val)
    {
        string name = Application.loadedLevelName;
            int index = name.IndexOf("_iPhone");
            if (index != -1) {
                name = name.Remove(index);
            }

        return val == name;
    }
    public static string StripLevelName(string lvl)
    {
        int index = lvl.IndexOf("_iPhone");
        if (index != -1)
        {
            lvl = lvl.Remove(index);
        }

        return lvl;
    }

    public static float FixAspectRatioY(float y)
    {
        float ratio = (float)Screen.width/(float)Screen.height;
        float yDiff = 3f/4f;

        // y is multiplied by 4/3 and by width/height; at 1920x1080 that is 1.333 × 1.778 ≈ 2.37.
        return y*(1/yDiff)*ratio;
    }

    static float startVal;
    static float endVal;
    static float midVal;
    static float val;
    /// <summary>
    /// Any point outside the ring yields -1, which Min picks. A non-negative result therefore means
    /// all three points lie in the ring and gives the smallest distance.
    /// </summary>
    public static float IsBetween(this Collider2D collider2D, TreeBranch branch, float minRadiusSqr, float maxRadiusSqr)
    {
        startVal = IsBetween (collider2D, branch.GetStartPos(), minRadiusSqr, maxRadiusSqr);
        endVal = IsBetween (collider2D, branch.GetEndPos(), minRadiusSqr, maxRadiusSqr);
        midVal = IsBetween (collider2D, branch.GetMidPos(), minRadiusSqr, maxRadiusSqr);
        val = Mathf.Min (startVal, midVal, endVal);
        if (val != -1) {
            return val;
        }
        return -1;
    }

    static Vector2 myPos;
    static Vector2[] edgePoints;
    public static bool IsInside(this Collider2D collider2D, TreeBranch branch, float radiusSqrOverride=-1f, bool reflect=false, Vector2[] cachedEdgePoints=null)
    {
        // A disabled collider contains nothing. Points are tried start, end, middle, stopping at
        // the first hit; reflect only affects end and middle.
        if (!collider2D.enabled) return false;
        if (collider2D.IsInside(branch.GetStartPos(), radiusSqrOverride, cachedEdgePoints))
        {
            return true;
        }
        else if (collider2D.IsInside(branch.GetEndPos(reflect), radiusSqrOverride, cachedEdgePoints))
        {
            return true;
        }
        else if (collider2D.IsInside(branch.GetMidPos(reflect), radiusSqrOverride, cachedEdgePoints))
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// With a positive override, an edge collider checks the squared Util.DistToLine distance
    /// between its first two points (strictly less). Other colliders check distance from their
    /// transform position (less or equal). Otherwise OverlapPoint tests the real shape.
    /// cachedEdgePoints replaces reading edge.points.
    /// </summary>
    public static bool IsInside(this Collider2D collider2D, Vector2 pos, float radiusSqrOverride=-1f, Vector2[] cachedEdgePoints=null)
    {
        if (radiusSqrOverride > 0f)
        {
            if (collider2D is EdgeCollider2D) {
                EdgeCollider2D edge = collider2D as EdgeCollider2D;
                if (cachedEdgePoints != null)
                    edgePoints = cachedEdgePoints;
                else
                    edgePoints = edge.points;
                Vector2 start = collider2D.transform.TransformPoint (edgePoints [0]);
                Vector2 end = collider2D.transform.TransformPoint (edgePoints [1]);
                float dist = Util.DistToLine (start, end, pos);
                return dist * dist < radiusSqrOverride;
            }

            myPos = collider2D.transform.position;
            return (myPos - pos).sqrMagnitude <= radiusSqrOverride;
        }
        else
        {
            return collider2D.OverlapPoint(pos);
        }
    }

    static float betweenDistSqr;
    /// <summary>
    /// Returns the plain distance when the squared distance is within [min, max] inclusive, else
    /// -1; with min 1, max 9 and distance 2, 4 is in range and 2 is returned.
    /// </summary>
    public static float IsBetween(this Collider2D collider2D, Vector2 pos, float minRadiusSqr, float maxRadiusSqr)
    {
        myPos = collider2D.transform.position;
        betweenDistSqr = (myPos - pos).sqrMagnitude;
        if (betweenDistSqr >= minRadiusSqr && betweenDistSqr <= maxRadiusSqr)
        {
            return Vector2.Distance(myPos, pos);
        }
        return -1;
    }
    /// <summary>
    /// Like IsInside, but tests against an axis-aligned Bounds; the collider is only checked for
    /// being enabled.
    /// </summary>
    public static bool IsInsideBounds(this Collider2D collider2D, TreeBranch branch, Bounds bounds)
    {
        if (!collider2D.enabled) return false;
        if (bounds.Contains(branch.GetStartPos()))
        {
            return true;
        }
        if (bounds.Contains(branch.GetEndPos()))
        {
            return true;
        }
        else if (bounds.Contains(branch.GetMidPos()))
        {
            return true;
        }
        return false;
    }
}
