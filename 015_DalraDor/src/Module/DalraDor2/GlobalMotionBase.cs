/*
 * Base for the screen and particle motions held by GlobalMotionManager. The result of Update
 * decides whether the manager keeps or disposes a motion, and Dispose goes through the virtual
 * TerminateMotion.
 */
using DalraDor;

namespace DalraDor.Module.DalraDor2;

public class GlobalMotionBase
{
	public bool isDestroy { get; protected set; }

	protected bool execMotion;

	protected bool firstUpdate = true;

	protected GlobalMotionManager motionManager;

	public GlobalMotionBase(GlobalMotionManager manager)
	{
		motionManager = manager;
		execMotion = false;
		isDestroy = false;
	}

	public virtual bool Update(float deltaTime)
	{
		// Returning false makes the manager dispose a plain base instance on its first update.
		return false;
	}

	public virtual void Dispose()
	{
		TerminateMotion();
	}

	public virtual bool IsExecMotion()
	{
		return execMotion;
	}

	public virtual void TerminateMotion()
	{
		execMotion = false;
		isDestroy = true;
	}

	public virtual void Active(bool active)
	{
	}
}
