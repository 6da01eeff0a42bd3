/*
 * Loads named cursor images from a configuration list and switches the hardware cursor between
 * them. It also moves the cursor smoothly to a target position. The constructor reads cursor.xml,
 * builds one CursorInfo per entry and then shows the "default" cursor. ChangeCursor and
 * SearchCursor look names up in that shared dictionary. MoveCursor and ChangeTargetPosition pass
 * the game window's handle to a MoveCursorGameObject; the handle is found once by walking the
 * Win32 top-level window list and then cached.
 */
using System;
using System.Collections.Generic;
using DalraDor.File;
using UnityEngine;
using System.IO;
using System.Runtime.InteropServices;
using DalraDor.Config;

namespace DalraDor
{
public class CursorManager : SingletonClass<CursorManager>
{
	/// <summary>
	/// Win32 imports used by GetSelfWindowHandle to walk the top-level windows and read each one's
	/// owning process and style.
	/// </summary>
	private struct User32
    {
    	[DllImport("user32.dll")]
    	 public static extern System.IntPtr GetTopWindow(System.IntPtr hWnd);
        [DllImport("user32.dll")]
        public static extern System.IntPtr GetWindow(System.IntPtr hWnd, uint wCmd);

        [DllImport("user32.dll")]
        public static extern int GetWindowLong(System.IntPtr hWnd, int nIndex);
        [DllImport("user32.dll")]
        public static extern int GetWindowThreadProcessId(System.IntPtr hWnd, out int lpdwProcessId);
    }
	
	/// <summary>
	/// Holds a cursor's texture with its hotspot in pixels, measured from the top-left, and a
	/// sprite whose pivot sits on that hotspot.
	/// </summary>
	public class CursorInfo
	{
		public Texture2D texture;
		public Sprite sprite;
		public Vector2 hotspot;
		
		public CursorInfo(Texture2D tex, Vector2 hotspot)
		{
			this.texture = tex;
			
			// The sprite pivot is normalized and measured from the bottom-left, so y is flipped.
			// For example, a 32x32 texture with hotspot (4, 8) gives pivot (0.125, 0.75).
			Vector2 spriteOffset;
			spriteOffset.x = hotspot.x / tex.width;
			spriteOffset.y = 1 - (hotspot.y / tex.height);
			
			// One pixel per unit, so the sprite is drawn at the texture's pixel size in world
			// units.
			this.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), spriteOffset, 1f);
			this.hotspot = hotspot;
		}
	}


	/// <summary>
	/// Keyed by the child tag names of cursor.xml. It is null only after the finalizer has run.
	/// </summary>
	private Dictionary<string, CursorInfo> CursorCollection = null;
	
	private MoveCursorGameObject moveCursorGameObject = null;
	/// <summary>
	/// Cached window handle; zero means it has not been found yet.
	/// </summary>
	private IntPtr hWnd = new IntPtr(0);
	
	/// <summary>
	/// LoadList must run before ChangeCursor("default") so that the default entry can be found. If
	/// the list has no "default", the system cursor is shown instead.
	/// </summary>
	public CursorManager()
		: base()
	{
		CursorCollection = new Dictionary<string, CursorInfo>();

		// カーソルリストを読み込む
		LoadList();

		// カーソル移動用のオブジェクトの作成
		GameObject go = new GameObject("MoveCursor");
		moveCursorGameObject = go.AddComponent<MoveCursorGameObject>();

		// デフォルト状態のカーソルを表示
		ChangeCursor("default");
	}

	/// <summary>
	/// Destroys every loaded texture. Each destroy is wrapped separately, so one failure does not
	/// stop the rest.
	/// </summary>
	~CursorManager()
	{
		if (CursorCollection != null)
		{
			// テクスチャデータを削除する
			foreach (CursorInfo info in CursorCollection.Values)
			{
				try
				{
					if (info.texture != null)
						UnityEngine.Object.Destroy(info.texture);
				}
				catch
				{

				}
			}
			CursorCollection.Clear();
			CursorCollection = null;
		}
	}
	
	// カーソルを変更する
	public void ChangeCursor( string name )
	{
		// A null or empty name, a missing collection or an unknown name all fall back to the
		// system cursor by passing a null texture.
		bool bReset = false;
		
		if ( name == null || name == "" )
		{
			bReset = true;
		}
		else if ( CursorCollection == null )
		{
			bReset = true;
		}
		else if ( CursorCollection.ContainsKey(name) == false )
		{
			bReset = true;
		}

		if ( bReset == true )
		{
			UnityEngine.Cursor.SetCursor( null, Vector2.zero, CursorMode.Auto );
		}
		else
		{
			UnityEngine.Cursor.SetCursor(CursorCollection[name].texture, CursorCollection[name].hotspot, CursorMode.Auto);
		}
	}
	
	// カーソルの表示オンオフ
	public void ShowCursor( bool show )
	{
		UnityEngine.Cursor.visible = show;
	}

	public void SetCursorPosition(Vector2 position)
	{
	}
	
	// カーソル情報を検索する
	public CursorInfo SearchCursor( string name )
	{
		if ( CursorCollection == null )
		{
			return null;
		}

		if ( CursorCollection.ContainsKey( name ) == false )
		{
			return null;
		}

		return CursorCollection[name];
	}

	// カーソルリストを読み込む
	private void LoadList()
	{
		// カーソルリストの読み込み
		string xml = FileManager.Instance.ReadString("CONFIG", "cursor.xml");
		if (xml != null)
		{
			// Each child of the "document" root is one cursor: its tag is the name, and its
			// texture, x and y sub-elements give the file and the hotspot.
			XmlReader reader = new XmlReader(xml, "document");
			
			var tags = reader.GetChildTag("");
			
			foreach ( string tag in tags )
			{
				// 名前
				if ( string.IsNullOrEmpty( tag ) )
				{
					continue;
				}
				
				// A missing x or y defaults to 0, putting the hotspot at the top-left pixel.
				string textureName = reader.GetString(tag + "/texture", "");
				
				int x = reader.GetInt(tag + "/x", 0);
				int y = reader.GetInt(tag + "/y", 0);
				
				Texture2D texture = FileManager.Instance.ReadTexture2D("CURSOR", textureName, false);
				// Entries whose texture cannot be read are skipped, so ChangeCursor with that name
				// shows the system cursor. Dictionary.Add throws if a tag name appears twice.
				if ( texture != null )
				{
					// データに変換
					CursorCollection.Add(tag, new CursorInfo(texture, new Vector2(x,y)));
				}
			}
		}
	}
	
	public void MoveCursor(Vector2 position, Rect area)
	{
		// The handle is looked up lazily. If the lookup returns zero, it is retried on the next
		// call.
		if (hWnd == (System.IntPtr)0)
		{
			hWnd = CursorManager.GetSelfWindowHandle();
		}
		
		
		// The move duration comes from the configured cursor auto-move time.
		moveCursorGameObject.ToPosition( hWnd, position, ConfigData.Instance.Effect.CursorAutoMoveTime, area );
	}

	public bool IsMovingCursor()
	{
		return moveCursorGameObject.IsMoving();
	}
	
	public void ChangeTargetPosition( Vector2 position )
	{
		if ( hWnd == (System.IntPtr)0 )
		{
			hWnd = CursorManager.GetSelfWindowHandle();
		}

		moveCursorGameObject.ChangePosition( hWnd, position );
	}

	/// <summary>
	/// Walks the top-level windows in z-order from the topmost and returns the first visible one
	/// owned by the current process. Returns zero when none matches.
	/// </summary>
	public static IntPtr GetSelfWindowHandle()
	{
		int style = 0x10000000;//WS_VISIBLE
 
		System.Diagnostics.Process thisProcess = System.Diagnostics.Process.GetCurrentProcess();
		IntPtr hWnd = User32.GetTopWindow(IntPtr.Zero);
		while (hWnd != IntPtr.Zero)
		{
			int processId;
			User32.GetWindowThreadProcessId(hWnd, out processId);
			// -16 reads the window style (GWL_STYLE); only windows with the visible bit set
			// qualify.
			if (thisProcess.Id == processId && (User32.GetWindowLong(hWnd, -16) & style) != 0)
			{
				return hWnd;
			}
			// 2 is GW_HWNDNEXT, the next window below in z-order.
			hWnd = User32.GetWindow(hWnd, 2);
		}
		return IntPtr.Zero;
	}
}
}
