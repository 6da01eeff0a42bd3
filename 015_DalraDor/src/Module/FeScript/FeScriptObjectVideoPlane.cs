/*
 * Plane that plays video through a CsVideoPlane, with audio routed to the "bgm" mixer. Load,
 * IsPrepared, Play, Stop and IsPlaying all cast csPlane to CsVideoPlane, so they need Initialize
 * to have run first.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalraDor.Module.FeScript
{
	internal class FeScriptObjectVideoPlane : FeScriptObjectCPlane
	{
		public FeScriptObjectVideoPlane(FeScriptObjectManager manager, int id)
			: base(manager, id)
		{
			objectType = ObjectType.VIDEOPLANE;
		}

		public override void SetInitializeParam(List<InitializeHead> head, List<InitializeParam> param)
		{
			base.SetInitializeParam(head, param);
		}

		public override void Initialize()
		{
			CsVideoPlane csVideoPlane = new CsVideoPlane();
			csPlane = csVideoPlane;
			csObject = csPlane;
			enablePlayMotion = false;
			// The key name is first set to "VideoPlane" and then replaced by finalObjectName
			// below.
			csVideoPlane.UpdateKeyName("VideoPlane");
			csVideoPlane.AttachMixer("bgm");
			CsLayer layer = KeyManager<LayerSetManager, CsLayerSet>.Instance.DefaultVisual2DLayerSet.RootLayer;
			csVideoPlane.SetParentLayer(layer);
			csPlane.SetParentLayer(scriptPlayer.FesLayerSet.RootLayer);
			csPlane.UpdateKeyName(finalObjectName);
			if (isAttachParent)
			{
				csPlane.enableCorrectPosition = false;
			}
			SetPriority();
			ApplyStatus();
		}

		public override void Sleep()
		{
			base.Sleep();
		}

		public override void Resume()
		{
			base.Resume();
		}

		public void Load(string mov)
		{
			(csPlane as CsVideoPlane).ReadVideo(mov);
		}

		public bool IsPrepared()
		{
			return (csPlane as CsVideoPlane).IsPrepared();
		}

		public void Play(int count)
		{
			(csPlane as CsVideoPlane).PlayVideo(count);
		}

		public void Stop()
		{
			(csPlane as CsVideoPlane).StopVideo();
		}

		public bool IsPlaying()
		{
			// Counts as playing only while isPlay is set and IsPlayAll is false; once IsPlayAll
			// turns true, this returns false even though isPlay is still set.
			if (!(csPlane as CsVideoPlane).isPlay)
			{
				return false;
			}
			if ((csPlane as CsVideoPlane).IsPlayAll())
			{
				return false;
			}
			return true;
		}
	}
}
