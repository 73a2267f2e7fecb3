/*
 * Collects the UITweeners under an owner GameObject, switches each off, and buckets them by their
 * tweenGroup number, so a whole group can be restarted together and polled for completion. Groups
 * keep the order in which their first tweener was found.
 */
using UnityEngine;
using System.Collections.Generic;

public class NGUITweenList
{
	public class Group
	{
		public int			id;
		public UITweener[]	tweens;
		
		/// <summary>
		/// Each tweener is reset to its start before it plays, so replaying a group in the middle
		/// of its animation restarts it instead of continuing.
		/// </summary>
		public void Play(bool forward)
		{
			if (tweens != null)
			{
				for (int i = 0; i < tweens.Length; i++)
				{
					tweens[i].ResetToBeginning();
					tweens[i].Play(forward);
				}
			}
		}
		/// <summary>
		/// True while any tweener in the group is still enabled. A group with no array counts as
		/// not enabled.
		/// </summary>
		public bool IsEnable()
		{
			if (tweens != null)
			{
				for (int i = 0; i < tweens.Length; i++)
				{
					if (tweens[i].enabled)
					{
						return true;
					}
				}
			}
			
			return false;
		}
		public bool IsDisable()
		{
			return !IsEnable();
		}
	}
	
	private GameObject				m_Owner;
	private List<Group>				m_Tweens = new List<Group>();
	
	// Constructor
	public NGUITweenList()
	{
	}
	/// <summary>
	/// 初期化
	/// </summary>
	/// <param name="owner"></param>
	public void Initialize(GameObject owner)
	{
		m_Owner = owner;
		m_Tweens.Clear();
		
		UITweener[] tweens = m_Owner.GetComponentsInChildren<UITweener>();
		if (tweens != null)
		{
			for (int k = 0; k < tweens.Length; k++)
			{
				tweens[k].enabled = false;
				AddTweener(tweens[k]);
			}
		}
	}
	public void Release()
	{
	}
	public void AddTweener(UITweener tweener)
	{
		Group group = GetGroup( tweener.tweenGroup );
		if (group != null)
		{
			int count = group.tweens.Length;
			System.Array.Resize( ref group.tweens, count+1 );
			group.tweens[count] = tweener;
		}
		else
		{
			group = new Group();
			group.id = tweener.tweenGroup;
			group.tweens = new UITweener[1];
			group.tweens[0] = tweener;
			
			m_Tweens.Add(group);
		}
	}
	public Group GetGroup(int grpId)
	{
		return m_Tweens.Find( (Group obj)=>{ return obj.id == grpId; } );
	}
}
