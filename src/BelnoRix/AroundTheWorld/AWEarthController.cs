// The game's own Around the World globe controller (missing from the sources): the IAWEarthController that AWContextView holds and AWContext binds.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;

namespace BelnoRix.AroundTheWorld
{
	/// <summary>
	/// The globe: Show shows it with its pins, and the pin manager's clicks are passed on.
	/// </summary>
	public class AWEarthController : MonoBehaviour, IAWEarthController
	{
		public event Action<IEnumerable<IRaceInfo>> PinClicked;
		public event Action<IEnumerable<IRaceInfo>> PinWithBetClicked;

		[SerializeField]
		private AWLocationPinManager locationPinManager;

		private void Awake()
		{
			if (this.Check("locationPinManager", locationPinManager != null, LogType.Warning))
			{
				locationPinManager.PinClicked += OnPinClicked;
				locationPinManager.PinWithBetClicked += OnPinWithBetClicked;
			}
		}

		private void OnDestroy()
		{
			if (locationPinManager != null)
			{
				locationPinManager.PinClicked -= OnPinClicked;
				locationPinManager.PinWithBetClicked -= OnPinWithBetClicked;
			}
		}

		public void Show()
		{
			gameObject.SetActive(true);
			if (locationPinManager != null)
			{
				locationPinManager.Show();
			}
		}

		private void OnPinClicked(IEnumerable<IRaceInfo> races)
		{
			EventSender.SendEvent(PinClicked, races);
		}

		private void OnPinWithBetClicked(IEnumerable<IRaceInfo> races)
		{
			EventSender.SendEvent(PinWithBetClicked, races);
		}
	}
}
