/*
 * Owns the motion slots and the single capture texture and plane they share. One slot holds a
 * screen motion: draw, wipe, mosaic or wave mosaic. Eight slots hold particles. Update ticks every
 * motion and disposes any whose Update returns false. Particle parameters can be exported by slot
 * index and imported again, and OnAfterLoad restarts the imported particles.
 */
using System.Collections.Generic;
using DalraDor;

namespace DalraDor.Module.DalraDor2;

public class GlobalMotionManager
{
	public enum MotionType
	{
		RDRAW,
		RWIPE,
		RFMOS,
		RWMOS,
		PARTICLE
	}

	private GlobalMotionBase motRendering;

	/// <summary>
	/// Slots are indexed by the index argument of CreateMotion, GetMotion and TerminateParticle.
	/// </summary>
	private GlobalMotionBase[] motParticle = new GlobalMotionBase[8];

	public CsGraphicCaptureTexture renderMotionCaptureTexture { get; private set; }

	public CsCapturePlane renderMotionCapturePlane { get; private set; }

	public Cs2Data cs2Data { get; private set; }

	public GlobalMotionManager(Cs2Data data)
	{
		cs2Data = data;
		renderMotionCaptureTexture = new CsGraphicCaptureTexture();
		renderMotionCapturePlane = new CsCapturePlane();
		renderMotionCapturePlane.SetStatusDisplay(false);
	}

	/// <summary>
	/// Returns null when the requested slot is occupied, so callers must check the result before
	/// calling Start.
	/// </summary>
	public GlobalMotionBase CreateMotion(MotionType type, int index = 0)
	{
		GlobalMotionBase result = null;
		switch (type)
		{
		case MotionType.RDRAW:
			// All four screen motion types share motRendering, so only one can exist at a time.
			if (motRendering == null)
			{
				result = new GlobalMotionRdraw(this);
				motRendering = result;
			}
			break;
		case MotionType.RWIPE:
			if (motRendering == null)
			{
				result = new GlobalMotionRwipe(this);
				motRendering = result;
			}
			break;
		case MotionType.RFMOS:
			if (motRendering == null)
			{
				result = new GlobalMotionFMosaic(this);
				motRendering = result;
			}
			break;
		case MotionType.RWMOS:
			if (motRendering == null)
			{
				result = new GlobalMotionWMosaic(this);
				motRendering = result;
			}
			break;
		case MotionType.PARTICLE:
			// Only the upper bound of index is checked; an index of 8 or more returns null.
			if (index < motParticle.Length && motParticle[index] == null)
			{
				result = new GlobalMotionParticle(this);
				motParticle[index] = result;
			}
			break;
		}
		return result;
	}

	public void Update(float deltatime)
	{
		// A motion is disposed and its slot freed on the same frame its Update reports it has
		// finished.
		if (motRendering != null && !motRendering.Update(deltatime))
		{
			motRendering.Dispose();
			motRendering = null;
		}
		for (int i = 0; i < motParticle.Length; i++)
		{
			if (motParticle[i] != null && !motParticle[i].Update(deltatime))
			{
				motParticle[i].Dispose();
				motParticle[i] = null;
			}
		}
	}

	/// <summary>
	/// Reports only the screen motion slot; particles are checked by isExecParticle.
	/// </summary>
	public bool isExecOneshot()
	{
		bool result = false;
		if (motRendering != null)
		{
			result |= motRendering.IsExecMotion();
		}
		return result;
	}

	public bool isExecParticle()
	{
		for (int i = 0; i < motParticle.Length; i++)
		{
			if (motParticle[i] != null && motParticle[i].IsExecMotion())
			{
				return true;
			}
		}
		return false;
	}

	public void TerminateOneshot()
	{
		if (motRendering != null)
		{
			motRendering.TerminateMotion();
		}
	}

	public void TerminateParticle(int index)
	{
		if (index < motParticle.Length && motParticle[index] != null)
		{
			motParticle[index].TerminateMotion();
			// TerminateMotion runs first and Dispose runs it again through the base class, which
			// resets state twice with the same result.
			motParticle[index].Dispose();
			motParticle[index] = null;
		}
	}

	public void TerminateParticle()
	{
		for (int i = 0; i < motParticle.Length; i++)
		{
			if (motParticle[i] != null)
			{
				motParticle[i].TerminateMotion();
				motParticle[i].Dispose();
				motParticle[i] = null;
			}
		}
	}

	public void Active(bool active)
	{
		for (int i = 0; i < motParticle.Length; i++)
		{
			if (motParticle[i] != null)
			{
				motParticle[i].Active(active);
			}
		}
	}

	public void Terminate()
	{
		TerminateOneshot();
		TerminateParticle();
	}

	public void Dispose()
	{
		Terminate();
		if (renderMotionCaptureTexture != null)
		{
			renderMotionCaptureTexture.Dispose();
			renderMotionCaptureTexture = null;
		}
		if (renderMotionCapturePlane != null)
		{
			renderMotionCapturePlane.Dispose();
			renderMotionCapturePlane = null;
		}
	}

	public GlobalMotionBase GetMotion(MotionType type, int index = 0)
	{
		GlobalMotionBase result = null;
		switch (type)
		{
		case MotionType.RDRAW:
			result = motRendering;
			break;
		case MotionType.RWIPE:
			result = motRendering;
			break;
		case MotionType.RFMOS:
			result = motRendering;
			break;
		case MotionType.RWMOS:
			result = motRendering;
			break;
		case MotionType.PARTICLE:
			if (index < motParticle.Length)
			{
				result = motParticle[index];
			}
			break;
		}
		return result;
	}

	public void CaptureScreen(float priority)
	{
		// The priority is passed to Capture as is, unlike the motions' Start methods, which
		// convert theirs with PlanePriorityToZ.
		renderMotionCaptureTexture?.Capture(priority);
	}

	public Dictionary<int, GlobalMotionParticle.ParticleParam> ExportParticleList()
	{
		Dictionary<int, GlobalMotionParticle.ParticleParam> dictionary = new Dictionary<int, GlobalMotionParticle.ParticleParam>();
		for (int i = 0; i < motParticle.Length; i++)
		{
			if (motParticle[i] is GlobalMotionParticle globalMotionParticle)
			{
				dictionary.Add(i, globalMotionParticle.particleParam);
			}
		}
		return dictionary;
	}

	/// <summary>
	/// Refills a caller-owned dictionary instead of allocating a new one, keyed by slot index like
	/// the other overload.
	/// </summary>
	public void ExportParticleList(Dictionary<int, GlobalMotionParticle.ParticleParam> export)
	{
		export.Clear();
		for (int i = 0; i < motParticle.Length; i++)
		{
			if (motParticle[i] is GlobalMotionParticle globalMotionParticle)
			{
				export.Add(i, globalMotionParticle.particleParam);
			}
		}
	}

	/// <summary>
	/// Clears every particle slot first, so an empty or null list leaves no particles. Imported
	/// particles receive parameters only and are not started until OnAfterLoad.
	/// </summary>
	public void InportParticleList(Dictionary<int, GlobalMotionParticle.ParticleParam> list)
	{
		TerminateParticle();
		if (list == null)
		{
			return;
		}
		foreach (KeyValuePair<int, GlobalMotionParticle.ParticleParam> item in list)
		{
			// The cast result is used without a null check, so every key must be a free slot index
			// below 8.
			GlobalMotionParticle globalMotionParticle = CreateMotion(MotionType.PARTICLE, item.Key) as GlobalMotionParticle;
			globalMotionParticle.CopyPrm(item.Value);
		}
	}

	public bool OnAfterLoad()
	{
		GlobalMotionBase[] array = motParticle;
		foreach (GlobalMotionBase globalMotionBase in array)
		{
			if (globalMotionBase is GlobalMotionParticle globalMotionParticle)
			{
				globalMotionParticle?.OnAfterLoad();
			}
		}
		return true;
	}
}
