using System;
using System.Collections.Generic;

namespace UnityLibrary.SocialService
{
	/// <summary>
	/// A user with scores; Changed carries the user id.
	/// </summary>
	public interface IUser
	{
		string UserId { get; }
		IDictionary<string, string> Scores { get; }
		event Action<string> Changed;

		/// <summary>
		/// The named score as a whole number; ok is false when it is missing or not a number.
		/// </summary>
		long GetIntScore(string name, out bool ok);
	}

	/// <summary>
	/// A user of the social network, with profile name and picture.
	/// </summary>
	public interface ISocialUser : IUser
	{
		string Name { get; }
		string IconUrl { get; }
	}
}
