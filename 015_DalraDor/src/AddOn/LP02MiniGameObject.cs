/*
 * Hosts the mini-game: Initialize creates a child object with LP02MiniGameMain and gives it the
 * first parameter as stage name, or null when none is passed. exitCode stays -1 while playing,
 * EndGame sets 0, and Exit destroys the child.
 */
using UnityEngine;

namespace DalraDor.AddOn
{
	internal class LP02MiniGameObject : AddOnGameObject
	{
		private GameObject mainGame;

		private void Start()
		{
		}

		private void Update()
		{
		}

		public override void Initialize(string[] param)
		{
			exitCode = -1;
			base.gameObject.SetActive(true);
			mainGame = new GameObject("LP02MiniGameMain");
			mainGame.transform.SetParent(base.transform, false);
			LP02MiniGameMain lP02MiniGameMain = mainGame.AddComponent<LP02MiniGameMain>();
			if (param.Length == 0)
			{
				lP02MiniGameMain.Initialize(null);
			}
			else
			{
				lP02MiniGameMain.Initialize(param[0]);
			}
		}

		public override void Exit()
		{
			exitCode = -1;
			base.gameObject.SetActive(value: false);
			Object.Destroy(mainGame);
			mainGame = null;
		}

		public void EndGame()
		{
			exitCode = 0;
		}
	}
}
