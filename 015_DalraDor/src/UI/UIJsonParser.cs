/*
 * Turns a parsed JSON UI definition into a UIDefine attached to the given container. LoadFromJson
 * binds the container, clears earlier errors and runs Parse. Parse reads the root's sections in a
 * fixed order: default parameters, files, layer tree, layer settings, then objects, buttons, color
 * boards and scene images. Only "file" is required. A section whose value is not an object, or an
 * entry that fails, adds an error and parsing goes on. Loading succeeds only when no error was
 * recorded and no exception escaped.
 */
using System;
using UnityEngine;
using DalraDor.Utility;


namespace DalraDor.UI
{
	public class UIJsonParser : ErrorMessage
	{
		public UIDefine uiDefine { get; private set; }

		private readonly UIManager Manager;
		private UIContainer container;
		private RootUILayer rootLayer => container.RootLayer;

		private UIParam DefaultParam;

		public UIJsonParser(UIManager manager)
		{
			Manager = manager;
		}

		/// <summary>
		/// An exception thrown anywhere during parsing ends the load and returns false.
		/// </summary>
		public bool LoadFromJson(UIContainer container, NodeObject jsonRootNode)
		{
			this.container = container;

			ClearError();

			try
			{
				if (Parse(jsonRootNode))
				{
					return !IsError;
				}
			}
			catch(Exception e)
			{
				var message = e.Message;
			}

			return false;
		}

		private bool Parse(NodeObject rootNode)
		{
			uiDefine = new UIDefine(container);
			container.UIDefine = uiDefine;

			DefaultParam = null;
			GetNodeObject(rootNode, "default", node =>
			{
				DefaultParam = UIParam.CreateFromNode(node);
			}, false);
			// The container gets a copy, so changes made to it do not reach DefaultParam, which
			// the object sections below still use as their base. When there is no "default" node,
			// the container gets a fresh UIParam.
			container.DefaultParam = DefaultParam?.Clone() ?? new UIParam();

			GetNodeObject(rootNode, "file", node =>
			{
				CreateImage(node);
			});
			GetNodeObject(rootNode, "layerTree", node =>
			{
				CreateLayer(null, node);
			}, false);
			GetNodeObject(rootNode, "layer", node =>
			{
				// Layer settings start from plain defaults. Objects, buttons, color boards and
				// scene images start from a clone of the "default" node's values.
				CreateObject(node, null, (name, param) =>
				{
					uiDefine.SetLayer(name, param);
				});
			}, false);
			GetNodeObject(rootNode, "object", node =>
			{
				CreateObject(node, DefaultParam, (name, param) =>
				{
					uiDefine.AddObject(name, param);
				});
			}, false);
			GetNodeObject(rootNode, "button", node =>
			{
				CreateObject(node, DefaultParam, (name, param) =>
				{
					uiDefine.AddButton(name, param);
				});
			}, false);
			GetNodeObject(rootNode, "colorboard", node =>
			{
				CreateObject(node, DefaultParam, (name, param) =>
				{
					uiDefine.AddColorBoard(name, param);
				});
			}, false);
			GetNodeObject(rootNode, "sceneimage", node =>
			{
				CreateObject(node, DefaultParam, (name, param) =>
				{
					uiDefine.AddSceneImage(name, param);
				});
			}, false);

			return true;
		}


		private void GetNodeObject(NodeObject parentNode, string name, Action<NodeObject> action, bool isRequired = true)
		{
			if(parentNode[name] != null)
			{
				// ノードオブジェクトが見つかったのでそれを渡す
				if (parentNode[name] is NodeObject node)
				{
					action.Invoke(node);
				}
				else
				{
					var message = $"UI定義内で {name}ノードの値が不正です";
					AddError(message);
				}
			}
			else
			{
				if (isRequired)
				{
					var message = $"UI定義に {name}ノードがありません";
					AddError(message);
				}
			}
		}

		private void CreateImage(NodeObject parentNode)
		{
			foreach (var node in parentNode.Collection)
			{
				var name = node.Key;
				if (!(node.Value is NodeStringValue stringNode))
				{
					AddError($"{name} : 値がファイル名ではありません");
					continue;
				}

				var filename = stringNode.StringValue;
				uiDefine.AddFile(name, filename);
			}
		}

		/// <summary>
		/// Walks the nested layer object depth-first and registers each key under its parent's
		/// name, with null as the parent at the top level. For example, {"a":{"b":{}}} adds a with
		/// no parent, then b under a. A value that is not an object is a leaf.
		/// </summary>
		private void CreateLayer(string parentName, NodeObject layerNode)
		{
			foreach (var node in layerNode.Collection)
			{
				// キーはレイヤー名
				var layerName = node.Key;
				var childLayerNode = node.Value;
				uiDefine.AddLayer(layerName, parentName);

				// 子のレイヤー定義が存在しているはずなので再帰的に再定義する
				if (childLayerNode is NodeObject obj)
				{
					CreateLayer(layerName, obj);
				}
			}
		}

		private void CreateObject(NodeObject parentNode, UIParam defaultParam, Action<string, UIParam> action)
		{
			foreach (var node in parentNode.Collection)
			{
				var name = node.Key;
				if (!(node.Value is NodeObject valueNode))
				{
					AddError($"{name} : 値がオブジェクトではありません");
					continue;
				}

				var param = UIParam.CreateFromNode(valueNode, defaultParam);
				if (param == null)
				{
					AddError($"{name} : オブジェクト内の定義に問題があります");
					continue;
				}

				action.Invoke(name, param);
			}
		}
	}
}
