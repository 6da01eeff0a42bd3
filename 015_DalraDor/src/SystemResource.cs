/*
 * Creates a shared white sprite and a unit quad mesh in Initialize. It also unloads unused assets
 * on request, but while boost is set it only records the request. ResetBoost then does one unload
 * for any number of held requests.
 */
using UnityEngine;

namespace DalraDor
{
	/// <summary>
	/// システムが使用するリソース (起動時に作成する)
	/// </summary>
	public class SystemResource : SingletonClass<SystemResource>
	{
		/// <summary>1x1 (ワールド単位) の白いスプライト、中心が原点</summary>
		public Sprite whiteSprite { get; private set; }

		/// <summary>1x1 の四角形のメッシュ、中心が原点</summary>
		public Mesh whiteMesh { get; private set; }

		/// <summary>
		/// ブースト中 (プリロード中) は未使用リソースの解放を後回しにする
		/// </summary>
		private bool isBoost;
		private bool isReleaseRequested;

		public void Initialize()
		{
			var texture = Texture2D.whiteTexture;
			// Setting pixels-per-unit to the texture width makes the sprite exactly one world unit
			// wide.
			whiteSprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), texture.width);

			whiteMesh = new Mesh();
			whiteMesh.name = "whiteMesh";
			whiteMesh.vertices = new Vector3[] { new Vector3(-0.5f, -0.5f), new Vector3(-0.5f, 0.5f), new Vector3(0.5f, 0.5f), new Vector3(0.5f, -0.5f) };
			whiteMesh.uv = new Vector2[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };
			whiteMesh.triangles = new int[] { 0, 1, 2, 0, 2, 3 };
		}

		/// <summary>
		/// 使われなくなったリソースを解放する
		/// </summary>
		public void ResourceRelease()
		{
			if (isBoost)
			{
				// A request during boost is only flagged, so several requests collapse into one
				// unload when ResetBoost runs.
				isReleaseRequested = true;
				return;
			}
			Resources.UnloadUnusedAssets();
		}

		public void SetBoost()
		{
			isBoost = true;
		}

		/// <summary>
		/// ブースト中に頼まれた解放をまとめて行う
		/// </summary>
		public void ResetBoost()
		{
			isBoost = false;
			if (isReleaseRequested)
			{
				isReleaseRequested = false;
				Resources.UnloadUnusedAssets();
			}
		}
	}
}
