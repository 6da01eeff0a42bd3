/*
 * Fades out a captured image: Start takes a capture texture at a depth computed from its argument,
 * shows it on a plane under the default 2D layer set's root layer and begins the motion. Each
 * ExecMotion adds deltaTime and lowers the plane's alpha from 1 to 0 over fadeTime. When time runs
 * out, or TerminateMotion is called, the motion stops and the object flags itself for destruction,
 * and Dispose releases the capture and plane if Start created them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalraDor.Module.FeScript
{
        internal class FeScriptObjectRDraw : FeScriptObject
        {
                private CsGraphicCaptureTexture captureTexture;

                private CsCapturePlane capturePlane;

                private float fadeFrame = 0;

                private float fadeTime = 0;

                private float passTime = 0;

                private bool execMotion = false;


                public FeScriptObjectRDraw(FeScriptObjectManager manager, int id) : base(manager, id)
                {
                        objectType = ObjectType.RDRAW;
                        // fadeTime starts as 0.5 from this call until SetFrame is called again.
                        SetFrame(30);
                }

                ~FeScriptObjectRDraw()
                {
                }

                public override void Dispose()
                {
                        if (captureTexture != null)
                        {
                                captureTexture.Dispose();
                        }
                        if (capturePlane != null)
                        {
                                capturePlane.Dispose();
                        }
                        base.Dispose();
                }

                /// <summary>
                /// Must run before any motion: ExecMotion touches capturePlane only while
                /// execMotion is true, and only this method sets it true.
                /// </summary>
                public void Start(float near)
                {
                        float z = PlanePriorityToZ(near);
                        captureTexture = new CsGraphicCaptureTexture();
                        captureTexture.Capture(z, 0, 0, 0);

                        capturePlane = new CsCapturePlane();
                        capturePlane.SetTexture(CsCapturePlane.RenderMode.Rdraw, captureTexture, null);
                        capturePlane.SetParentLayer(KeyManager<LayerSetManager, CsLayerSet>.Instance.DefaultVisual2DLayerSet.RootLayer);

                        execMotion = true;
                }

                public override void SetInitializeParam(List<InitializeHead> head, List<InitializeParam> param)
                {
                        base.SetInitializeParam(head, param);
                }

                public override void Initialize()
                {
                        // Only resets the elapsed time; the fade itself begins in Start.
                        passTime = 0;
                }


                /// <summary>
                /// fadeTime is frame divided by 60 and is compared against the summed deltaTime, so
                /// 30 gives 0.5 and 90 gives 1.5; calling this after Start changes the length of a
                /// fade already running.
                /// </summary>
                public void SetFrame(float frame)
                {
                        fadeFrame = frame;
                        fadeTime = frame / 60;
                }

                public override bool ExecMotion(float deltaTime)
                {
                        if (execMotion)
                        {
                                passTime += deltaTime;
                                // passTime is clamped so the final step sets alpha to exactly 0
                                // before the motion stops. With fadeTime 0.5 and passTime 0.2, t
                                // is 0.4 and alpha 0.6.
                                if (passTime >= fadeTime)
                                {
                                        passTime = fadeTime;
                                        execMotion = false;
                                        isDestroy = true;
                                }

                                float level = Mathf.Lerp(1, 0, passTime / fadeTime);
                                capturePlane.SetAlpha(level);
                        }

                        return execMotion;
                }

                /// <summary>
                /// モーション中かどうかを返す
                /// </summary>
                public override bool IsExecMotion()
                {
                        return execMotion;
                }

                /// <summary>
                /// 現在設定されているモーションを終了する
                /// </summary>
                public override void TerminateMotion()
                {
                        // Stops without touching alpha, leaving the plane at its current alpha
                        // while the object is flagged for destruction.
                        execMotion = false;
                        isDestroy = true;
                }

                public override void Sleep()
                {
                        base.Sleep();
                }

                public override void Resume()
                {
                        base.Resume();
                }
        }
}
