/*
 * Checks the geometry, angle and list helpers in Util against small hand-worked cases. Each case
 * sits on either side of a boundary: crossing versus missing, segment versus ray, and inside
 * versus outside a clamp range.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class UtilTests
{
	[Fact]
	public void SegmentsCrossOnlyWithinBothEnds()
	{
		Vector2 hit = Vector2.zero;
		Assert.True(Util.LineIntersection(new Vector2(-1, 0), new Vector2(1, 0), new Vector2(0, -1), new Vector2(0, 1), ref hit));
		Assert.Equal(Vector2.zero, hit);
		// The second segment sits at x=2, past the end of the first at x=1, so the test fails even
		// though the infinite lines would cross.
		Assert.False(Util.LineIntersection(new Vector2(-1, 0), new Vector2(1, 0), new Vector2(2, -1), new Vector2(2, 1), ref hit));
		Assert.False(Util.LineIntersection(new Vector2(-1, 0), new Vector2(1, 0), new Vector2(-1, 1), new Vector2(1, 1), ref hit));
		Assert.True(Util.LineIntersectsCircle(new Vector2(-1, 0), new Vector2(1, 0), new Vector2(0, 0.4f), 0.5f));
		// The circle centre (2, 0.4) is about 1.08 from the nearest end (1, 0), so a radius of 0.5
		// misses. At (0, 0.4) the distance is 0.4, which hits.
		Assert.False(Util.LineIntersectsCircle(new Vector2(-1, 0), new Vector2(1, 0), new Vector2(2, 0.4f), 0.5f));
		// (2,0) is measured to the end (1,0), giving 1. The ray continues past that end and passes
		// through the point, giving 0.
		Assert.Equal(1f, Util.DistToLine(new Vector2(-1, 0), new Vector2(1, 0), new Vector2(2, 0)), 4);
		Assert.Equal(0f, Util.DistToRay(new Vector2(-1, 0), new Vector2(1, 0), new Vector2(2, 0)), 4);
	}

	[Fact]
	public void AnglesTurnLikeTransformsAndClampToTheNearerLimit()
	{
		foreach (float angle in new[] { 0f, 30f, 135f, 250f })
		{
			Vector3 dir = Util.AngleToUnitVector(angle);
			Vector3 up = Quaternion.Euler(0f, 0f, angle) * Vector3.up;
			Assert.Equal(up.x, dir.x, 4);
			Assert.Equal(up.y, dir.y, 4);
			// DeltaAngle lets 250 match an angle returned as -110.
			Assert.Equal(0f, Mathf.DeltaAngle(angle, Util.VectorToAngle(dir)), 3);
		}
		Assert.Equal(10f, Util.ClampAngle(10f, -20f, 20f));
		Assert.Equal(20f, Util.ClampAngle(50f, -20f, 20f));
		// 535 wraps to 175, which lies in the range from 160 to -160 that passes through 180.
		Assert.Equal(175f, Util.ClampAngle(175f + 360f, 160f, -160f));
		// Out-of-range angles go to the nearer limit: 150 is 10 from 160, and -150 is 10 from
		// -160.
		Assert.Equal(160f, Util.ClampAngle(150f, 160f, -160f));
		Assert.Equal(-160f, Util.ClampAngle(-150f, 160f, -160f));
		Assert.Equal(new Vector2(0, 1), Util.PerpindicularUnitVector(new Vector2(2, 0), true));
		Assert.Equal(new Vector2(0, -1), Util.PerpindicularUnitVector(new Vector2(2, 0)));
	}

	[Fact]
	public void RemoveSwapLastMovesTheLastIntoTheGap()
	{
		List<int> list = new List<int> { 1, 2, 3, 4 };
		list.RemoveSwapLast(2);
		// The value 2 is removed, and the last element, 4, fills its slot.
		Assert.Equal(new[] { 1, 4, 3 }, list);
		// A value that is not in the list leaves it unchanged.
		list.RemoveSwapLast(9);
		Assert.Equal(3, list.Count);
	}
}
