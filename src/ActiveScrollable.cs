/*
 * Keeps a singleton container of chunk objects laid out along local Z. AddChunk parents a chunk
 * and records it in chunkList. It places the chunk at the tail position, which is taken from the
 * end point of the child chunk with the greatest local Z. The current chunk is the earliest listed
 * chunk that reports IsCurrent, and CurrentBlock forwards to it. Reset destroys every child and
 * empties the list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// このクラスはくねくねScrollableを管理するコンポーネント.
/// </summary>
public class ActiveScrollable : MonoBehaviour
{
    /// <summary>
    /// チャンクリスト.
    /// </summary>
    public List<Chunk> chunkList;

    /// <summary>
    /// シングルトン.
    /// </summary>
    private static ActiveScrollable _instance;

    /// <summary>
    /// Instance is assigned in Awake, so it is null until an ActiveScrollable has woken, and the
    /// last one to wake replaces any earlier one.
    /// </summary>
    public static ActiveScrollable Instance
    {
        get { return _instance; }
    }

    void Awake()
    {
        _instance = this;
        // AddChunk and FindCurrentChunkGO both use this list, so it must be created before either
        // of them runs.
        chunkList = new List<Chunk>();
    }

    /// <summary>
    /// リセット.
    /// </summary>
    public void Reset()
    {
        // Destroy is deferred to the end of the frame, so childCount does not shrink during the
        // loop and every child is visited.
        for (int i = 0; i < transform.childCount; i++)
        {
            GameObject child = transform.GetChild(i).gameObject;
            Destroy(child);
        }

        chunkList.Clear();
    }

    /// <summary>
    /// 子どもチャンク.
    /// </summary>
    public List<Chunk> ChunkChildren
    {
        // Recomputed on each access by GameObjectExtension.FindChildren on this object,
        // independently of chunkList.
        get { return GameObjectExtension.FindChildren<Chunk>(gameObject); }
    }

    /// <summary>
    /// 現在の子どものチャンクの数.
    /// </summary>
    public int ChildChunkCount
    {
        get
        {
            int n = 0;
            foreach (Transform transformChild in transform)
            {
                // Counts direct children by name only, with no Chunk component required: a child
                // named "subchunk" counts, one named "CHUNK" does not.
                if (transformChild.name.Contains("chunk") || transformChild.name.Contains("Chunk"))
                {
                    n++;
                }
            }
            return n;
        }
    }

    /// <summary>
    /// コンテナの最後尾のZ座標を求める
    /// </summary>
    /// <returns>コンテナの最後尾のZ座標.</returns>
    public float TailPositionZ
    {
        get
        {
            var tailGO = FindTailGO();
            if (tailGO == null)
            {
                // With no child chunk the tail is -10, so the first chunk added through
                // AddChunk(GameObject) is placed at local Z -10.
                return -10;
            }
            // Otherwise the next chunk starts at the value the farthest chunk reports; if it
            // reports 20, the next chunk goes to local Z 20.
            return tailGO.GetComponent<Chunk>().EndOfPointLocalPositionZ;
        }
    }

    /// <summary>
    /// チャンクを最後尾の次のZ座標に追加する.
    /// </summary>
    /// <param name="chunkGO">チャンクGO.</param>
    public void AddChunk(GameObject chunkGO)
    {
        // TailPositionZ is read before the new chunk is parented, so the new chunk never affects
        // its own placement.
        AddChunk(chunkGO, TailPositionZ);
    }

    /// <summary>
    /// チャンクを追加する.
    /// </summary>
    /// <param name="chunkGO">Chunk ゲームオブジェクト.</param>
    /// <param name="positionZ">挿入するZ座標.</param>
    public void AddChunk(GameObject chunkGO, float positionZ)
    {
        // Assigning parent keeps the world position, and localPosition is set afterwards, so the
        // final local Z is exactly positionZ wherever the object was before.
        chunkGO.transform.parent = transform;
        Chunk chunk = chunkGO.GetComponent<Chunk>();
        //ここでリストに入れる!
        chunkList.Add(chunk);
        // The chunk is positioned, listed and activated before Initialize runs.
        chunkGO.transform.localPosition = new Vector3(0, 0, positionZ);
        chunkGO.SetActive(true);
        chunk.Initialize();
    }

    /// <summary>
    /// 現在チャンクから出力される現在ブロック.
    /// </summary>
    public Block CurrentBlock
    {
        // Callers need a current chunk to exist: CurrentChunk is null when none is current, and
        // this access then fails.
        get { return CurrentChunk.CurrentBlock; }
    }

    /// <summary>
    /// 現在チャンク.
    /// </summary>
    public Chunk CurrentChunk
    {
        get
        {
            // Only chunkList is searched, so a child chunk that was not added through AddChunk can
            // never be current.
            GameObject chunkGOSub = FindCurrentChunkGO();
            if (chunkGOSub == null) return null;
            return chunkGOSub.GetComponent<Chunk>();
        }
    }

    /// <summary>
    /// 先頭のチャンク.
    /// </summary>
    public Chunk HeadChunk
    {
        get
        {
            // Picks the child with the greatest local Z. Starting from negative infinity lets any
            // finite Z win, a tie keeps the first chunk found, and the result is null when there
            // are no chunks.
            float localPositionZ = float.NegativeInfinity;
            Chunk chunk = null;
            foreach (Chunk chunkSub in ChunkChildren)
            {
                if (localPositionZ < chunkSub.transform.localPosition.z)
                {
                    localPositionZ = chunkSub.transform.localPosition.z;
                    chunk = chunkSub;
                }
            }
            return chunk;
        }
    }

    /// <summary>
    /// 現在のチャンクを検索する.
    /// </summary>
    /// <returns>現在のチャンク.</returns>
    public GameObject FindCurrentChunkGO()
    {
        // If several chunks report IsCurrent, the one added earliest wins.
        Chunk chunk = chunkList.Where(x => x.IsCurrent).FirstOrDefault();

        if (chunk == null)
        {
            return null;
        }

        GameObject go = chunk.gameObject;
        if (DebugOption.Instance.showChunkNumber)
        {
            int n = go.name.IndexOf('(');

            Chunk chunk1 = go.GetComponent<Chunk>();
            string[] chunkGroupNames = chunk1.chunkGroup.name.Split('_');
        }
        return go;
    }

    /// <summary>
    /// 末尾を検索します.
    /// </summary>
    /// <returns>末尾.</returns>
    public GameObject FindTailGO()
    {
        Transform tailTransform = null;

        List<Transform> chunkTransforms = GameObjectExtension.FindChildrenTransform<Chunk>(gameObject);

        foreach (Transform chunkTransform in chunkTransforms)
        {
            // The null check makes the first transform the starting candidate, and the strict
            // less-than keeps the earlier transform when two chunks share a Z.
            if (tailTransform == null || tailTransform.localPosition.z < chunkTransform.localPosition.z)
            {
                tailTransform = chunkTransform;
            }
        }

        if (tailTransform != null)
        {
            return tailTransform.gameObject;
        }
        // No chunks gives null, which TailPositionZ turns into -10.
        return null;
    }
}
