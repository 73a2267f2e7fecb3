/*
 * Keeps the render queue of every material on this object and its descendants one step
 * (AddRenderQueue) above a UIPanel's starting render queue. Meshes drawn this way then sort
 * against the panel's widgets. Start finds the panel and applies the queue once, and Update
 * applies it again whenever the panel's queue moves.
 */
using UnityEngine;

public class RenderQueueForMaterial : MonoBehaviour {

	public UIPanel ParentPanel;
	/// <summary>
	/// Holds the queue applied on the previous frame, so materials are rewritten only when the
	/// value changes.
	/// </summary>
	private int m_PreRenderQueue = 3000;
	private int m_DefRenderQueue = 3000;
	private int m_RenderQueue = 3000;
	public int AddRenderQueue = 1;

	void Start(){
		// The panel is looked up first on this object and then in its parents. With no panel
		// found, the queue stays at 3000 and Update never changes it.
		if( ParentPanel == null ){
			ParentPanel = gameObject.GetComponent<UIPanel>();
			if( ParentPanel == null ){
				ParentPanel = gameObject.GetComponentInParent<UIPanel>();
			}
		}

		if( ParentPanel != null ){
			m_DefRenderQueue = ParentPanel.startingRenderQueue;
			m_RenderQueue = m_DefRenderQueue + AddRenderQueue;
		}
		SetRenderQueue(gameObject);
	}

	void Update(){
		if( ParentPanel != null ){
			m_RenderQueue = ParentPanel.startingRenderQueue + AddRenderQueue;
			// A panel at 3000 with AddRenderQueue 1 gives 3001. That value is rewritten until a
			// frame finds it unchanged.
			if( m_PreRenderQueue != m_RenderQueue ){
				SetRenderQueue(gameObject);
			}
			m_PreRenderQueue = m_RenderQueue;
		}
	}

	/// <summary>
	/// Sets the current m_RenderQueue on each material of the target and recurses depth-first
	/// through all of its children.
	/// </summary>
	private void SetRenderQueue(GameObject target){
		if( target != null && target.renderer != null && target.renderer.materials != null ) {
			for(int i = 0; i < target.renderer.materials.Length; i++) {
				target.renderer.materials[i].renderQueue = m_RenderQueue;
			}
		}
		Transform transform = target.transform;
		for (int i = 0; i < transform.childCount; ++i) {
			GameObject go = transform.GetChild(i).gameObject;
			if (go != null) {
				SetRenderQueue(go);
			}
		}
	}
}
