/*
 * Shows one social user's name and icon in NGUI widgets, with defaults read in Awake from the
 * widgets as authored. Show subscribes to the user's Changed event so that later changes redraw
 * the view, and Hide and OnDestroy unsubscribe. UpdateView is the redraw path. It does nothing
 * while the object is inactive, converts the name for right-to-left display, and loads the icon
 * asynchronously, dropping results for a URL the user no longer has.
 */
using System;
using UnityEngine;

using UnityLibrary;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;
using UnityLibrary.Helpers.NGUI;
using UnityLibrary.SocialService;

namespace BelnoRix.Gui
{
	public class SocialUserView : MonoBehaviour
	{
		[SerializeField]
		private UITexture userIcon = null;

		[SerializeField]
		private UILabel nameLabel = null;

		[SerializeField]
		private GameObject content = null;
		
		[SerializeField]
		private GameObject mineMark = null;
		
		private Texture defauUserltIcon;
		private string defaultNameValue;
		private string lastIconUrl = string.Empty;
		
		protected ISocialUser user;
		/// <summary>
		/// Compared with user.UserId; mineMark is shown only when they match.
		/// </summary>
		private string myId = "-1";

		private UIWidget widget;
		
		/// <summary>
		/// Setting this to true hides content; assigning the current value again does nothing.
		/// </summary>
		public bool IsClipped
		{
			get { return clipped; }
			set
			{
				if (clipped == value)
					return;
				
				clipped = value;

				if (content != null)
					content.SetActive(!clipped);
			}
		}

		private bool clipped = false;

		public Vector2 BoundsSize
		{
			get
			{
				if (widget == null)
					return Vector3.zero;
				return widget.localSize;
			}
		}

		protected virtual void Awake()
		{
			defauUserltIcon = this.Check("userIcon", userIcon != null) ? userIcon.mainTexture : null;
			defaultNameValue = this.Check("nameLabel", nameLabel != null) ? nameLabel.text : string.Empty;
			if (this.Check("content", content != null))
				content.SetActive(true);

			widget = GetComponent<UIWidget>();
			this.Check("UIWidget Component", widget != null);
		}
		
		/// <summary>
		/// Moves the Changed subscription from the old user to the new one, and does not subscribe
		/// twice when called again with the same user. Null clears the user, leaving the default
		/// name and icon.
		/// </summary>
		public void Show(ISocialUser user, string myId)
		{
			gameObject.SetActive(true);
			if (user == null && this.user != null)
			{
				this.user.Changed -= OnUserChanged;
				this.user = user;
			}
			else if (user != null && this.user != user)
			{
				if (this.user != null)
					this.user.Changed -= OnUserChanged;
				
				this.user = user;
				this.user.Changed += OnUserChanged;
			}
			else
				this.user = user;

			this.myId = myId;
			
			UpdateView();
		}
		
		/// <summary>
		/// Calls UpdateUserIcon(null) before clearing user; a null texture always produces the
		/// default icon.
		/// </summary>
		public virtual void Hide()
		{
			gameObject.SetActive(false);
			UpdateUserIcon(null);
			if (user != null)
				user.Changed -= OnUserChanged;
			user = null;
		}
		
		protected virtual void OnDestroy()
		{
			if (user != null)
				user.Changed -= OnUserChanged;
			user = null;
		}
		
		private void OnUserChanged(string id)
		{
			UpdateView();
		}
		
		private void UpdateUserIcon(Texture2D texture)
		{
			userIcon.SetTexture(user != null && texture != null ? texture : defauUserltIcon);
		}

		protected virtual void UpdateView()
		{
			if (!gameObject.activeSelf)
				return;
			
			if (nameLabel != null)
			{
				var new_string = user != null ? RTLService.RTL.Convert(user.Name, RTLService.RTL.NumberFormat.English) : defaultNameValue;
				nameLabel.SetLabel(new_string);
			}

			if (user == null)
			{
				UpdateUserIcon(null);
			}
			else
			{
				// A changed URL resets the view to the default icon first, so the previous user's
				// icon is not shown during the download.
				if (lastIconUrl != user.IconUrl)
					UpdateUserIcon(null);
				
				lastIconUrl = user.IconUrl;

				// The URL is captured so that a download finishing after the user or URL has
				// changed does not overwrite the newer icon.
				var url = user.IconUrl;
				UnityLibrary.Network.WWWLoader<Texture2D>.LoadFromBufferOrDownload(user.IconUrl, t =>
				{
					if (user != null && url == user.IconUrl)
						UpdateUserIcon(t);
				});
			}

			GameObjectHelper.SetActive(mineMark, user != null && user.UserId == myId);
		}
	}
}
