/*
 * Base class for the flows that Cs2FlowManager drives. It holds the manager plus a task, a player
 * and data, where the player comes from the task and the data from the player. The constructor and
 * ChangeTask both derive the player and data this way, so they never get out of step. The virtual
 * hooks do nothing unless overridden. CheckSoundInit and CheckSoundExit are meant to be called as
 * a pair, around a flow's lifetime.
 */
using DalraDor;
using DalraDor.Controller;
using DalraDor.Script;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DalraDor.Module.DalraDor2;

public class Cs2FlowBase
{
    protected Cs2FlowManager flowManager;
    protected TaskCs2Scene cs2Task;
    protected Cs2Player cs2Player;
    protected Cs2Data cs2Data;

    public Cs2FlowManager.Flow Flow { get; protected set; }

    private bool checkSound;

    public Cs2FlowBase(Cs2FlowManager manager, Cs2FlowManager.Flow flow, TaskCs2Scene task)
    {
        flowManager = manager;
        Flow = flow;
        cs2Task = task;
        cs2Player = task.GetPlayer();
        cs2Data = cs2Player.GetCs2Data();
    }

    // cs2Task, cs2Player, cs2Data変数の書き換え。
    public void ChangeTask(TaskCs2Scene task)
    {
        cs2Task = task;
        cs2Player = task.GetPlayer();
        cs2Data = cs2Player.GetCs2Data();
    }

    public virtual void Exec(float deltaTime) { }
    public virtual void Dispose() { }
    public virtual void Message(Cs2FlowManager.FlowMessage mes) { }
    public virtual void Reactive() { }
    public virtual void Sleep() { }
    public virtual void Resume() { }

    /// <summary>
    /// Sets checkSound when sound elapsed time is positive at the start. The flag is never cleared
    /// here, so this should run once, before CheckSoundExit.
    /// </summary>
    protected void CheckSoundInit() {
        if (SoundController.Instance.GetElapsedTime() > 0f)
        {
            checkSound = true;
        }
    }

    protected void CheckSoundExit()
    {
        // Resets waitPcmTagTime only if sound was playing at init and has since stopped. For
        // example, elapsed 1.2 at init and 0 at exit zeroes the wait.
        if (checkSound && SoundController.Instance.GetElapsedTime() <= 0f)
        {
            cs2Data.waitPcmTagTime = 0.0f;
        }
    }

    public virtual void OnChangeLanguage() { }
}
