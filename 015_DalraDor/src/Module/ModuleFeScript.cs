/*
 * Runs FeScript scripts and manages resources they share. Initialize creates the script model and
 * a pool of 50 button planes under a hidden layer. LoadScript resets saved settings, starts a task
 * from a file and can seed its variables. Images are shared by lowercased file name with a
 * reference count: each successful LoadImage must be matched by a ReleaseImage, and the image is
 * unlocked when the count falls to zero. Buttons are borrowed from the pool and returned to it.
 */
using System.Collections.Generic;
using DalraDor.File;
using DalraDor.Script;
using DalraDor.Module.FeScript;

namespace DalraDor.Module
{
    public class ModuleFeScript : ModuleBase
    {
        public static ModuleFeScript FeScript
        {
            get;
            private set;
        }

        public static ScriptModelFeScript scriptModel
        {
            get;
            private set;
        }

        /// <summary>
        /// Publishes this instance statically; scriptModel is set separately, in Initialize.
        /// </summary>
        public ModuleFeScript()
        {
            FeScript = this;
        }

        /// <summary>
        /// Locks the image on creation with a count of 1. Release unlocks and drops the image once
        /// the count reaches 0 or below.
        /// </summary>
        private class ImageMap
        {
            private AtxImage image = null;
            private int refcount = 0;
            public ImageMap(AtxImage img)
            {
                image = img;
                image.Lock();
                refcount = 1;
            }
            public int AddRef()
            {
                ++refcount;
                return refcount;
            }
            public int Release()
            {
                --refcount;
                if (refcount <= 0)
                {
                    image.Unlock();
                    image = null;
                }
                return refcount;
            }
            public AtxImage GetImage()
            {
                return image;
            }
        }
        /// <summary>
        /// Keyed by lowercased file name, so "A.png" and "a.png" share one entry.
        /// </summary>
        private Dictionary<string, ImageMap> imageReference = new Dictionary<string, ImageMap>();

        public override void Initialize()
        {
            // ScriptModel作成
            scriptModel = new ScriptModelFeScript();
            scriptModel.SetModelTask(new TaskFeScript());
            // The reserve layer must exist before the first buttons are parented to it.
            CreateButtonReserver();
            AddReserveButton(50);
        }
        // ----------------------------------------------------------------------
        // スクリプト/イメージのロード
        public ScriptTask LoadScript(string scriptName, int[] bootParam = null)
        {
            DalraDor.Log("Load FeScript : " + scriptName);

            // セーブ設定をクリアする
            scriptModel.ResetSetting();
            // bootParam is applied only when the returned task is a TaskFeScript; a null task is
            // returned as is.
            ScriptTask task = scriptModel.AddTaskFromFile(scriptName, 0);

            if (bootParam != null)
            {
                TaskFeScript fescriptTask = task as TaskFeScript;
                if (fescriptTask != null)
                {
                    fescriptTask.fesPlayer.SetInitializeVariable(bootParam);
                }
            }
            return task;
        }
        // ----------------------------------------------------------------------
        // アップデート
        public override void Update(float deltaTime)
		{
		}
        // ----------------------------------------------------------------------
        // イメージロード
        public AtxImage LoadImage(string filename)
        {
            string name = filename.ToLower();
            if (imageReference.ContainsKey(name))
            {
                imageReference[name].AddRef();
                return imageReference[name].GetImage();
            }

            // ロード
            FileManager fm = FileManager.Instance;
            try
            {
                // The file is read using the caller's original casing. Any exception yields null,
                // and a null image is not cached, so a failed load needs no release.
                AtxImage img = fm.ReadAtxImage("IMAGE", filename, true);
                if (img != null)
                    imageReference.Add(name, new ImageMap(img));
                return img;
            }
            catch
            {
                return null;
            }
        }
        // ----------------------------------------------------------------------
        // イメージ開放
        public void ReleaseImage(string filename)
        {
            string name = filename.ToLower();
            if (imageReference.ContainsKey(name))
            {
                // Names that are not loaded are ignored; the entry is removed once its count
                // reaches zero.
                if (imageReference[name].Release() <= 0)
                    imageReference.Remove(name);
            }
        }
        // ----------------------------------------------------------------------
        // ボタンリザーブ
        CsLayer buttonReserveLayer;
        Stack<CsButtonPlane> ReserveButton;
        private void CreateButtonReserver()
        {
            ReserveButton = new Stack<CsButtonPlane>();
            buttonReserveLayer = new CsLayer();
            buttonReserveLayer.BaseGameObject.name = "ButtonReserver";
            buttonReserveLayer.SetParentLayer(LayerSetManager.Instance.DefaultFesLayerSet.RootLayer);
            // The layer is both hidden and deactivated, so pooled buttons sit out of view.
            buttonReserveLayer.Status.IsDisplay = false;
            buttonReserveLayer.BaseGameObject.SetActive(false);
        }
        private void AddReserveButton(int count)
        {
            for (int i = 0; i < count; ++i)
            {
                CsButtonPlane plane = new CsButtonPlane();
                plane.SetParentLayer(buttonReserveLayer);
                plane.SetName("reserve button");
                ReserveButton.Push(plane);
            }
        }
        public CsButtonPlane BorrowReserveButton()
        {
            // An empty pool grows by 10 before popping, so the call returns a button even when the
            // pool is empty.
            if (0 < ReserveButton.Count)
            {
                return ReserveButton.Pop();
            }
            else
            {
                AddReserveButton(10);
                return BorrowReserveButton();
            }
        }
        public void ReturnReserveButton(CsButtonPlane btn)
        {
            // A null button is ignored. Otherwise the button is put back under the reserve layer
            // with the reserve name, and its display flag is set to true.
            if (btn != null)
            {
                btn.SetParentLayer(buttonReserveLayer);
                btn.SetName("reserve button");
                btn.SetStatusDisplay(true);
                ReserveButton.Push(btn);
            }
        }
    }
}
