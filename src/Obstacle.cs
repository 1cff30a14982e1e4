using UnityEngine;

/**
 * An obstacle that a plant should avoid. An obstacle can be a circle, a rectangle or a line,
 * which will result in a different method for calculating collisions.
 */
public class Obstacle : LittleMissBehaviour
{
	/////////////////////////
	// CONSTS
	/////////////////////////
	private const int MAX_ROUND_ROBIN_SIZE = 8;

	/////////////////////////
	// FIELDS
	/////////////////////////
	// Type of collider
	public SHAPE type;
	// Is this Collider meant to be a ground?
	public bool isGround;
	// Is this Collider going to move?
	public bool isDynamic;
	// Branches just need to get away form it
	public bool strongRepel = false;
	// Branches should reflect on contact
	public bool reflectOnContact = false;
	// How big of a buffer to add onto the edge of the object, so that plants are repelled away
	// before they actually touch.
	public float repelBufferDist = 1.5f;
	// Break branches on hit
	public bool breakOnContact = true;
	// Avoid branches
	public bool shouldAvoid = true;

	// optimization, only a couple things should be checking for obstacles each frame
	private int roundRobinID;

	// optimization, check 1 branch per object per frame
	private int branchesRoundRobinIndex = 0;
	private static int roundRobinSize = 0;

	// circle sizes
	private float radius;
	private float radiusSqr;
	private float repelRadius;
	private float repelRadiusSqr;

	private Bounds repelBounds;

	// moving obstacle stuff
	private RockNode rockNode;
	
	private EdgeCollider2D edgeCol;
	private Vector2[] edgeColPoints;

	/////////////////////////
	// LIFE CYCLE METHODS
	/////////////////////////
	void Awake()
	{
		// Flattens the obstacle to Z 0 so 2D distance and bounds tests match the branches.
		Util.SetZ(transform, 0);
		
		rockNode = GetComponent<RockNode>();
		
		if (type == SHAPE.CIRCLE)
		{
			// Only X scale is used, so a circle scaled unevenly gets a radius from its width
			// alone.
			radius = transform.localScale.x * ((CircleCollider2D)collider2D).radius;
			radiusSqr = radius * radius;
			// Radius 2 with buffer 1.5 gives repelRadius 3.5 and repelRadiusSqr 12.25; squared
			// values avoid square roots in the distance tests.
			repelRadius = radius + repelBufferDist;
			repelRadiusSqr = repelRadius * repelRadius;
		}
		else if (type == SHAPE.RECT)
		{
		}
		else if (type == SHAPE.LINE)
		{
			// A line has no size of its own, so its repel radius is the buffer alone.
			repelRadius = repelBufferDist;
			repelRadiusSqr = repelRadius * repelRadius;
			edgeCol = (EdgeCollider2D)collider2D;
			// Points are copied once here; edge endpoints later use only the first two in local
			// space.
			edgeColPoints = edgeCol.points;
		}

		SetupBounds();
	}

	public void SetupBounds()
	{
		repelBounds = collider2D.bounds;
		// Bounds.Expand adds the amount to the total size, so a buffer of 1.5 widens each side by
		// 0.75.
		repelBounds.Expand(repelBufferDist);
	}

	void Start()
	{
		// Every obstacle resets the shared slot count from the list size before adding itself, so
		// it grows 1,2,3... and caps at 8; earlier obstacles keep IDs taken under a smaller size.
		roundRobinSize = Mathf.Min(GameState.Instance.obstacles.Count + 1, MAX_ROUND_ROBIN_SIZE);
		// With three obstacles already registered, size is min(4,8)=4 and this ID is 3%4=3; past
		// eight obstacles, IDs wrap so several share a frame.
		roundRobinID = GameState.Instance.obstacles.Count % roundRobinSize;
		GameState.Instance.obstacles.Add(this);
	}

	void OnDestroy()
	{
		// Swap-remove changes list order, but existing round robin IDs are not recomputed.
		GameState.Instance.obstacles.RemoveSwapLast(this);
	}

	/////////////////////////
	// METHODS
	/////////////////////////
	private void DebugBuffer()
	{
		if (type == SHAPE.CIRCLE)
		{
			Util.DrawCircle(transform.position, repelRadius, Color.red);
		}
		else if (type == SHAPE.RECT || type == SHAPE.LINE)
		{
			Util.DrawRect(repelBounds, Color.red);
		}
	}

	void Update()
	{
		if (GameState.debugCollision && GameState.DEBUG_MODE)
		{
			if (type == SHAPE.LINE)
			{
				Debug.DrawLine(GetLeftEdge (), GetRightEdge(), Color.blue);
			}
			else if (type == SHAPE.RECT)
			{
				Util.DrawRect(collider2D.bounds, Color.blue);
			}
			else if (type == SHAPE.CIRCLE)
			{
				Util.DrawCircle(transform.position, radius, Color.blue);
			}
		}

		// only 8 of these so that we're not constantly checking for 8 branches in the range of a single obstacle.
		if (!IsRoundRobinTurn())
		{
			return;
		}

		if (GameState.Instance.ShouldSleep())
		{
			return;
		}
		
		// Moving obstacles rebuild the buffered bounds each turn so the tree bounds test and rect
		// repel test follow them.
		if (isDynamic) SetupBounds();

        for (int i = 0; i < GameState.Instance.trees.Count; i++)
        {
            Tree tree = GameState.Instance.trees[i];

			// Ignore checking dying trees
			if(tree.isDecaying)
				continue;
			

				// if the obstacle's bounds is outside of the tree bounds, skip it
			if (!tree.IsInFullBounds(repelBounds)) 
				continue;
			
            // check all the branches of the tree
            for (int j = 0; j < tree.GetTreeBranches().Length; j++)
            {
                TreeBranch branch = tree.GetTreeBranches()[j];

                // The branch array is treated as filled from the front; the first null ends the
                // scan.
                if (branch == null)
                    break;
				
				// if this is a ground, ignore branches for the trunk
				if (isGround && branch.isTrunk)
					continue;

                // skip certain branches for optimization
                if (!branch.IsRoundRobinTurn(branchesRoundRobinIndex))
                    continue;

				// reflecting branches handled differently than branches that just repel.
				if(reflectOnContact && branch.CanReflect()) 
				{
					// Reflection is set or cleared only while the branch start lies outside the
					// collider, so a branch that begins inside never starts or drops a reflection
					// here.
					bool inside = PruneUtil.IsInside(collider2D, branch.GetStartPos());
					if(IsTouchingReflect(branch) && !inside)
						branch.ReflectOnObstacle(this);
					else if( branch.IsReflecting() && branch.GetReflectionObstacle() == this && !inside)
						branch.ClearReflectOnObstacle(this);

					// Reflecting branches skip the repel, break and avoid handling below.
					continue;
				}
				
				// check whether this branch should get the obstacle check
				if(!branch.CheckForObstacles())
					continue;

				// ignore branch that's coming off a trunk that is inside a zone with obstacle ignored. 
				Zone zone = branch.tree.GetZone();
				if (branch.depth == 0 && zone != null)
				{
					bool ignoreObstacle = false;
					for(int k = 0; k < zone.obstaclesForTrunkToIgnore.Length; k++)
					{
						if(zone.obstaclesForTrunkToIgnore[k] == this)
							ignoreObstacle = true;
					}
					if(ignoreObstacle)
						continue;
				}

                // The cheap buffered test comes first; touching is checked only inside the repel
                // zone.
                if (IsWithinRepelDist(branch))
                {
                    if (breakOnContact && IsTouching(branch))
                    {
						// A rock being dragged never breaks branches, though avoidance is also
						// skipped for that branch this turn.
						if (rockNode == null || (rockNode != null && !rockNode.isDragging)) {
							branch.HitObstacle();
						}
         			}
                    else if (shouldAvoid && branch.ShouldAvoid(this))
                    {
                        branch.Avoid(this, strongRepel);
                    }
                }
            }
        }
        
        // Advances only on this obstacle's turn, so each pass offers a different subset of
        // branches to the branch round robin.
        branchesRoundRobinIndex++;
    }

	private bool IsWithinRepelDist(TreeBranch treeBranch)
	{
		if (type == SHAPE.CIRCLE)
		{
			return PruneUtil.IsInside(collider2D, treeBranch, repelRadiusSqr);
		}
		else if (type == SHAPE.RECT)
		{
			return PruneUtil.IsInsideBounds(collider2D, treeBranch, repelBounds);
		}
		else if (type == SHAPE.LINE)
		{
			return PruneUtil.IsInside(collider2D, treeBranch, repelRadiusSqr, false, edgeColPoints);
		}

		return false;
	}

	private bool IsTouching(TreeBranch treeBranch)
	{
		if (type == SHAPE.CIRCLE)
		{
			return PruneUtil.IsInside(collider2D, treeBranch, radiusSqr);
		}
		else if (type == SHAPE.RECT)
		{
			return PruneUtil.IsInside(collider2D, treeBranch, -1f);
		}
		else if (type == SHAPE.LINE)
		{
			Vector2 intersectPoint = new Vector2();
			return treeBranch.IntersectsLine(GetLeftEdge(), GetRightEdge(), ref intersectPoint);
		}

		return false;
	}

	private bool IsTouchingReflect(TreeBranch treeBranch)
	{
		if(type == SHAPE.RECT)
		{
			return PruneUtil.IsInside(collider2D, treeBranch, -1f, true);
		}
		return false;
	}

	public bool IsRoundRobinTurn()
	{
		// Runs the checks on one frame in every roundRobinSize; with size 8 and ID 3, the frames
		// are 3, 11, 19 and so on. An ID taken before the size shrank wraps into the new size.
		return Time.frameCount % roundRobinSize == roundRobinID % roundRobinSize;
	}

	// Distance to the shape, not counting buffer
	public float GetDistance(Vector2 pos)
	{
		if (type == SHAPE.CIRCLE)
		{
			// Negative when the point is inside the circle.
			return Vector2.Distance(pos, (Vector2)transform.position) - radius;
		}
		else if (type == SHAPE.RECT)
		{
			return Mathf.Sqrt(collider2D.bounds.SqrDistance(pos));
		}
		else if (type == SHAPE.LINE)
		{
			return Util.DistToRay(GetLeftEdge(), GetRightEdge(), pos);
		}
		// -1 marks an unknown shape type.
		return -1;
	}
	
	public Vector2 GetAvoidVector(Vector2 intersectPoint)
	{
		if (type == SHAPE.CIRCLE)
		{
			return intersectPoint - (Vector2)transform.position;
		}
		else if (type == SHAPE.RECT)
		{
			// need to figure out what side of the rectangle the intersectPoint is on.
			Vector2 diff = intersectPoint - (Vector2)transform.position;
			// Dividing by extents makes the side choice work for non-square boxes: a point at
			// (2,0.5) on a 4 by 1 box maps to (1,1), which is classified as up.
			Vector2 unscaled = new Vector2(diff.x / collider2D.bounds.extents.x,
			                               diff.y / collider2D.bounds.extents.y);
			if (unscaled.x > 0 && unscaled.x > Mathf.Abs(unscaled.y))
				return Vector2.right;
			else if (unscaled.x <= 0 && Mathf.Abs(unscaled.x) > Mathf.Abs(unscaled.y))
				return -Vector2.right;
			else if (unscaled.y > 0 && unscaled.y >= Mathf.Abs(unscaled.x))
				return Vector2.up;
			else if (unscaled.y <= 0 && Mathf.Abs(unscaled.y) >= Mathf.Abs(unscaled.x))
				return -Vector2.up;
		}
		else if (type == SHAPE.LINE)
		{
			
			Vector2 leftEdge = GetLeftEdge();
			Vector2 rightEdge = GetRightEdge();
			// 2D cross product sign of the point against the left to right edge picks which side
			// normal to return.
			float d = (rightEdge.x - leftEdge.x) * (intersectPoint.y - leftEdge.y) - (rightEdge.y - leftEdge.y) * (intersectPoint.x - leftEdge.x);
            bool isLeft = d > 0;
			
			return Util.PerpindicularUnitVector(rightEdge - leftEdge, isLeft);
		}
		// Also reached for a rectangle when any unscaled component is NaN, as none of the side
		// tests pass.
		return Vector2.zero;
	}
	
	public Vector3 GetReflectVector(Vector2 intersectPoint, Vector3 inDirection)
	{		
		Vector3 normal = GetAvoidVector(intersectPoint);
		return Vector3.Reflect(inDirection, normal);
	}
	
	// CIRCLE SPECIFIC
	public float GetRadius()
	{
		return radius;
	}
	
	public float GetRadiusSqr()
	{
		return radiusSqr;
	}
	
	public float GetRepelBuffer()
	{
		return repelBufferDist;
	}
	
	public float GetRepelRadius()
	{
		return repelRadius;
	}
	
	public float GetRepelRadiusSqr()
	{
		return repelRadiusSqr;
	}

	private Vector2 GetLeftEdge()
	{
		return transform.TransformPoint(edgeColPoints[0]);
	}
	
	private Vector2 GetRightEdge()
	{
		return transform.TransformPoint(edgeColPoints[1]);
	}
}
