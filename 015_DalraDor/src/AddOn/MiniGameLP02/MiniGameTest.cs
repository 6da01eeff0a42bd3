/*
 * Debug panel for the mini game. Initialize binds the panel to a game object, activates it, and
 * looks up the Pause button and two text fields among its children by name. Each frame the panel
 * copies the game's test block name and test log into those texts. The pause button toggles the
 * game's timer through TestEnableTimer. A child that is not found stays null and is skipped.
 */
namespace DalraDor.AddOn.MiniGameLP02
{
	using UnityEngine;
	using UnityEngine.UI;

	/// <summary>
	/// ゲーム開発用テストパネル
	/// </summary>
	public class MiniGameTest : MonoBehaviour
	{
		private LP02MiniGameMain mainGame;

		private Button buttonPause;
		private Text textBlock;
		private Text textLog;
		private bool modePause;
		private string Log;

		private void Start()
		{
		}

		private void Update()
		{
			if( textBlock != null && mainGame != null ){
				// The text is written only when it differs from the game's value.
				if( textBlock.text != mainGame.testCurrentBlock ){
					textBlock.text = mainGame.testCurrentBlock;
				}
			}
			if( textLog != null && mainGame != null ){
				if( textLog.text != mainGame.testLog ){
					textLog.text = mainGame.testLog;
				}
			}
		}

		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="game">ミニゲームのオブジェクト</param>
		public void Initialize( LP02MiniGameMain game )
		{
			mainGame = game;

			gameObject.SetActive( true );
			GameObject obj = FindUI( "Pause" );
			if( obj != null ){
				buttonPause = obj.GetComponent<Button>();
			}
			obj = FindUI( "CurrentBlock" );
			if( obj != null ){
				textBlock = obj.GetComponent<Text>();
			}
			obj = FindUI( "Log" );
			if( obj != null ){
				textLog = obj.GetComponent<Text>();
			}
		}

		/// <summary>
		/// 休止（非表示化）
		/// </summary>
		public void Sleep()
		{
			gameObject.SetActive( false );
		}

		/// <summary>
		/// ポーズボタン押下
		/// </summary>
		public void OnPause()
		{
			modePause = !modePause;
			if( modePause ){
				if( buttonPause != null ){
					// The label names the action of the next press, so while paused it offers to
					// resume the timer.
					buttonPause.gameObject.GetComponentInChildren<Text>().text = "Play timer";
				}
			} else {
				if( buttonPause != null ){
					buttonPause.gameObject.GetComponentInChildren<Text>().text = "Pause timer";
				}
			}
			if( mainGame != null ){
				mainGame.TestEnableTimer( !modePause );
			}
		}

		/// <summary>
		/// パーツを直接探す
		/// </summary>
		/// <param name="name">名前</param>
		private GameObject FindUI( string name )
		{
			// Transform.Find looks only at direct children unless it is given a slash-separated
			// path.
			Transform obj = transform.Find( name );
			if( obj == null ){
				return null;
			}
			return obj.gameObject;
		}
	}
}
