/*
 * Asks the assigned SceneLoader to load the named scene when executed, doing nothing if either is
 * missing. It implements ICommand directly rather than deriving from MonoCommand, so it cannot go
 * into the MonoCommand lists of the other commands.
 */
using UnityEngine;
using UnityLibrary.Extensions;
using BelnoRix;

namespace UnityLibrary.Additions
{
	public class LoadSceneCommand : MonoBehaviour, ICommand
	{
		[SerializeField]
		private string sceneName;

		[SerializeField]
		private SceneLoader sceneLoader;

		private void Awake()
		{
			this.Check("sceneName", !string.IsNullOrEmpty(sceneName));
			this.Check("sceneLoader", sceneLoader != null);
		}

		public void Execute()
		{
			LoadScene();
		}

		private void LoadScene()
		{
			if (string.IsNullOrEmpty(sceneName) || sceneLoader == null)
				return;

			sceneLoader.LoadLevel(sceneName);
		}
	}
}
