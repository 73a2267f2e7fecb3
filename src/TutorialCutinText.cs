/*
 * A singleton cut-in that sets its label and plays a scale-in tween to show text, and plays a
 * scale-out tween to hide it.
 */
using UnityEngine;
using System.Linq;

public class TutorialCutinText : MonoBehaviour
{
    TweenScale showTweenScale;
    TweenScale hideTweenScale;

    public UILabel label;

    private static TutorialCutinText instance;
    public static TutorialCutinText Instance
    {
        get { return instance; }
    }

    void Awake()
    {
        instance = this;

        this.gameObject.SetActive(true);
        // The tween that starts at y scale 0 becomes the show tween and the one that starts at 1
        // the hide tween; First throws if either is missing.
        showTweenScale = GetComponents<TweenScale>().Where(ts => ts.from.y == 0).First();
        hideTweenScale = GetComponents<TweenScale>().Where(ts => ts.from.y == 1).First();

        label = GameObject.Find("tutorial_cutin_text").GetComponent<UILabel>();
        label.text = string.Empty;

        // Children stay inactive until Show turns them on; Hide only shrinks them and leaves them
        // active.
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(false);
        }
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void Show(string str)
    {
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(true);
        }
        
        label.text = str;

        showTweenScale.ResetToBeginning();
        showTweenScale.enabled = true;
    }

    public bool IsShowing
    {
        // Counts as showing while any y scale remains, including partway through the hide tween.
        get { return this.transform.localScale.y > 0; }
    }

    public void Hide()
    {
        hideTweenScale.ResetToBeginning();
        hideTweenScale.enabled = true;
    }
}
