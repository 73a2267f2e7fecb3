/*
 * A stage block placed under a Chunk. It keeps its block data for its length and reports whether
 * the chunk's scroll offset currently falls inside it. After setup it wires up its gimmick
 * children. PostSetup must run after Setup and once the block is parented under a Chunk, because
 * it reads the parent chunk and collects the gimmick objects that OnEnable switches back on
 * whenever the block is enabled again.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

/// <summary>
/// Block
/// </summary>
public class Block : MonoBehaviour
{
    #region Private Variables
	appStageParam.BlockData m_BlockData;
    private Transform mStartTransform;
    private Transform mEndTransform;
    private List<GameObject> m_GimmickObjectList = new List<GameObject>();

    private float mLength = 0f;
    private Chunk mParentChunk;
    #endregion

    #region Property
    public bool IsCurrent
    {
        get
        {
            if (!mParentChunk.IsCurrent)
            {
                return false;
            }

            // The chunk scrolls toward negative z, so its absolute z is the distance travelled
            // into it. For example, a chunk at z=-12 with a block starting at 10 and 5 long gives
            // 10<=12<=15, so the block is current.
            var distance = Math.Abs(mParentChunk.transform.localPosition.z);
			return (transform.localPosition.z <= distance && distance <= transform.localPosition.z + Length);
        }
    }

    public Transform StartTransform
    {
        get
        {
            if (mStartTransform == null)
            {
                // Found by name on first access and cached; a null result is looked up again on
                // the next access.
                mStartTransform = gameObject.FindTransform("start");
            }
            return mStartTransform;
        }
    }

    public Transform EndTransform
    {
        get
        {
            if (mEndTransform == null)
            {
                mEndTransform = gameObject.FindTransform("end");
            }
            return mEndTransform;
        }
    }

    public float Length
    {
        get
        {
			return m_BlockData.GetLength ();
        }
    }
    #endregion

    #region SystemMethod
    void OnEnable()
    {
        // Each collected gimmick or object child that is inactive is switched back on every time
        // the block is enabled.
        for (int i = 0; i < this.m_GimmickObjectList.Count; i++)
        {
            if (this.m_GimmickObjectList[i] != null && !this.m_GimmickObjectList[i].activeSelf)
            {
                this.m_GimmickObjectList[i].SetActive(true);
            }
        }
    }

    void Awake()
    {
    }

    void Update()
    {
    }
    #endregion

    #region Public Method

	public void Setup( appStageParam.BlockData blockData )
	{
		m_BlockData = blockData;
	}

    /// <summary>
    /// 初期化後の設定
    /// </summary>
    public void PostSetup()
    {
        mParentChunk = transform.parent.GetComponent<Chunk>();
        mParentChunk.InstantiateDummyGimmick();

		foreach (Transform child in gameObject.transform)
        {
			if (child.name.Contains ("gimmick")) {
				// Start and end chunk groups hide their gimmicks instead of wiring them.
				if (mParentChunk.chunkGroup.isStart || mParentChunk.chunkGroup.isEnd) {
					child.gameObject.SetActive (false);
				} else {
					// GimmickはTransformの直下に来る
					var gimmick = child.gameObject.GetComponent<appDummy>();
					if( gimmick != null )
					{
						OP13Util.AddDummyComponent(gimmick);
					}
					else
					{
						//Prefab制作用に子要素に用意したgimmickを探して
						foreach (Transform c in child.transform)
						{
							OP13Util.AddGimmickComponent(c.gameObject);
						}
					}
				}
			}
		}
		// Collects matching descendants at every depth, including the gimmick children hidden
		// above; the list is appended to and never cleared.
		GetGimmickObjects(ref this.m_GimmickObjectList, this.gameObject);
    }
    #endregion

    #region Private Method
    private void GetGimmickObjects(ref List<GameObject> list, GameObject obj)
    {
        for (int i = 0; i < obj.transform.childCount; i++)
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            if (child.name.Contains("gimmick") || child.name.Contains("object"))
            {
                list.Add(child);
            }
            this.GetGimmickObjects(ref list, child);
        }
    }
    #endregion
}
