namespace DalraDor.AddOn.MiniGameLP02
{
	using UnityEngine;
	
	using global::DalraDor;
	using global::DalraDor.Status;

	/////////////////////////////////////////////////////////////////////////////
	//
	// UI基礎クラス
	//

	public class UIBase
	{
		protected UIManager uiManager;
		
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="manager">UIの親</param>
		public UIBase( UIManager manager )
		{
			uiManager = manager;
		}
		
		/////////////////////////////////////////////////////////////
		// UIManager基本メソッド

		/// <summary>
		/// 初期化
		/// </summary>
		public virtual void Initialize()
		{
		}

		/// <summary>
		/// 終了処理
		/// </summary>
		public virtual void Dispose()
		{
		}

		/// <summary>
		/// 更新処理
		/// </summary>
		/// <param name="deltaTime">更新時間</param>
		public virtual void Update( float deltaTime )
		{
		}

		////////////////////////////////////////////////////////////
		// UI共通メソッド

		/// <summary>
		/// 座標からボタンの範囲に入っているか
		/// </summary>
		public virtual bool IsOnCursor( Vector2 pos )
		{
			// Parts without a hit area never report the cursor as inside.
			return false;
		}

		/// <summary>
		/// 透明度の設定
		/// </summary>
		public virtual void SetAlpha( float alpha )
		{
		}

		/// <summary>
		/// 表示状態の設定
		/// </summary>
		/// <param name="disp">表示状態</param>
		public virtual void SetDisp( bool disp )
		{
		}

		/// <summary>
		/// Called by owners to return a part to its initial state; the default keeps none.
		/// </summary>
		public virtual void Reset()
		{
		}
	}
}
