/*
 * Plays a masked wipe over a captured image: Start takes a capture texture at a depth computed
 * from its argument, loads the named mask texture and shows both on a plane under the default 2D
 * layer set's root layer. Each ExecMotion adds deltaTime and raises the plane's level from 0 to 2
 * over fadeTime. When time runs out, or TerminateMotion is called, the motion stops and the object
 * flags itself for destruction, and Dispose releases the capture and plane if Start created them.
 */
using System.Collections.Generic;
using DalraDor.File;
using UnityEngine;

namespace DalraDor.Module.FeScript
{
        internal class FeScriptObjectRWipe : FeScriptObject
        {
                private CsGraphicCaptureTexture captureTexture;

                private CsCapturePlane capturePlane;

                private float fadeFrame = 0;

                private float fadeTime = 0;

                private float passTime = 0;

                private bool execMotion = false;


                public FeScriptObjectRWipe(FeScriptObjectManager manager, int id) : base(manager, id)
                {
                        objectType = ObjectType.RWIPE;
                        // fadeTime starts as 0.5 until SetFrame is called again.
                        SetFrame(30);
                }

                ~FeScriptObjectRWipe()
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
                /// Must run before any motion: ExecMotion uses capturePlane only while execMotion
                /// is true, and only this method sets it true.
                /// </summary>
                public void Start(float near, string maskname)
                {
                        float z = PlanePriorityToZ(near);
                        captureTexture = new CsGraphicCaptureTexture();
                        captureTexture.Capture(z, 0, 0, 0);

                        capturePlane = new CsCapturePlane();
                        var mask = LoadMask(maskname);
                        capturePlane.SetTexture(CsCapturePlane.RenderMode.Rwipe, captureTexture, mask);
                        // The wipe begins at level 0 before the plane is attached to the layer.
                        capturePlane.SetLevel(0);
                        capturePlane.SetParentLayer(KeyManager<LayerSetManager, CsLayerSet>.Instance.DefaultVisual2DLayerSet.RootLayer);

                        execMotion = true;
                }

                public override void SetInitializeParam(List<InitializeHead> head, List<InitializeParam> param)
                {
                        base.SetInitializeParam(head, param);
                }

                public override void Initialize()
                {
                        // Only resets the elapsed time; the wipe itself begins in Start.
                        passTime = 0;
                }


                public void SetFrame(float frame)
                {
                        fadeFrame = frame;
                        // Frame divided by 60, compared against the summed deltaTime: 30 gives 0.5
                        // and 120 gives 2.
                        fadeTime = frame / 60;
                }

                public override bool ExecMotion(float deltaTime)
                {
                        if (execMotion)
                        {
                                passTime += deltaTime;
                                if (passTime >= fadeTime)
                                {
                                        // フェード終了
                                        passTime = fadeTime;
                                        execMotion = false;
                                        isDestroy = true;
                                }

                                // フェードの状態を計算する
                                float level = Mathf.Lerp(0, 2, passTime / fadeTime);
                                // The level runs from 0 to 2 over fadeTime, so fadeTime 0.5 with
                                // passTime 0.25 gives 1; because passTime is clamped, the last
                                // step sets exactly 2.
                                capturePlane.SetLevel(level);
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
                        execMotion = false;
                        // Stops at once, leaving the plane at its current level, and flags the
                        // object for destruction.
                        isDestroy = true;
                }


                /// <summary>
                /// マスク画像を読み込む
                /// </summary>
                private Texture2D LoadMask(string name)
                {
                        // Reads the mask as a texture under the WIPE group by the given name and
                        // returns whatever the file manager hands back.
                        var data = global::SingletonClass<FileManager>.Instance.ReadTexture2D("WIPE", name, true);
                        return data;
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
