/*
 * Opens a URL through Application.OpenURL when executed, logging it in debug mode. On every
 * platform, the URL is the Android link when that is set and the plain link otherwise. Open can
 * also be called statically with any URL.
 */
using UnityEngine;
using UnityLibrary.Extensions;

namespace UnityLibrary.Additions
{
	public class LinkCommand : MonoCommand
	{
		[SerializeField]
		private string link;
		
		[SerializeField]
		private string androidLink;

		[SerializeField]
		private string iOSLink;

		[SerializeField]
		private string fbLink;

		private void Awake()
		{
			this.Check("link", !string.IsNullOrEmpty(GetUrl()));
		}

		public override void Execute()
		{
			OpenURL();
		}

		static public void Open(string url)
		{
			if (DebugManager.IsDebugMode)
				Debug.LogFormat("LinkCommand opens URL '{0}'", url);
			Application.OpenURL(url);
		}

		private void OpenURL()
		{
			var url = GetUrl();
			Open(url);
		}
        
        private string GetUrl()
		{
		    var url = link;
			
            if (!string.IsNullOrEmpty(androidLink))
			    url = androidLink;

		    return url;
		}
	}
}
