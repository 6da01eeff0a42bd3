/*
 * Shows a simple OK-only dialog: Initialize activates the GameObject and writes the two strings
 * into the Text components of its children named Title and Message, and Exit hides it again.
 */
using UnityEngine.UI;
using UnityEngine;

namespace DalraDor.AddOn.Download
{
	//	OKのみの単純なメッセージボックス
	public class MessageBox : MonoBehaviour
	{	//	オブジェクトの初期化
		public void Initialize( string title, string message )
		{
			var parent = this.gameObject.transform;

			if( parent == null )
			{	//	本体が無い
				return;
			}

			this.gameObject.SetActive( true );

			var obj = parent.Find( "Title" );
			if( obj != null )
			{	//	タイトル
				Title = obj.gameObject.GetComponent<UnityEngine.UI.Text>();
			}
			// This check is separate from the lookup, so a Text found by an earlier call still
			// gets the new title when the child is missing now.
			if( Title != null )
			{
				Title.text = title;
			}
			obj = parent.Find( "Message" );
			if( obj != null )
			{	//	メッセージ
				Message = obj.gameObject.GetComponent<UnityEngine.UI.Text>();
			}
			if( Message != null )
			{
				Message.text = message;
			}
		}

		//	現在のメッセージボックスを削除する
		public void Exit()
		{
			this.gameObject.SetActive( false );
		}
		//	メッセージ
		UnityEngine.UI.Text	Message;

		//	タイトル
		UnityEngine.UI.Text	Title;
	}
}
