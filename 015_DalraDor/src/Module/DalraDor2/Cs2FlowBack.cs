/*
 * Clears the recorded selection position before the log-return flow runs. The constructor empties
 * and hides the message window. On the first Exec frame, an invalid beforeSelInfo makes the flow
 * pop itself and do nothing else. A valid one is converted into route index, step, init node and
 * scene name, and these are stored in the shared cs2Data logReturn fields. On the next frame the
 * flow replaces itself with LogRet.
 */
using DalraDor.Controller;
namespace DalraDor.Module.DalraDor2;

internal class Cs2FlowBack : Cs2FlowBase
{
    private enum LocalFlow
    {
        Initialize,
        Return,
    }
    private LocalFlow localFlow;
    private double passTime;
    private CsColorPlane topMask;
    private const double fadeTime = 0.5;
    private int dataNo;

    public Cs2FlowBack(Cs2FlowManager manager, Cs2FlowManager.Flow flow, TaskCs2Scene task) : base(manager, flow, task)
    {
        topMask = cs2Data.planeTopMask;
        dataNo = cs2Player.GetCs2Data().loadDataNo;
        localFlow = LocalFlow.Initialize;
        cs2Data.messageWindow.Clear();
        cs2Data.messageWindow.Show(false);
    }

    public override void Exec(float deltaTime)
    {
        switch (localFlow)
        {
            case LocalFlow.Initialize:
                if (!cs2Data.routePathInfo.IsValidRawPosition(cs2Data.beforeSelInfo))
                {
                    // The recorded position is not valid, so the flow leaves the stack without
                    // pushing LogRet and nothing is returned to.
                    flowManager.PopFlow();
                    break;
                }
                Initialize();
                localFlow = LocalFlow.Return;
                break;
            case LocalFlow.Return:
                // This runs one frame after Initialize filled the logReturn fields. The flow pops
                // itself first, then pushes LogRet.
                flowManager.PopFlow();
                flowManager.PushFlow(Cs2FlowManager.Flow.LogRet);
                break;
        }
    }

    private void Initialize()
    {
        var index = cs2Data.routePathInfo.GetIndexFromRawPosition(cs2Data.beforeSelInfo);
        var step = cs2Data.routePathInfo.GetStepFromRawPosition(cs2Data.beforeSelInfo);
        var initNode = cs2Data.routePathInfo.SearchInitNode(index, step);
        var routeNode = cs2Data.routePathInfo.GetRoute(index);

        cs2Data.logReturnCurrentIndex = cs2Data.routePathInfo.GetInitNodeIndex(index, step);
        cs2Data.logReturnTargetIndex = index;
        cs2Data.logReturnInitializeNode = initNode;
        cs2Data.logReturnRouteFile = routeNode.SceneName;
        cs2Data.logReturnStep = step;

        // Sets both fields to -1 once the position has been copied, so the same selection is not
        // reused.
        cs2Data.beforeSelInfo.Index = -1;
        cs2Data.beforeSelInfo.Step = -1;
    }
}
