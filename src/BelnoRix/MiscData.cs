/*
 * Holds data supplied by the server and exposes it through IMiscData: a server clock estimate, the
 * welcome, social-login and like bonuses, the last jackpot event key, the popular race keys and a
 * stream id. Load reads everything into temporaries and assigns them only inside a success handler
 * registered with the serializer, which then raises Changed. Save writes the current values back.
 * Server time is kept as a reference instant plus the Time.realtimeSinceStartup value when it was
 * set, so UtcNow keeps advancing between updates. A debug GUI panel lists the current values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelnoRix.Networking;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Debuging;
using UnityLibrary.Network;
using UnityLibrary.Serialization;

namespace BelnoRix
{
	public class MiscData : IDataSerializable, IMiscData, IReadDataSerializable, IDateTimeProvider, IGuiDebug
	{
		/// <summary>
		/// The real time since startup at which serverUtc was recorded; UtcNow adds the seconds
		/// elapsed since then.
		/// </summary>
		float serverUtcUpdateTime;
		DateTime serverUtc = DateTime.UtcNow;
		long welcomeBonus;
		long socialLoginBonus;
		long likeBonus;
		SportEventKey lastJackpotEventKey;
		List<ISportEventKey> popularRacesIds = new List<ISportEventKey>();
		/// <summary>
		/// "-1" is the value used when no stream id is known, and Load also maps an empty id to it.
		/// </summary>
		string streamUrlId = "-1";

		bool isServerUtcInitialized;
		const int MaxServerUtcDelay = 20; // seconds


		public MiscData()
		{
			// Seeds the clock from the device with initialization set to true. This leaves
			// isServerUtcInitialized false, so the first loaded server time is accepted whatever
			// its value.
			UpdateServerUtc(DateTime.UtcNow, Time.realtimeSinceStartup, true);
		}

		// -----------------------------
		// Properties
		// -----------------------------

		public event Action Changed;

		public DateTime UtcNow
		{
			get { return serverUtc.AddSeconds(Time.realtimeSinceStartup - serverUtcUpdateTime); }
		}

		long IMiscData.WelcomeBonus
		{
			get { return welcomeBonus; }
		}

		long IMiscData.SocialLoginBonus
		{
			get { return socialLoginBonus; }
		}

		long IMiscData.LikeBonus
		{
			get { return likeBonus; }
		}

		ISportEventKey IMiscData.LastJackpotEventKey
		{
			get { return lastJackpotEventKey; }
		}

		IEnumerable<ISportEventKey> IMiscData.PopularRacesIds
		{
			get { return popularRacesIds; }
		}

		string IMiscData.StreamUrlId
		{
			get { return streamUrlId; }
		}

		/// <summary>
		/// A new server time replaces the estimate when it is ahead of it, when no server time has
		/// been accepted yet, or when it lags the estimate by more than MaxServerUtcDelay seconds.
		/// Smaller lags are ignored, so the clock does not step back slightly. Example: with the
		/// estimate at 12:00:30, a time of 12:00:25 is 5 s behind and is dropped, while 12:00:05 is
		/// 25 s behind and is taken.
		/// </summary>
		void UpdateServerUtc(DateTime utc, float realtimeSinceStartup, bool initialization)
		{
			if (utc > UtcNow || !isServerUtcInitialized || (UtcNow - utc).TotalSeconds > MaxServerUtcDelay)
			{
				serverUtc = utc;
				serverUtcUpdateTime = realtimeSinceStartup;
				isServerUtcInitialized = !initialization;
			}
		}

		// -----------------------------
		// SERIALIZATION
		// -----------------------------

		bool IDataSerializable.IsArray
		{
			get { return false; }
		}

		const string SerializationName = "MiscData";
		const string ServerDateName = "serverDate";
		const string ServerTimeName = "serverTime";
		const string WelcomeBonusName = "welcomeBonus";
		const string LastJackpotEventKeyName = "lastJackpotEvent";
		const string SocialLoginBonusName = "socialLoginBonus";
		const string LikeBonusName = "likeBonus";
		const string PopularRacesName = "popularEvents";
		const string StreamUrlIdName = "tvId";

		bool IDataSerializable.Save(IDataSerializer serializer)
		{
			return serializer.Save(SerializationName, s =>
			{
				int serverDate, serverTime;
				// The timestamp is split into a date int and a time int. The bool returned by that
				// split seeds result, which is then passed by ref through every write.
				bool result = DataSerializableHelper.DateTimeToMSecIntPair(UtcNow, out serverDate, out serverTime);

				serializer.WriteToSerializer(ServerDateName, serverDate, ref result);
				serializer.WriteToSerializer(ServerTimeName, serverTime, ref result);
				serializer.WriteToSerializer(WelcomeBonusName, welcomeBonus, ref result);
				serializer.WriteToSerializer(LastJackpotEventKeyName, lastJackpotEventKey, ref result);
				serializer.WriteToSerializer(SocialLoginBonusName, socialLoginBonus, ref result);
				serializer.WriteToSerializer(LikeBonusName, likeBonus, ref result);
				serializer.WriteToSerializer(PopularRacesName, popularRacesIds, ref result);

				return result;
			});
		}

		bool IReadDataSerializable.Load(IReadDataSerializer serializer)
		{
			return serializer.Load(SerializationName, s =>
			{
				bool result = true;
				float temp_serverUtcUpdateTime = 0f;

				// Date and time are read first. Each later optional key is read only while result
				// is still true and the key exists; otherwise it defaults to 0 or null.
				string serverDate = serializer.ReadStringFromSerializer(ServerDateName, ref result, true);
				string serverTime = serializer.ReadStringFromSerializer(ServerTimeName, ref result, true);
				long temp_socialLoginBonus = result && serializer.ContainsKey(SocialLoginBonusName) ? serializer.ReadLongFromSerializer(SocialLoginBonusName, ref result) : 0L;
				SportEventKeyDTO temp_lastJackpotEventKeyDTO = result && serializer.ContainsKey(LastJackpotEventKeyName) ? serializer.ReadFromSerializer<SportEventKeyDTO>(LastJackpotEventKeyName, ref result, true) : null;
				long temp_welcomeBonus = result && serializer.ContainsKey(WelcomeBonusName) ? serializer.ReadLongFromSerializer(WelcomeBonusName, ref result) : 0L;
				long temp_likeBonus = result && serializer.ContainsKey(LikeBonusName) ? serializer.ReadLongFromSerializer(LikeBonusName, ref result) : 0L;
				DateTime temp_serverDateTime = DateTime.UtcNow;
				// The date and time pair is converted only if all reads so far succeeded, and a
				// failed conversion fails the whole load.
				if (result && !DataSerializableHelper.StringMSecPairToDateTime(serverDate, serverTime, out temp_serverDateTime))
				{
					result = false;
				}
				bool hasPopular = serializer.ContainsKey(PopularRacesName);
				// Popular races are read whenever the key is present, regardless of earlier
				// failures.
				PopularRacesResponseDTO[] temp_popularRacesIds = hasPopular ? serializer.ReadFromSerializer<PopularRacesResponseDTO[]>(PopularRacesName, ref result) : null;
				string temp_streamUrlId = null;
				if (result && serializer.ContainsKey(StreamUrlIdName))
				{
					temp_streamUrlId = serializer.ReadFromSerializer<string>(StreamUrlIdName, ref result, true);
					if (string.IsNullOrEmpty(temp_streamUrlId))
					{
						temp_streamUrlId = "-1";
					}
				}

				if (result)
				{
					// Nothing is assigned while reading. Fields change only when the handler given
					// to AddTrSuccessHandler runs, and result becomes whatever registering that
					// handler returns.
					result = serializer.AddTrSuccessHandler(() =>
					{
						// The realtime anchor is taken when the handler runs, which is the same
						// moment the server time is applied.
						temp_serverUtcUpdateTime = Time.realtimeSinceStartup;
						UpdateServerUtc(temp_serverDateTime, temp_serverUtcUpdateTime, false);
						welcomeBonus = temp_welcomeBonus;
						lastJackpotEventKey = temp_lastJackpotEventKeyDTO != null ? new SportEventKey(temp_lastJackpotEventKeyDTO) : null;
						socialLoginBonus = temp_socialLoginBonus;
						likeBonus = temp_likeBonus;
						if (hasPopular && temp_popularRacesIds != null)
						{
							// The existing list is replaced only when at least one entry carries
							// events; otherwise the previous popular races stay.
							if (temp_popularRacesIds.Any(l =>l.events != null))
							{
								popularRacesIds.Clear();
								foreach (var item in temp_popularRacesIds)
								{
									// Entries whose type is not defined, or is Undefined, are dropped.
									if (Enum.IsDefined(typeof (SportEventType), (int) item.type) && (SportEventType)item.type != SportEventType.Undefined)
									{
										popularRacesIds.AddRange(item.events.Select(e => new SportEventKey(e)).Cast<ISportEventKey>());
									}
								}
							}
						}
						// A missing stream id key leaves the previous id in place.
						if (temp_streamUrlId != null)
						{
							streamUrlId = temp_streamUrlId;
						}

						EventSender.SendEvent(Changed);
					});
				}

				return result;
			});
		}

		// -----------------------------
		// GUI
		// -----------------------------

		Vector2 guiSizeHint = new Vector2(300f, 20f);
		Vector2 scrollVector = Vector2.zero;
		Vector2 viewportSize = Vector2.zero;

		Vector2 IGuiDebug.GuiSizeHint
		{
			get { return guiSizeHint; }
		}

		void IGuiDebug.UpdateGui(Rect viewport)
		{
			viewportSize = viewport.size;
			GUI.Box(viewport, SerializationName);
			GuiWindowFunction(viewport);
		}

		// Make the contents of the window
		void GuiWindowFunction(Rect viewport)
		{
			Rect scrollViewArea = new Rect();

			var guiContent = new GUIContent();
			guiContent.text += string.Format("dt = {0:0.000}", (DateTime.UtcNow - UtcNow).TotalSeconds) + Environment.NewLine;
			guiContent.text += string.Format("utc = {0}", UtcNow.ToString("yyyy/MM/dd HH:mm:ss:fff")) + Environment.NewLine;
			guiContent.text += string.Format("welcomeBonus = {0}", welcomeBonus) + Environment.NewLine;
			guiContent.text += string.Format("socialLoginBonus = {0}", socialLoginBonus) + Environment.NewLine;
			guiContent.text += string.Format("likeBonus = {0}", likeBonus) + Environment.NewLine;
			guiContent.text += string.Format("lastJackpotEventKey = '{0}'", lastJackpotEventKey != null ? lastJackpotEventKey.ToString() : "---") + Environment.NewLine;
			guiContent.text += string.Format("streamUrlId(TEMP) = '{0}'", streamUrlId) + Environment.NewLine; 
			var sb = string.Empty;
			for (int i = 0; i < popularRacesIds.Count; i++)
			{
				sb += string.Format(i > 0 ? ", '{0}'" : "'{0}'", popularRacesIds[i]);
			}
			guiContent.text += string.Format("popularReces[{0}] = {1}", popularRacesIds.Count, string.Format("[{0}]", sb)) + Environment.NewLine;


			// The measured text size sets the scroll content size and the size hint, with a floor
			// of 200 wide and 300 tall. Because scrollViewArea starts empty, its size ends up
			// equal to the text size.
			int w = Mathf.CeilToInt(GUI.skin.label.CalcSize(guiContent).x);
			int h = Mathf.CeilToInt(GUI.skin.label.CalcSize(guiContent).y);

			scrollViewArea.width = Mathf.Max(scrollViewArea.width, w);
			scrollViewArea.height += Mathf.Max(scrollViewArea.height, h);

			guiSizeHint.x = Mathf.Max(200f, scrollViewArea.width);
			guiSizeHint.y = Mathf.Max(300f, scrollViewArea.height);

			// The scroll view starts 20 pixels below the top of the viewport, leaving room for the
			// box title drawn in UpdateGui.
			scrollVector = GUI.BeginScrollView(new Rect(viewport.x, viewport.y + 20f, viewportSize.x, viewportSize.y - 20f), scrollVector, scrollViewArea);

			// Label alignment is changed on the shared skin, so the previous value is restored
			// after drawing.
			var alignment = GUI.skin.label.alignment;
			GUI.skin.label.alignment = TextAnchor.UpperLeft;

			var pos = 0f;
			GUI.Label(new Rect(0f, pos, w, h), guiContent.text);

			GUI.skin.label.alignment = alignment;

			GUI.EndScrollView();
		}
	}
}
