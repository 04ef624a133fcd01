// The game's own misc server data interface (missing from the sources); MiscData implements it.
using System;
using System.Collections.Generic;
using UnityLibrary.Debuging;

namespace BelnoRix
{
	public interface IMiscData : IGuiDebug
	{
		event Action Changed;
		long WelcomeBonus { get; }
		long SocialLoginBonus { get; }
		long LikeBonus { get; }
		ISportEventKey LastJackpotEventKey { get; }
		IEnumerable<ISportEventKey> PopularRacesIds { get; }
		string StreamUrlId { get; }
	}
}
