/*
 * Holds game-wide tuning values and fixed name strings for the rest of the game. Awake stores the
 * component as the singleton and keeps its GameObject alive across scene loads. Instance is
 * therefore null until that Awake has run, and callers such as FieldItemIcon read values through
 * it. The public fields are serialized per component, and their initializers only act as defaults.
 * The static readonly strings are fixed GameObject names and sound-effect keys. A few helper
 * methods combine each stage goal distance with a per-trophy extra distance.
 */
using UnityEngine;

public class GameDefines : MonoBehaviour {
	//----------------
	// プロパティ
	//----------------
	// ステージパーツ
	public	readonly static string	GIMMICK_BOUND_ROOT_GO_NAME	= "gimmick_00";
	public	readonly static string	GIMMICK_DROP_ROOT_GO_NAME	= "gimmick_01";
	public	readonly static string	GIMMICK_BALL_ROOT_GO_NAME	= "gimmick_02";
	public	readonly static string	GIMMICK_AREA_ROOT_GO_NAME	= "gimmick_03";
	public	readonly static string	GIMMICK_BALL_GO_NAME		= "col_ball";
	public	readonly static string	GIMMICK_BALL_SWITCH_GO_NAME	= "col_ball_switch";
	public	readonly static string	GIMMICK_DROP_GO_NAME		= "col_drop";
	public	readonly static string	GIMMICK_AREA_GO_NAME		= "col_gimmick_area";

	// SE文字列
	public	readonly static string	SE_STAGE_CHANGE	= "se01";
	public	readonly static string	SE_CANCEL		= "se02";
	public	readonly static string	SE_OK			= "se03";

	//==============
	// Singleton
	//==============
	static GameDefines _instance;
	/// <summary>
	/// Returns the GameDefines whose Awake ran last, and null before any has run.
	/// </summary>
	public static GameDefines Instance
	{
		get { return _instance; }
	}

	void Awake() 
	{
		// A later instance's Awake overwrites this reference, so a second copy in a loaded scene
		// would replace the first as Instance.
		_instance = this; // 代入
		// Keeps this object, and so the Instance reference, valid across scene changes.
		DontDestroyOnLoad( gameObject );
	}

	/// <summary>
	/// Empty, because all setup happens in Awake, which Unity runs before any Start in the scene,
	/// so Instance is ready for other components' Start.
	/// </summary>
	void Start()
	{
	}

	// チュートリアルを読み込むか
	public bool ShouldLoadTutorial
	{
		// Always true, with no setting behind it.
		get { return true; }
	}

	//-------------------
	// パブリック変数
	//-------------------
	public float CHUNK_SCROLL_SENSITIVE;
	public float BACKGROUND_MIDDLE_SCROLL_SENSITIVE;
	public float BACKGROUND_FAR_SCROLL_SENSITIVE;

	public float DIE_THRESHHOLD_POSITION_Y;

	public float CAMERA_CHASE_START_POSITION_Y;
	public float CAMERA_CHASE_MAX_POSITION_Y;
	public float CAMERA_CHASE_MAGNIFICATION;
	/// <summary>
	/// Initializers like this apply only until the serialized value on the component is changed.
	/// </summary>
	public float CAMERA_ZOOM_MAX = -0.5f;
	
	public float STAGE_GRAVITY;
	
	/// <summary>
	/// GetGoalDistance does not read this field; it uses only the five numbered stage fields.
	/// </summary>
	public int STAGE_GOAL_DISTANCE;
	public int STAGE_0_GOAL_DISTANCE;
	public int STAGE_1_GOAL_DISTANCE;
	public int STAGE_2_GOAL_DISTANCE;
	public int STAGE_3_GOAL_DISTANCE;
	public int STAGE_4_GOAL_DISTANCE;

	// ハードモードでのトロフィー取得時の追加距離
	public int	TROPHY_7_NUM;
	/// <summary>
	/// These extra distances are added to the stage goals by the GetTrophy methods below.
	/// </summary>
	public int	TROPHY_8_NUM;
	public int	TROPHY_9_NUM;
	public int	TROPHY_10_NUM;
	public int	TROPHY_11_NUM;

	/// <summary>
	/// A trophy distance is that stage's goal plus the extra amount, so STAGE_0_GOAL_DISTANCE 1000
	/// with TROPHY_7_NUM 200 gives 1200. Trophies 7 to 11 pair with stages 0 to 4 in order.
	/// </summary>
	public int GetTrophy7Distance() { return STAGE_0_GOAL_DISTANCE + TROPHY_7_NUM; }
	public int GetTrophy8Distance() { return STAGE_1_GOAL_DISTANCE + TROPHY_8_NUM; }
	public int GetTrophy9Distance() { return STAGE_2_GOAL_DISTANCE + TROPHY_9_NUM; }
	public int GetTrophy10Distance() { return STAGE_3_GOAL_DISTANCE + TROPHY_10_NUM; }
	public int GetTrophy11Distance() { return STAGE_4_GOAL_DISTANCE + TROPHY_11_NUM; }

	/// <summary>
	/// Maps stage numbers 0 to 4 to their goal fields. Any other number, including a negative one,
	/// returns 0 rather than failing.
	/// </summary>
	public int GetGoalDistance(int stageNo) {
		if (stageNo == 0) {
			return STAGE_0_GOAL_DISTANCE;
		} else if (stageNo == 1) {
			return STAGE_1_GOAL_DISTANCE;
		} else if (stageNo == 2) {
			return STAGE_2_GOAL_DISTANCE;
		} else if (stageNo == 3) {
			return STAGE_3_GOAL_DISTANCE;
		} else if (stageNo == 4) {
			return STAGE_4_GOAL_DISTANCE;
		} else {
			return 0;
		}
	}

	public float FREERUN_CHAPTER_RATE_MAX = 4F;

	// トランスフォーム失敗時に元の姿に戻る
	public bool	TRANSFORM_BACK	= true;


	public float TRANSFORM_DON_SE_DELAY;
	
	// 壁が無敵かどうか
	public bool	WALL_INVINCIBLE	= false;
	
	// コンボ成功時のプレイヤーの停止時間
	public float TRANSFORM_COMBO_00;
	public float TRANSFORM_COMBO_01;
	public float TRANSFORM_COMBO_02;
	public float TRANSFORM_COMBO_03;
	public float TRANSFORM_COMBO_04;
	public float TRANSFORM_COMBO_05;
	public float TRANSFORM_COMBO_06;
	public float TRANSFORM_COMBO_07;
	public float TRANSFORM_COMBO_08;
	public float TRANSFORM_COMBO_09;

	public float PIKAPIKA_SECONDS	= 2.0f;
	public float PIKAPIKA_SECONDS_TRANSEND	= 2.0f;

	// ポカポカリ時のプレイヤーのジャンプ力
	public float POKA_JUMP_POWER	= 5.0f;

	// バウンドポカポカリ時のプレイヤーのジャンプ力
	public float BOUND_JUMP_POWER	= 5.0f;

	// ダッシュのスピード加算値
	public float CHOPPER_FIRST_DASH_ADD_SPEED	= 5f;

	// チョッパー無しの状態で地面に着地
	public float NORMAL_CHOPPER_JUMPLOOP_ANIMATION_HEIGHT;	// ジャンプ最高点 - 開始地点
	public float NORMAL_CHOPPER_LAND_ANIMATION_HEIGHT;		// ジャンプ終了地点 - 開始地点
	// ホバーのサブ重力
	public float NORMAL_CHOPPER_HOVER_GRAVITY_RATIO;
	// ホバー
	public float NORMAL_CHOPPER_HOVER_BASE_TIME;
	// ジャンプ
	public float NORMAL_CHOPPER_JUMP_POWER	= 5.0f;
	// 二段ジャンプ
	public float NORMAL_CHOPPER_SECOND_JUMP_POWER	= 4.0f;
	// ホバー2
	public bool NORMAL_CHOPPER_HOVER_TYPE2_USE;
	// ホバー共通化
	public bool NORMAL_CHOPPER_HOVERTIME_COMMON;
	public float NORMAL_CHOPPER_HOVER_WAIT_TIME	= 0.3f;

	// 重ガンシップ
	// ジャンプ力
	public float HEAVY_CHOPPER_JUMP_POWER	= 5.0f;
	// 二段ジャンプ力
	public float HEAVY_CHOPPER_SECOND_JUMP_POWER = 4.0f;
	// アニメーションジャンプの最高高度との差
	public float HEAVY_CHOPPER_JUMPLOOP_ANIMATION_HEIGHT = 0.8f;
	// 着地した時の最高高度との差
	public float HEAVY_CHOPPER_LAND_ANIMATION_HEIGHT = 0.4f;
	// スクロールの減算量
	public float HEAVY_CHOPPER_MAP_SCROLL_SUB = 2.5f;
	// スクロールの最小値
	public float HEAVY_CHOPPER_MAP_SCROLL_MIN = 3.0f;
	public float HEAVY_CHOPPER_MAP_SCROLL_SUB_EQUIP_ADD;
	// チョッパースキルの範囲（半径）
	public float HEAVY_CHOPPER_SKILL_RANGE	= 3.0f;
	// チョッパースキル発動時の発動時間ボーナス
	public float HEAVY_CHOPPER_SKILL_BONUS	= 2.0f;
	public float HEAVY_CHOPPER_SKILL_BONUS_ADD;

	// 歩行速度型
	public float WALK_CHOPPER_JUMP_POWER	= 5f;
	public float WALK_CHOPPER_SECOND_JUMP_POWER	= 4f;
	public float WALK_CHOPPER_THIRD_JUMP_POWER	= 4f;
	// アニメーションジャンプの最高高度との差
	public float WALK_CHOPPER_JUMPLOOP_ANIMATION_HEIGHT = 0.8f;
	// 着地した時の最高高度との差
	public float WALK_CHOPPER_LAND_ANIMATION_HEIGHT = 0.4f;
	// スキルの範囲（x軸距離）
	public float WALK_CHOPPER_SKILL_DISTANCE	= 50f;
	// ダッシュのレクトスピード加算値
	public float WALK_CHOPPER_FIRST_DASH_ADD_SPEED	= 5f;

	// ガードシップ
	// 小ジャンプの上がる高さ
	public float GUARD_CHOPPER_SMALL_JUMP_POWER	= 0.3f;
	// ジャンプ力
	public float GUARD_CHOPPER_JUMP_POWER	= 5.0f;
	// 二段ジャンプ力
	public float GUARD_CHOPPER_SECOND_JUMP_POWER	= 4.0f;
	// アニメーションジャンプの最高高度との差
	public float GUARD_CHOPPER_JUMPLOOP_ANIMATION_HEIGHT;
	// 着地した時の最高高度との差
	public float GUARD_CHOPPER_LAND_ANIMATION_HEIGHT;
	// チョッパースキルの時間
	public float GUARD_CHOPPER_SKILL_TIME = 1f;
	
	// コブシチョッパー
	public float HORN_CHOPPER_JUMP_POWER	= 8f;
	// アニメーションジャンプの最高高度との差
	public float HORN_CHOPPER_JUMPLOOP_ANIMATION_HEIGHT;
	// 着地した時の最高高度との差
	public float HORN_CHOPPER_LAND_ANIMATION_HEIGHT;
	// 突進速度係数
	public float	HORN_CHOPPER_SLIDING_COEFFICIENT;
	// 突進距離加算値
	public float	HORN_CHOPPER_SLIDING_DISTANCE_ADD=0f;

	// 格闘チョッパー
	public float KUNGFU_CHOPPER_JUMP_POWER = 5.0f;		// ジャンプ力
	public float KUNGFU_CHOPPER_SECOND_JUMP_POWER = 4.0f;	// 二段ジャンプ力
	public float KUNGFU_CHOPPER_JUMPLOOP_ANIMATION_HEIGHT;	// アニメーションジャンプの最高高度との差
	public float KUNGFU_CHOPPER_LAND_ANIMATION_HEIGHT;	// 着地した時の最高高度との差
	public float KUNGFU_CHOPPER_ITEM_COLLECT_RADIUS = 1.0f; // アイテムを回収する半径
	public bool KUNGFU_CHOPPER_ITEM_COLLECT;	// アイテム回収
	public bool KUNGFU_CHOPPER_FALLING_INVINCIBLE;	// 落下ダメージ無敵

	// モンスターチョッパー
	public float MONSTER_CHOPPER_ATTACK_TIME = 1f; // 生き物を食べている間ジャンプ
	public float MONSTER_CHOPPER_ITEMGRAV_RADIUS = 5.0f;	// プレイヤーにアイテムを吸い付かせる半径
	public float MONSTER_CHOPPER_MAP_SCROLL_ADD = 5.0f;	// アイテムゲットで上がる速度


	public int		FRIEND_CANDY_ADD		= 100;	// 友達が送った飴の量

	// チュートリアルで使用
	public float ENEMY_WIND_MEET_HEIGHT;
	public float ENEMY_WIND_MOVESPEED_X		= 4f;// 生き物の歩くスピード
	public float ENEMY_WIND_MOVESPEED_Y		= 1f;// 生き物の浮遊のスピード
	public float ENEMY_JUMP_GRAVITY			= 9.8f;// 生き物のジャンプ重力
	public float TUTORIAL_CLICK_WAIT_SECONDS	= 0.8f;// チュートリアルで一つ前に戻る際、連打を防ぐための秒数
	public float TUTORIAL_AUTO_DO_NEXT_SECONDS; // チュートリアルでクリア条件を満たしてから自動で次へ行くまでの秒数

	// ゲームプレイ用パラメータ
	public int	ENEMY_POOL_COUNT;		// 敵キャラクターのプール
	public int ATTACK_OBJECT_POOL_COUNT;		// 攻撃判定オブジェクトのプール
	/// <summary>
	/// FieldItemIcon.Initialize reads this as the remaining time below which an item icon starts
	/// blinking.
	/// </summary>
	public float ITEMICON_BRINK_TIME = 5f;		// アイテムアイコンが無くなりそうな時（残り時間）
	public float BARRIER_DAMAGED_INVINCIBLE_TIME = 3f;	// バリアでダメージを受けた時の無敵時間
	
	public float ITEM_ROTATE_SPEED;		// コンフェッティ、食べ物のスピン速度
	
	public int APPLE_CANDY_POOL_COUNT;		// おいしそうな飴のプール
	public int COTTON_CANDY_POOL_COUNT;		// おいしそうな綿飴のプール
	public int SPECIAL_APPLE_CANDY_POOL_COUNT;		// 飴のプール
	public int SPECIAL_COTTON_CANDY_POOL_COUNT;		// 綿飴のプール
	public int PIECE_OF_MAP1_POOL_COUNT;	// 地図のかけら
	public int PIECE_OF_MAP2_POOL_COUNT;	// 地図のかけら
	public int PIECE_OF_MAP3_POOL_COUNT;	// 地図のかけら
	public int APPLE_CANDY_GAUGE_AMOUNT;	// おいしそうな飴の取得量
	public int SPECIAL_APPLE_CANDY_GAUGE_AMOUNT;	// 飴の取得量
	public int COTTON_CANDY_GAUGE_AMOUNT;	// おいしそうな綿飴の取得量
	public int SPECIAL_COTTON_CANDY_GAUGE_AMOUNT;	// 綿飴の取得量
	public int GAIN_ITEM_EFFECT_POOL_COUNT;	// ゲット時のエフェクト
	public int COLLISION_ENEMY_EFFECT_POOL_COUNT;	// 敵衝突時のエフェクト
	public int RESET_TRANSFORM_EFFECT_POOL_COUNT;	// トランスフォームリセット時のエフェクト
	public int BROKEN_EFFECT_POOL_COUNT;	// プレイヤー破壊時のエフェクト
	public int TRANSFORM_EFFECT_POOL_COUNT;	// トランスフォーム時のエフェクト

	public float DIE_FLYING_ANGLE	= 45.0f;	// 吹き飛んで行く時の角度
	public float DIE_FLYING_POWER	= 3.0f;	// 吹き飛んで行く時の力

	public float	COOLTIME_DECREASE;	// 砂時計発動時のクールタイムの短縮時間

	public float	SCOPE_TIME;				// 照準持続時間
	public float	GRAVITATE_TIME;			// ぐるぐるの引力持続時間

	public float	GRAVITATE_RANGE;		// ぐるぐるの範囲

	/// <summary>
	/// Defaults to true unless the serialized value is changed on the component.
	/// </summary>
	public bool USE_TRANSFORM_COMBO	= true;	// モンスター状態でトランスフォームのコンボが可能かどうかのフラグ
}
