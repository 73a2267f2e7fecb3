/*
 * Reads the "bgm" JSON array into an ordered list of SoundData records, each holding an id, a
 * category and ACB/AWB file names, and serves them by position or by id. ApplyToAudioController
 * hands every record to the AudioController singleton. It has effect only after Decode has filled
 * the list and while the controller instance exists. SetReload makes isValid false until the next
 * Decode.
 */
using System;
using System.Collections.Generic;

public static class appSoundParam
{
	public class SoundData : appParamData
	{
        /// } ID bgm+連番
        public string id;
        /// } カテゴリ bgm or jin or common
        public string category;
        /// } ACBファイル名
        public string acb_filename;
        /// } AWBファイル名
        public string awb_filename;

        public SoundData( string key )
		: base( key )
		{
		}
		
		public override bool Decode( LitJsonWrapper json )
		{
			if( !base.Decode( json ) ) {
				return false;
			}

            // This is the same JSON "id" that Decode also passes as the constructor key.
            id = json.GetFieldString("id");
            category = json.GetFieldString("category");
            acb_filename = json.GetFieldString("acb_filename");
            awb_filename = json.GetFieldString("awb_filename");
            return true;
		}
	}

	// リロードフラグ
	private static bool m_IsReload = false;

	private static List<SoundData> m_SoundDataList = null;



    /// <summary>
    /// JSONが正常にデコード出来ているかどうか.
    /// </summary>
	public static bool isValid
	{
		get{
			if( m_IsReload ) {
				return false;
			}
			if( m_SoundDataList != null	) {
				return true;
			}
			return false;
		}
	}

    public static void Initialize()
    {
    }


    /// <summary>
    /// デコード.
    /// </summary>
    public static bool Decode( LitJsonWrapper json )
	{
		if( json == null || json.Count == 0 ) {
			return false;
		}

		// bgmデータを取得.
        LitJsonWrapper bgmLJW = json.GetField( "bgm" );
		// If "bgm" is not an array, the previous list stays, but the reload flag is still cleared
		// below.
		if( bgmLJW.isArray ) {
			// テーブルを解析して生成してやる.
			m_SoundDataList = new List<SoundData>();
			for ( int i = 0; i < bgmLJW.Count; i++ ) {
				string id = bgmLJW[i].GetFieldString( "id" );
				SoundData data = new SoundData(id);
				data.Decode( bgmLJW[i] );

                m_SoundDataList.Add(data);
			}
		}
		
		m_IsReload = false;
		return true;
	}

    /// <summary>
    /// If the audio controller exists.
    /// </summary>
    public static void ApplyToAudioController()
    {
        // Does nothing when no controller instance exists or nothing has been decoded. Calling it
        // again passes the same records again.
        if (AudioController.HasInstance())
        {
            if (m_SoundDataList != null)
            {
                for (int i = 0; i < m_SoundDataList.Count; i++)
                {
                    AudioController.Instance.AddSoundLoadInfo(m_SoundDataList[i]);
                }
            }
        }
    }

    public static void SetReload()
	{
		m_IsReload = true;
	}



	
	//===========================================

    /// <summary>
    /// BGmデータ数を取得
    /// </summary>
    public static int GetBgmDataNum()
    {
        if(m_SoundDataList == null)
        {
            return 0;
        }
        return m_SoundDataList.Count;
    }

    /// <summary>
    /// BGMデータを取得
    /// </summary>
    public static SoundData GetBgmData(int index)
    {
        if (m_SoundDataList == null)
        {
            return null;
        }
        // Indexes at or past the end of the list give null.
        if (index >= m_SoundDataList.Count)
        {
            return null;
        }
        return m_SoundDataList[index];
    }

    /// <summary>
    /// BGMデータを取得 IDから
    /// </summary>
    public static SoundData GetBgmData(String id)
    {
        if (m_SoundDataList == null)
        {
            return null;
        }
        // Linear search comparing the decoded "id" field by ordinal string equality. The first
        // match wins, and null is returned if none matches.
        for (int i = 0; i < m_SoundDataList.Count; ++i )
        {
            if (id == m_SoundDataList[i].id)
            {
                return m_SoundDataList[i];
            }
        }
        return null;
    }
}
