/*
 * Keeps a table of emoji entries keyed by text, loaded at Initialize from a tab-separated table
 * whose entries all share one font atlas. It also keeps a pool of FontTextEmoji objects for
 * drawing them. AllocText takes a pooled text if a live one remains and otherwise creates one;
 * ReleaseText deactivates a text, moves it back to the free list and parents its image under a
 * reuse object.
 */
using System.Collections.Generic;
using DalraDor.File;
using UnityEngine;

namespace DalraDor
{
	/// <summary>
	/// 絵文字クラス
	/// </summary>
	public class Emoji
	{
		public AtxImage AtxImage;
		public string Name;
		public int ID;

		/// <summary>
		/// 絵文字情報
		/// </summary>
		public Emoji(AtxImage atx, string name, int id)
		{
			this.AtxImage = atx;
			this.Name = name;
			this.ID = id;
		}
	}

	/// <summary>
	/// 絵文字管理クラス
	/// </summary>
	public class EmojiManager : SingletonMonoBehaviour<EmojiManager>
	{
		/// <summary>
		/// 絵文字テーブル
		/// </summary>
		private Dictionary<string, Emoji> Table = new Dictionary<string, Emoji>();

		/// <summary>
		/// 再利用する描画オブジェクト
		/// </summary>
		private GameObject ReuseObject;

		/// <summary>
		/// 表示に利用中の絵文字テキスト
		/// </summary>
		private LinkedList<Text.FontTextEmoji> UsedTexts = new LinkedList<Text.FontTextEmoji>();

		/// <summary>
		/// 利用していない絵文字テキスト
		/// </summary>
		private LinkedList<Text.FontTextEmoji> FreeTexts = new LinkedList<Text.FontTextEmoji>();

		/// <summary>
		/// 絵文字テキストの合計作成数
		/// </summary>
		private int TextCount;

		/// <summary>
		/// 絵文字フォント
		/// </summary>
		private AtxImage FontAtx;

		/// <summary>
		/// 初期化処理
		/// </summary>
		public void Initialize()
		{
			// The reuse object is a child named "Emoji" under the main reuse object, and
			// ReleaseText parents freed texts here.
			ReuseObject = GameObjectExtension.CreateChild(SingletonMonoBehaviour<DalraDor>.Instance.ReuseObject, "Emoji");

			var fontPath = "sys_userfont";
			var atx = LoadImage(fontPath);
			// Without the font atlas the table is not loaded, so Exist returns false for every
			// text.
			if (atx != null)
			{
				LoadTable("EmojiTable.csv", atx);
			}
		}

		/// <summary>
		/// テーブルに絵文字情報追加
		/// </summary>
		public void Add(string key, AtxImage atx, string name, int id = 0)
		{
			var emoji = new Emoji(atx, name, id);
			// An existing key is overwritten, so a later duplicate line in the table wins.
			Table[key] = emoji;
		}

		/// <summary>
		/// 絵文字が登録されているかを確認
		/// </summary>
		public bool Exist(string text)
		{
			return Table.ContainsKey(text);
		}

		/// <summary>
		/// 絵文字情報を取得
		/// </summary>
		public Emoji GetEmoji(string text)
		{
			Emoji em;
			if (Table.TryGetValue(text, out em))
			{
				return em;
			}
			return null;
		}

		/// <summary>
		/// 絵文字テキストを取得
		/// </summary>
		public Text.FontTextEmoji AllocText()
		{
			Text.FontTextEmoji text = null;
			// Free texts whose game object has been destroyed are discarded rather than reused;
			// the loop continues until a live one is found or the list is empty.
			while (FreeTexts.Count > 0)
			{
				text = FreeTexts.First.Value;
				FreeTexts.RemoveFirst();
				if (text.PlaneBaseGameObject == null)
				{
					//destroyされているので捨てる
				}
				else
				{
					text.InitializeReuse();
					text.SetActive(true);
					UsedTexts.AddFirst(text);
					return text;
				}
			}

			text = new Text.FontTextEmoji();
			text.InitializeReuse();
			// TextCount counts only newly created texts, not reused ones.
			TextCount++;

			UsedTexts.AddFirst(text);
			return text;
		}

		/// <summary>
		/// 絵文字テキストを解放
		/// </summary>
		public bool ReleaseText(Text.FontTextEmoji text)
		{
			// The text is deactivated even when it is not in the used list and false is returned.
			text.SetActive(false);

			var node = UsedTexts.Find(text);
			if (node == null)
			{
				return false;
			}

			UsedTexts.Remove(node);
			FreeTexts.AddFirst(text);
			text.PlaneImageGameObject.transform.parent = ReuseObject.transform;

			return true;
		}

		/// <summary>
		/// テキストを解放
		/// </summary>
		public void FreeText(Text.TextMeshProText text)
		{
			text.Dispose();
		}

		/// <summary>
		/// atxファイルを読み込む
		/// </summary>
		public AtxImage LoadImage(string path)
		{
			var atx = FileManager.Instance.ReadAtxImage("IMAGE", path, false);
			if (atx == null)
			{
				return null;
			}
			return atx;
		}

		/// <summary>
		/// テーブルファイル読込
		/// </summary>
		private void LoadTable(string tableFile, AtxImage atx)
		{
			var text = FileManager.Instance.ReadString("TABLE", tableFile);
			if (text == null)
			{
				return;
			}

			var reader = new System.IO.StringReader(text);
			var buf = "";
			while ((buf = reader.ReadLine()) != null)
			{
				var s = buf.Split('\t');
				// Lines with fewer than two tab-separated columns are skipped; the first column is
				// the key, the second is the name, and any extra columns are ignored.
				if (s.Length >= 2)
				{
					Add(s[0], atx, s[1], 0);
				}
			}
		}
	}
}
