/*
 * Defines the default 3D layer set: on Awake it creates one CsLayer per entry of a fixed table and
 * parents each under the root layer with the table's position and scale. Each layer is kept by
 * name so that GetNamedLayer can return it.
 */
using UnityEngine;
using System.Collections.Generic;

namespace DalraDor
{
	//! 3D用のデフォルトレイヤーセットクラス.
	public class Visual3DLayerSet : CsLayerSet
	{
		// レイヤに名前が付けられていた場合のそのレイヤ名.
		public const string nameBG = "bg";
		public const string nameCG = "cg";
		public const string nameEG = "eg";
		public const string nameFG = "fg";
		public const string namePL = "pl";
		public const string nameCamera = "camera";

		/// <summary>
		/// レイヤの初期化処理です.
		/// </summary>
		protected override void Awake()
		{
			// Named layers are created only after base.Awake, so the base set-up has already run.
			base.Awake();
			Initialize();
		}

		protected override void Start()
		{
			base.Start();
		}

		protected override void Update()
		{
			base.Update();
		}

		/// <summary>
		/// Z positions order the layers from the background at 500 to the camera at -300; scale
		/// applies to x and y only, while z stays 1.
		/// </summary>
		LayerSetting[] defaultLayerSettings = new LayerSetting[] {
			new LayerSetting{ name=nameBG, scale=1.5111346f, position=new Vector3(0, 0f, 500) },	//! 背景
			new LayerSetting{ name=nameCG, scale=0.5f, position=new Vector3(0, 0f, 150) },	//! CG
			new LayerSetting{ name=nameEG, scale=0.5f, position=new Vector3(0, 0f, -10f) },		//! EG
			new LayerSetting{ name=nameFG, scale=0.25f, position=new Vector3(0, 0f, -150f) },	//! 前景
			new LayerSetting{ name=namePL, scale=1f, position=new Vector3(0, 0f, 50f) },		//! パレット
			new LayerSetting{ name=nameCamera, scale=1f, position=new Vector3(0, 0f, -300) },		//! カメラ初期値

		};
		private Dictionary<string, CsLayer> NamedLayers = new Dictionary<string, CsLayer>();

		/// <summary>
		///  コンストラクタです. 
		/// </summary>
		public Visual3DLayerSet()
		{
			LayerSetType = LayerSetType.Visual3D;
			Name = "3D";
		}

		/// <summary>
		/// すべてのレイヤを作成・初期化.
		/// </summary>
		void Initialize()
		{
			CreateNamedLayer();


		}

		public CsLayer GetNamedLayer(string name)
		{
			// Null or empty names, and names not in the table, give null.
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}
			CsLayer layer;
			if (NamedLayers.TryGetValue(name, out layer))
			{
				return layer;
			}
			return null;
		}

		/// <summary>
		///名前付きレイヤの作成.
	/// </summary>
		void CreateNamedLayer()
		{
			foreach (var setting in defaultLayerSettings)
			{
				var layer = new CsLayer();
			
				var scale = setting.scale;
			
				layer.SetParentLayer(this.RootLayer);
				layer.SetStatusPosition(setting.position);
				layer.SetStatusScale(new Vector3(scale, scale, 1));
				layer.SetName(setting.name);
			
				// Layers are keyed by name, so a repeated name in the table would keep only the
				// last layer.
				NamedLayers[setting.name] = layer;
			}
		}
	}
}
