using UnityEngine;

/// <summary>
/// Sits on each chopper model and holds which form the model is, so the player's capsule collider
/// can take that form's size from the level table (centerY, radius, height). Player calls On when
/// the model becomes current and Ctrl every LateUpdate outside a transform.
/// </summary>
public class appColliderParam : MonoBehaviour
{
	private Player.TransformType m_Type = Player.TransformType.NORMAL;
	private CapsuleCollider m_Collider;

	public void SetParam(Player.TransformType type)
	{
		m_Type = type;
	}

	public void SetCollider(CapsuleCollider collider)
	{
		m_Collider = collider;
	}

	/// <summary>
	/// Gives the collider this form's size.
	/// </summary>
	public void On()
	{
		Reflect();
	}

	/// <summary>
	/// Keeps the collider at this form's size.
	/// </summary>
	public void Ctrl()
	{
		Reflect();
	}

	private void Reflect()
	{
		if (m_Collider == null)
		{
			return;
		}
		m_Collider.center = new Vector3(0f, appLevelTable.GetCenterY(m_Type), 0f);
		m_Collider.radius = appLevelTable.GetRadius(m_Type);
		m_Collider.height = appLevelTable.GetHeight(m_Type);
	}
}
