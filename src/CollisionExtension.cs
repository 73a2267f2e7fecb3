/*
 * Identifies the other object in a physics collision by its GameObject name, the Collision
 * counterpart of the collider tests.
 */
using UnityEngine;

public static class CollisionExtension
{
    public static bool IsWall(this Collision collision)
    {
        return collision.gameObject.name.Contains("col_wall");
    }

    public static bool IsResetter(this Collision collision)
    {
        return collision.gameObject.name.Contains("resetter");
    }

    public static bool IsObject(this Collision collision)
    {
        return collision.gameObject.name.Contains("object");
    }

    public static bool IsGround(this Collision collision)
    {
        return collision.gameObject.name.Contains("col_ground");
    }
    public static bool IsDrop(this Collision collision)
    {
        return collision.gameObject.name.Contains("col_drop");
    }

    public static bool IsGimmickBall(this Collision collision)
    {
        // This is an exact, case-sensitive match against GameDefines.GIMMICK_BALL_GO_NAME, unlike
        // the substring tests above, so any extra suffix on the name makes it fail.
        return collision.gameObject.name.Equals(GameDefines.GIMMICK_BALL_GO_NAME);
    }

    public static bool IsPlayer(this Collision collision) 
	{ 
		return collision.gameObject.name.Contains("Player");
	}


}
