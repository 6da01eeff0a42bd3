/*
 * Builds and draws one textured quad for a single particle with Graphics.DrawMesh. Callers write
 * the particle's values into the public particle field, and UpdateParticle passes them through
 * setters that compare each value with a cached copy and raise updateMatrix or updateMesh. Draw
 * then rebuilds only what is flagged and submits the mesh with the colour in propertyBlock. The
 * constructor sizes the quad from the material's main texture and runs UpdateParticle and
 * MakeMesh, so the mesh exists before the first Draw. The world matrix combines the parent
 * position, the ScreenMag setting from the ConfigData singleton, and the particle's rotation and
 * scale.
 */
using System.Collections.Generic;
using UnityEngine;
using DalraDor.Config;

namespace DalraDor.Particle.Cs2Particle
{
	class Cs2ParticleMesh
	{
		/// <summary>
		/// Callers write pos, rot, scale, col, anchor and the per-corner tx and col here, then call
		/// UpdateParticle to turn those values into dirty flags that Draw applies.
		/// </summary>
		public Cs2ParticleBase.PARTICLE particle;		// パーティクル基本情報
		Vector3 position;		// ローカルポジション
		Vector3 scale;		// ローカルスケール
		Vector3 rotate;		// ローカルローテーション
		float priority;		// プライオリティ
		Matrix4x4 matrix;		// ワールド座標
		public Mesh mesh { get; private set; }
		Material material;		// マテリアル
		MaterialPropertyBlock propertyBlock;
		Vector3 anchor;		// アンカー
		Vector2[] uv;			// UV座標
		Vector3 finalPosition;	// 描画位置座標
		Vector3 parentPosition;		// 親要素のポジション
		Cs2ParticleBase.BLENDMODE blendMode;

		/// <summary>
		/// Raised by the transform setters and cleared by Draw after SetMatrix; updateMesh gates
		/// MakeMesh the same way.
		/// </summary>
		bool updateMatrix;	// ポジション座標が更新された
		bool updateMesh;	// その他が更新された


		/// <summary>
		/// Reused buffers of exactly four entries, refilled by index in MakeMesh so no list grows
		/// on a rebuild.
		/// </summary>
		List<Vector3> vertices = new List<Vector3>();
		List<Vector2> uvs = new List<Vector2>();
		/// <summary>
		/// Indices refer to the reordered vertices p0, p3, p2, p1: with corners p0 (0,0), p1 (w,0),
		/// p2 (0,h) and p3 (w,h), 0,3,1 is (0,0),(w,0),(w,h) and 0,1,2 is (0,0),(w,h),(0,h), which
		/// together cover the quad.
		/// </summary>
		List<int> triangles = new List<int>() { 0, 3, 1, 0, 1, 2 };
		List<Color> col = new List<Color>();

		public Cs2ParticleMesh(Material material, Cs2ParticleBase particleBase, Vector3 parent)
		{
			particle = new Cs2ParticleBase.PARTICLE();

			position = Vector3.zero;
			scale = Vector3.one;
			rotate = Vector3.zero;
			priority = 5000.0f;
			matrix = Matrix4x4.identity;
			propertyBlock = new MaterialPropertyBlock();
			anchor = Vector3.zero;
			uv = new Vector2[4];
			finalPosition = Vector3.zero;

			updateMatrix = true;
			updateMesh = true;

			this.material = material;

			particle.p = new Cs2ParticleBase.VERTEX[4];
			for (int i = 0; i < 4; ++i)
			{
				particle.p[i] = new Cs2ParticleBase.VERTEX();
			}

			// Quad size in pixels comes from the main texture, with 16 by 16 when there is none; a
			// 64×32 texture gives corners (0,0), (64,0), (0,32) and (64,32).
			float width = 16.0f;
			float height = 16.0f;
			if (material.mainTexture != null)
			{
				width = material.mainTexture.width;
				height = material.mainTexture.height;
			}

			particle.p[0].v.x = 0;
			particle.p[0].v.y = 0;
			particle.p[0].v.z = 0;
			particle.p[1].v.x = width;
			particle.p[1].v.y = 0;
			particle.p[1].v.z = 0;
			particle.p[2].v.x = 0;
			particle.p[2].v.y = height;
			particle.p[2].v.z = 0;
			particle.p[3].v.x = width;
			particle.p[3].v.y = height;
			particle.p[3].v.z = 0;

			particle.p[0].tx.x = 0.0f;
			particle.p[0].tx.y = 0.0f;
			particle.p[1].tx.x = 1.0f;
			particle.p[1].tx.y = 0.0f;
			particle.p[2].tx.x = 0.0f;
			particle.p[2].tx.y = 1.0f;
			particle.p[3].tx.x = 1.0f;
			particle.p[3].tx.y = 1.0f;

			particle.p[0].col = Color.white;
			particle.p[1].col = Color.white;
			particle.p[2].col = Color.white;
			particle.p[3].col = Color.white;

			particle.col = Color.white;
			particle.scale = Vector3.one;

			// Placeholder entries let MakeMesh assign by index, because indexing an empty List
			// throws.
			for (int i = 0; i < 4; ++i)
			{
				vertices.Add(Vector3.zero);
				uvs.Add(Vector2.zero);
				col.Add(Color.white);
			}

			parentPosition = parent;

			SetColor(new Color32(255, 255, 255, 255));
			// A particle alpha of 255 keeps particle.col's own alpha, and the call also fills the
			// anchor, UV and blend state before the mesh is first built.
			UpdateParticle(particleBase, (byte)255);

			// Builds the mesh now so the public mesh property is non-null right after
			// construction; updateMesh is still set, so the first Draw rebuilds it once more.
			MakeMesh();
		}

		/// <summary>
		/// MakeMesh subtracts the anchor from every corner, so the anchor is the point of the quad
		/// that lands on the matrix origin; for a 64×32 quad, (32,16) centres it.
		/// </summary>
		public void SetAnchor(Vector3 anc)
		{
			if (anchor != anc)
			{
				anchor = anc;
				updateMesh = true;
			}
		}

		/// <summary>
		/// Copies each corner's tx into the cached uv array and marks the mesh dirty only for
		/// corners that changed.
		/// </summary>
		public void SetUV()
		{
			for (int i = 0; i < 4; ++i)
			{
				if (particle.p[i].tx != uv[i])
				{
					uv[i] = particle.p[i].tx;
					updateMesh = true;
				}
			}
		}

		/// <summary>
		/// Only compares each corner colour with the list MakeMesh last uploaded and flags a
		/// rebuild; MakeMesh does the copying.
		/// </summary>
		public void CheckUpdateColor()
		{

			for (int i = 0; i < 4; ++i)
			{
				if (particle.p[i].col != col[i])
				{
					updateMesh = true;
				}
			}
		}

		/// <summary>
		/// Alpha is scaled with integers: particleAlpha 128 with col.a 255 gives 128*255/255 = 128,
		/// and with col.a 128 gives 16384/255 = 64. The product never exceeds 65025, so int holds
		/// it.
		/// </summary>
		public void UpdateParticle(Cs2ParticleBase particleBase, byte particleAlpha)
		{
			SetPosition(particle.pos);
			SetRotate(particle.rot);
			SetScale(particle.scale);
			Color32 col = particle.col;
			col.a = (byte)((particleAlpha * col.a) / 255);
			SetColor(col);

			SetAnchor(particle.anchor);
			SetUV();

			CheckUpdateColor();

			SetBlendMode(particleBase.BlendMode);
		}

		/// <summary>
		/// Runs only when the mode changes. It writes the factors on the Material itself, not on
		/// the property block, so every mesh drawn with this Material instance takes the new blend.
		/// The blend is src*srcFactor + dst*dstFactor: BM_ADD1 gives src*srcAlpha + dst, and BM_MUL
		/// gives dst*srcColor.
		/// </summary>
		public void SetBlendMode(Cs2ParticleBase.BLENDMODE mode)
		{
			if (mode != blendMode)
			{
				blendMode = mode;

				float srcFactor;
				float dstFactor;
				switch (mode)
				{
					case Cs2ParticleBase.BLENDMODE.BM_NORM:
						srcFactor = (float)UnityEngine.Rendering.BlendMode.SrcAlpha;
						dstFactor = (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha;
						break;
					case Cs2ParticleBase.BLENDMODE.BM_ADD1:
						srcFactor = (float)UnityEngine.Rendering.BlendMode.SrcAlpha;
						dstFactor = (float)UnityEngine.Rendering.BlendMode.One;
						break;
					case Cs2ParticleBase.BLENDMODE.BM_ADD2:
						srcFactor = (float)UnityEngine.Rendering.BlendMode.One;
						dstFactor = (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha;
						break;
					case Cs2ParticleBase.BLENDMODE.BM_MUL:
						srcFactor = (float)UnityEngine.Rendering.BlendMode.Zero;
						dstFactor = (float)UnityEngine.Rendering.BlendMode.SrcColor;
						break;
					case Cs2ParticleBase.BLENDMODE.BM_INV:
						srcFactor = (float)UnityEngine.Rendering.BlendMode.OneMinusDstColor;
						dstFactor = (float)UnityEngine.Rendering.BlendMode.Zero;
						break;
					case Cs2ParticleBase.BLENDMODE.BM_DBL:
						srcFactor = (float)UnityEngine.Rendering.BlendMode.DstColor;
						dstFactor = (float)UnityEngine.Rendering.BlendMode.One;
						break;
					// Unlisted modes get the same factors as BM_NORM.
					default:
						srcFactor = (float)UnityEngine.Rendering.BlendMode.SrcAlpha;
						dstFactor = (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha;
						break;
				}
				material.SetFloat("_SrcFactor", srcFactor);
				material.SetFloat("_DstFactor", dstFactor);
			}
		}

		/// <summary>
		/// Clear drops everything else in the block, so _Color is the only value the block carries
		/// into DrawMesh.
		/// </summary>
		public void SetColor(Color32 col)
		{
			propertyBlock.Clear();
			propertyBlock.SetColor("_Color", col);
		}

		/// <summary>
		/// These setters raise updateMatrix only on a real change, so a particle that has not moved
		/// skips SetMatrix in Draw.
		/// </summary>
		public void SetPosition(Vector3 pos)
		{
			if (position != pos)
			{
				position = pos;
				updateMatrix = true;
			}
		}

		public void SetRotate(Vector3 rot)
		{
			if (rotate != rot)
			{
				rotate = rot;
				updateMatrix = true;
			}
		}

		public void SetScale(Vector3 sc)
		{
			if (scale != sc)
			{
				scale = sc;
				updateMatrix = true;
			}
		}

		public void SetPriority(float pri)
		{
			if (priority != pri)
			{
				priority = pri;
				updateMatrix = true;
			}
		}

		/// <summary>
		/// Forces MakeMesh on the next Draw for edits to particle.p that no setter checks, such as
		/// corner positions.
		/// </summary>
		public void UpdateMesh()
		{
			updateMesh = true;
		}

		/// <summary>
		/// Graphics.DrawMesh draws only in the current frame, so Draw must be called every frame
		/// the particle is shown; layer 0 and a null camera draw it in all cameras.
		/// </summary>
		public void Draw()
		{
			if (updateMesh)
			{
				MakeMesh();
				updateMesh = false;
			}
			if (updateMatrix)
			{
				SetMatrix();
				updateMatrix = false;
			}
			Graphics.DrawMesh(mesh, matrix, material, 0, null, 0, propertyBlock);
		}

		void MakeMesh()
		{
			if (mesh == null)
			{
				//メモリ確保は最初だけ
				mesh = new Mesh();
			}
			else
			{
				// Clear empties the reused Mesh so the new vertex, UV, triangle and colour data
				// replace the old data.
				mesh.Clear();
			}

			//4点の頂点座標、uv、の順に処理する

			vertices[0] = particle.p[0].v - anchor;
			vertices[1] = particle.p[3].v - anchor;
			vertices[2] = particle.p[2].v - anchor;
			vertices[3] = particle.p[1].v - anchor;
			mesh.SetVertices(vertices);

			// UVs follow the same p0, p3, p2, p1 order as the vertices, so each corner keeps its
			// texture coordinate.
			uvs[0] = uv[0];

			uvs[1] = uv[3];

			uvs[2] = uv[2];

			uvs[3] = uv[1];

			mesh.SetUVs(0, uvs);
			mesh.SetTriangles(triangles, 0);

			col[0] = particle.p[0].col;
			col[1] = particle.p[3].col;
			col[2] = particle.p[2].col;
			col[3] = particle.p[1].col;
			mesh.SetColors(col);
		}

		/// <summary>
		/// Builds T·Rz·Ry·Rx·S, so a vertex is scaled, rotated about X, then Y, then Z, and then
		/// translated. y is subtracted to turn a downward y into Unity's upward y: parent
		/// (100,200,0), position (10,5,250) and ScreenMag 2 give (120,190,2.5).
		/// </summary>
		void SetMatrix()
		{
			Vector3 v;
			v = new Vector3();
			v.x = (parentPosition.x + position.x * SingletonClass<ConfigData>.Instance.SystemSetting.ScreenMag);
			v.y = (parentPosition.y - position.y * SingletonClass<ConfigData>.Instance.SystemSetting.ScreenMag);
			v.z = PlanePriorityToZ(position.z) + parentPosition.z;
			matrix = Matrix4x4.Translate(v);
			//ZをPriorityに設定

			Vector3 s = scale;
			// Only x and y are magnified; the z scale stays as given.
			s.x *= SingletonClass<ConfigData>.Instance.SystemSetting.ScreenMag;
			s.y *= SingletonClass<ConfigData>.Instance.SystemSetting.ScreenMag;

			// rotate holds radians, and each axis is converted to degrees and negated.
			matrix *= Matrix4x4.Rotate(Quaternion.Euler(0, 0, 180.0f / Mathf.PI * -rotate.z));
			matrix *= Matrix4x4.Rotate(Quaternion.Euler(0, 180.0f / Mathf.PI * -rotate.y, 0));
			matrix *= Matrix4x4.Rotate(Quaternion.Euler(180.0f / Mathf.PI * -rotate.x, 0, 0));
			matrix *= Matrix4x4.Scale(s);

			finalPosition = v;
		}

		private float PlanePriorityToZ(float pri)
		{
			// A position z of 250 becomes depth 2.5.
			return pri / 100.0f;
		}


	}
}
