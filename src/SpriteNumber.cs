/*
 * Shows an integer as up to nine digit sprites with two separator sprites. Setting Num splits the
 * value into decimal digits and points each digit sprite at the sprite named by the shared prefix
 * plus that digit. It hides the digits above the highest nonzero place, shows the separators once
 * the value reaches thousands and millions, and resizes every sprite. The sprites are found by
 * child name in Awake, so Num may only be set after Awake.
 */
using UnityEngine;

public class SpriteNumber : MonoBehaviour {

	private static readonly string NUM_SPRITE_SUFFIX = "result_num_00";

	public int Num {
		set {
			// 各桁の数値を取得
			int figure1, figure2, figure3, figure4, figure5, figure6;
			int figure7, figure8, figure9;

			// figure1 is the ones place and figure9 the hundred-millions place; for example, 12345
			// gives 5, 4, 3, 2, 1 and zeros above. Values of 1,000,000,000 or more show only their
			// lowest nine digits.
			figure1 = (value / 1) % 10;
			figure2 = (value / 10) % 10;
			figure3 = (value / 100) % 10;
			figure4 = (value / 1000) % 10;
			figure5 = (value / 10000) % 10;
			figure6 = (value / 100000) % 10;
			figure7 = (value / 1000000) % 10;
			figure8 = (value / 10000000) % 10;
			figure9 = (value / 100000000) % 10;

			this.figure1.spriteName = NUM_SPRITE_SUFFIX + figure1;
			this.figure2.spriteName = NUM_SPRITE_SUFFIX + figure2;
			this.figure3.spriteName = NUM_SPRITE_SUFFIX + figure3;
			this.figure4.spriteName = NUM_SPRITE_SUFFIX + figure4;
			this.figure5.spriteName = NUM_SPRITE_SUFFIX + figure5;
			this.figure6.spriteName = NUM_SPRITE_SUFFIX + figure6;
			this.figure7.spriteName = NUM_SPRITE_SUFFIX + figure7;
			this.figure8.spriteName = NUM_SPRITE_SUFFIX + figure8;
			this.figure9.spriteName = NUM_SPRITE_SUFFIX + figure9;

			// figure1 is never hidden, so 0 shows a single "0"; for 12345, figure2 to figure5 stay
			// visible and figure6 to figure9 are hidden.
			this.figure2.gameObject.SetActive(value >= 10);
			this.figure3.gameObject.SetActive(value >= 100);
			this.figure4.gameObject.SetActive(value >= 1000);
			this.figure5.gameObject.SetActive(value >= 10000);
			this.figure6.gameObject.SetActive(value >= 100000);
			this.figure7.gameObject.SetActive(value >= 1000000);
			this.figure8.gameObject.SetActive(value >= 10000000);
			this.figure9.gameObject.SetActive(value >= 100000000);

			// Separators appear after three and six digits, e.g. 12345 shows period1 but not
			// period2.
			this.period1.gameObject.SetActive(value >= 1000);
			this.period2.gameObject.SetActive(value >= 1000000);

			// Resizes each sprite to its native pixel size after the sprite change.
			this.figure1.MakePixelPerfect();
			this.figure2.MakePixelPerfect();
			this.figure3.MakePixelPerfect();
			this.figure4.MakePixelPerfect();
			this.figure5.MakePixelPerfect();
			this.figure6.MakePixelPerfect();
			this.figure7.MakePixelPerfect();
			this.figure8.MakePixelPerfect();
			this.figure9.MakePixelPerfect();
			this.period1.MakePixelPerfect();
			this.period2.MakePixelPerfect();

			mNum = value;
		}
		get {
			return mNum;
		}
	}

	// 現在の数値
	private int mNum = 0;

	// 各桁のスプライト
	private UISprite figure1 = null;
	private UISprite figure2 = null;
	private UISprite figure3 = null;
	private UISprite figure4 = null;
	private UISprite figure5 = null;
	private UISprite figure6 = null;
	private UISprite figure7 = null;
	private UISprite figure8 = null;
	private UISprite figure9 = null;

	private UISprite period1 = null;
	private UISprite period2 = null;

	// スプライトの数値を返す
	private int ConvertSpriteNum(int num) {
		switch (num) {
		case 0:
			return 0;
		case 1:
			return 1;
		case 2:
			return 2;
		case 3:
			return 8;
		case 4:
			return 4;
		case 5:
			return 5;
		case 6:
			return 3;
		case 7:
			return 7;
		case 8:
			return 9;
		case 9:
			return 6;
		}

		return -1;
	}

	private void Awake() {
		// Children "00" to "08" map to the ones place up to the hundred-millions place.
		this.figure1 = this.gameObject.FindChild("00").GetComponent<UISprite>();
		this.figure2 = this.gameObject.FindChild("01").GetComponent<UISprite>();
		this.figure3 = this.gameObject.FindChild("02").GetComponent<UISprite>();
		this.figure4 = this.gameObject.FindChild("03").GetComponent<UISprite>();
		this.figure5 = this.gameObject.FindChild("04").GetComponent<UISprite>();
		this.figure6 = this.gameObject.FindChild("05").GetComponent<UISprite>();
		this.figure7 = this.gameObject.FindChild("06").GetComponent<UISprite>();
		this.figure8 = this.gameObject.FindChild("07").GetComponent<UISprite>();
		this.figure9 = this.gameObject.FindChild("08").GetComponent<UISprite>();

		this.period1 = this.gameObject.FindChild("period_00").GetComponent<UISprite>();
		this.period2 = this.gameObject.FindChild("period_01").GetComponent<UISprite>();
	}

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
