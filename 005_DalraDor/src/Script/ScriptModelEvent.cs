/*
 * Keeps a name-keyed registry of ScriptModel instances and relays model and task lifecycle events.
 * ScriptModel.Setup adds each model here, and Update forwards each frame to every registered
 * model. The Call methods pack a model and a task into ScriptModelEventArgs for subscribers. No
 * method here removes a model from the registry.
 */
using System;
using System.Collections.Generic;

namespace DalraDor.Script
{
	public class ScriptModelEventArgs : EventArgs
	{
		/// <summary>
		/// ScriptModel
		/// </summary>
		public ScriptModel scriptModel;

		/// <summary>
		/// ScriptTask
		/// </summary>
		public ScriptTask scriptTask;

		public ScriptModelEventArgs()
		{
		}
	}


	//ScriptModelマネージャー
	public class ScriptModelManager : SingletonClass<ScriptModelManager>
	{
		private Dictionary<string, ScriptModel> objects;
		public ScriptModel this[string key]
		{
			get
			{
				// An unknown key returns null instead of throwing.
				if(objects.TryGetValue(key, out ScriptModel obj))
				{
					return obj;
				}
				return null;
			}
		}

		public IReadOnlyDictionary<string, ScriptModel> ScriptModels
		{
			get => objects;
		}

		public IReadOnlyList<string> ScriptModelKeys
		{
			// A new list is built on each call, so a caller can keep it while models are being
			// added.
			get => new List<string>(objects.Keys);
		}


		protected override void _Initialize()
		{
			objects = new Dictionary<string, ScriptModel>();
		}

		public void Add(string key, ScriptModel scriptModel)
		{
			// A duplicate key is ignored without notice, and the add event fires only for a newly
			// stored model.
			if(!objects.ContainsKey(key)) {
				objects[key] = scriptModel;
				CallEventAddScriptModel(scriptModel);
			}
		}

		public bool ContainsKey(string key)
		{
			return objects.ContainsKey(key);
		}

		public void Initialize()
		{
		}

		/// <summary>
		/// AppCore.Updateの呼出に合わせ、毎フレーム実行される
		/// </summary>
		/// <param name="deltaTime">前フレームからの時間</param>
		public void Update(float deltaTime)
		{
			// Models update in dictionary enumeration order; adding a model during this loop
			// changes the dictionary, and the enumerator then throws.
			foreach(KeyValuePair<string, ScriptModel> v in objects)
			{
				v.Value.OnUpdate(deltaTime);
			}
		}



		#region イベント定義

		public event ScriptModelEventHandler EventAddScriptModel;

		public event ScriptModelEventHandler EventAddScriptTask;

		public event ScriptModelEventHandler EventRemoveScriptTask;


		public void CallEventAddScriptModel(ScriptModel scriptModel)
		{
			var _event = new ScriptModelEventArgs {
				scriptModel = scriptModel
			};
			// When nothing is subscribed, the null-conditional invoke skips the call.
			EventAddScriptModel?.Invoke(_event);
		}

		public void CallEventAddScriptTask(ScriptTask scriptTask)
		{
			var _event = new ScriptModelEventArgs();
			_event.scriptModel = scriptTask.ScriptModel;
			_event.scriptTask = scriptTask;
			EventAddScriptTask?.Invoke(_event);
		}

		public void CallEventRemoveScriptTask(ScriptTask scriptTask)
		{
			var _event = new ScriptModelEventArgs();
			_event.scriptModel = scriptTask.ScriptModel;
			_event.scriptTask = scriptTask;
			EventRemoveScriptTask?.Invoke(_event);
		}
		// デリゲートの定義
		public delegate void ScriptModelEventHandler(ScriptModelEventArgs e);
		#endregion

	}
}
