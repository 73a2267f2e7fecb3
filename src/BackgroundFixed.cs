/*
 * On start, shows either the noon or the night backdrop object to match the game setting's time of
 * day. If no setting instance exists, or neither flag is set, both objects keep their scene state.
 */
using UnityEngine;

/// <summary>固定背景</summary>
public class BackgroundFixed : MonoBehaviour
{
    #region Public Variables
    public GameObject noonGO;
    public GameObject nightGO;
    #endregion

    #region SystemMethod
    // Use this for initialization
    void Start()
    {
        if (GameSetting.Instance != null)
        {
            if (GameSetting.Instance.IsNoon)
            {
                this.noonGO.SetActive(true);
                this.nightGO.SetActive(false);
            }
            else if (GameSetting.Instance.IsNight)
            {
                this.noonGO.SetActive(false);
                this.nightGO.SetActive(true);
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
    }
    #endregion
}
