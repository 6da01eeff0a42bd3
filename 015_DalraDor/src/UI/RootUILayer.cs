/*
 * Root of a container's layer tree: it keeps every named layer in one flat dictionary while
 * parenting each to the root or to another named layer, and Dispose tears down the tree
 * depth-first.
 */
using System.Collections.Generic;

namespace DalraDor.UI
{
	public class RootUILayer : UILayer
	{
		public ILayerUI this[string name]
		{
			get
			{
				// A null or empty name means the root itself; an unknown name gives null.
				if (string.IsNullOrEmpty(name))
				{
					return this;
				}
				ILayerUI ui;
				Layers.TryGetValue(name, out ui);
				return ui;
			}
		}


		internal Dictionary<string, ILayerUI> Layers = new Dictionary<string, ILayerUI>();

		public override void Dispose()
		{
			DisposeInnerLayers(InnerLayers);
			base.Dispose();
		}
		private void DisposeInnerLayers(List<CsLayerBase> children)
		{
			// Walks children from last to first and disposes each child's subtree before the
			// child, then clears the list.
			for (int i = children.Count - 1; i >= 0; i--)
			{
				var item = children[i];
				DisposeInnerLayers(item.InnerLayers);
				item.Dispose();
			}
			children.Clear();
		}

		public bool Exists(string name)
		{
			return Layers.ContainsKey(name); 
		}

		public CsLayer AddLayer(UILayer layer, string name, string parentName)
		{
			// A taken name or an unknown parent returns null and adds nothing; an empty parent
			// name attaches the layer to the root.
			if (Layers.ContainsKey(name))
			{
				return null;
			}
			var parent = this as ILayerUI;
			if (!string.IsNullOrEmpty(parentName)
				&& !Layers.TryGetValue(parentName, out parent))
			{
				return null;
			}

			// The name is registered before parenting, and this call goes through the virtual
			// overload so subclasses see each addition.
			AddLayer(layer, name);
			layer.SetParentLayer(parent.Layer);

			return layer;
		}

		protected virtual void AddLayer(UILayer layer, string name)
		{
			Layers.Add(name, layer);
		}
	}
}
