/*
 * Classifies Unity colliders by case-sensitive substrings of their names, or of the parent's name
 * for balloons, and acts on the Enemy found two levels above an enemy collider. The three enemy
 * actions share one path: GetEnemyComponent finds the Enemy, and only an Enemy whose EnemyFSM
 * reports IsAlive receives GoAway, GoAway_Skill or the "DO_DAMAGED" event.
 */
using UnityEngine;

public static class ColliderExtension
{

    public static bool IsEnemyPoka(this Collider collider)
    {
        return collider.name.Contains("col_poka");
    }

    public static bool IsEnemyFront(this Collider collider)
    {
        return collider.name.Contains("col_front");
    }

    public static bool IsEnemyAttack(this Collider collider)
    {
        return collider.name.Contains("col_attack");
    }
    public static bool IsEnemyAttackObject(this Collider collider)
    {
        return collider.name.Contains("attack_ene");
    }

    public static bool IsBound(this Collider collider)
    {
        return collider.name.Contains("col_bound");
    }

    public static bool IsItem(this Collider collider)
    {
        // Any name containing "item" anywhere matches, so both "col_item_a" and "itemBox" count.
        return collider.name.Contains("item");
    }

    public static bool IsResetter(this Collider collider)
    {
        return collider.name.Contains("resetter");
    }

    public static bool IsGround(this Collider collider)
    {
        return collider.name.Contains("col_ground");
    }


    public static bool IsBalloon(this Collider collider)
    {
        // The collider must have a parent, and the test reads the parent's name rather than the
        // collider's own.
        Transform t = collider.transform.parent;

        return t.name.Contains("balloon");
    }
    public static bool IsDrop(this Collider collider)
    {
        return collider.name.Contains("col_drop");
    }

    public static bool IsPlayer(this Collider collider)
    {
        return collider.name.Contains("Player");
    }
    public static bool IsObject(this Collider collider)
    {
        return collider.gameObject.name.Contains("object");
    }
    public static Enemy GetEnemyComponent(this Collider collider)
    {
        // Requires a parent and a grandparent, and returns null when the grandparent carries no
        // Enemy, which the callers below check.
        return collider.transform.parent.parent.GetComponent<Enemy>();
    }

    //コライダーから親を2世代遡って、そのなかのまだ生きてる敵をゴーアッアイさせる
    public static void GoAwayForEnemy(this Collider collider)
    {
        // The sound plays before the lookup, so it is heard even when no living enemy is found.
        AudioController.Play("se28");

        Enemy enemy = GetEnemyComponent(collider);
        if (enemy != null)
        {
            if (enemy.EnemyFSM.IsAlive)
            {
                enemy.GoAway();
            }
        }
    }

    //コライダーから親を2世代遡って、そのなかのまだ生きてる敵をゴーアッアイさせる
    public static void GoAwayForEnemy_Skill(this Collider collider)
    {
        AudioController.Play("se28");

        Enemy enemy = GetEnemyComponent(collider);
        if (enemy != null)
        {
            if (enemy.EnemyFSM.IsAlive)
            {
                enemy.GoAway_Skill();
            }
        }
    }

    /// <summary>
    /// Unlike the GoAway helpers, this plays no sound, and a dead or missing enemy is ignored.
    /// </summary>
    public static void EndamageForEnemy(this Collider collider)
    {
        Enemy enemy = GetEnemyComponent(collider);
        if (enemy != null)
        {
            if (enemy.EnemyFSM.IsAlive)
            {
                enemy.SendFsmEvent("DO_DAMAGED");
            }
        }
    }

}
