// Stand-in for UnityEngine's Social and UnityEngine.SocialPlatforms (no sign-in service here): the local platform signs in
// the user that the settings Social.LocalUserId / LocalUserName name; without an id, sign-in fails.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		string id { get; }
		string userName { get; }
		bool authenticated { get; }
		void Authenticate(Action<bool, string> callback);
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void ShowAchievementsUI();
	}

	class LocalPlatform : ISocialPlatform, ILocalUser
	{
		public string id { get; private set; } = "";
		public string userName { get; private set; } = "";
		public bool authenticated { get; private set; }
		public ILocalUser localUser => this;

		public void Authenticate(Action<bool, string> callback)
		{
			authenticated = !string.IsNullOrEmpty(Social.LocalUserId);
			if (authenticated) { id = Social.LocalUserId; userName = Social.LocalUserName ?? ""; }
			callback(authenticated, authenticated ? null : "No local user is set.");
		}
		public void ShowAchievementsUI() => Debug.Log("Social: achievements UI shown");
	}
}

namespace UnityEngine
{
	public static class Social
	{
		// Settings: the signed-in user's id and name (set by the host or a test).
		public static string LocalUserId, LocalUserName;
		public static ISocialPlatform Active { get; set; } = new LocalPlatform();
		public static ILocalUser localUser => Active.localUser;
		public static void ShowAchievementsUI() => Active.ShowAchievementsUI();
	}
}
