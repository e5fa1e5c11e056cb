// Stand-in for the Facebook SDK (service not available here): a local sign-in given by settings, kept on the device as
// the SDK keeps its token; the people of friends.json are each other's friends; Graph answers built from them.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Json = global::MiniJSON.Json;

namespace Facebook.Unity
{
	public enum HttpMethod { GET }

	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public interface IResult
	{
		string Error { get; }
		bool Cancelled { get; }
		string RawResult { get; }
	}

	public interface ILoginResult : IResult { }

	public interface IShareResult : IResult { }

	public interface IGraphResult : IResult
	{
		Texture2D Texture { get; }
	}

	class Result : ILoginResult, IShareResult, IGraphResult
	{
		public string Error { get; set; }
		public bool Cancelled { get; set; }
		public string RawResult { get; set; }
		public Texture2D Texture { get; set; }
	}

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }
		public string UserId { get; internal set; }
	}

	public static class FB
	{
		// The local user that a login signs in (named as in friends.json); an empty id makes logins come back cancelled.
		public static string LocalUserId = "100000000000001";
		// A JSON list of {"id", "name"}; null: stubs/Facebook/friends.json found upward from the
		// working folder or the program's folder.
		public static string FriendsFile;

		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;
		static string TokenFile => Path.Combine(Application.persistentDataPath, "facebook-token.txt");

		public static void Init(Action onInitComplete)
		{
			IsInitialized = true;
			if (File.Exists(TokenFile)) AccessToken.CurrentAccessToken = new AccessToken { UserId = File.ReadAllText(TokenFile) };
			onInitComplete?.Invoke();
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			var r = new Result { Cancelled = string.IsNullOrEmpty(LocalUserId) };
			if (!r.Cancelled)
			{
				AccessToken.CurrentAccessToken = new AccessToken { UserId = LocalUserId };
				File.WriteAllText(TokenFile, LocalUserId);
				r.RawResult = Json.Serialize(new Dictionary<string, object> { { "user_id", LocalUserId }, { "granted_permissions", new List<string>(permissions) } });
			}
			callback?.Invoke(r);
		}

		public static void LogOut() { AccessToken.CurrentAccessToken = null; File.Delete(TokenFile); }

		static List<object> People() => (List<object>)Json.Deserialize(File.ReadAllText(FriendsFile ?? FindFriendsFile()));
		static string Id(object person) => (string)((Dictionary<string, object>)person)["id"];

		// Answers "me", "me/friends" and "<id>/picture" (a blank texture) for the signed-in user.
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
		{
			string path = query.Replace("https://graph.facebook.com/", "").TrimStart('/').Split('?')[0];
			var r = new Result();
			if (!IsLoggedIn)
				r.Error = "An active access token must be used to query information about the current user.";
			else if (path == "me")
				r.RawResult = Json.Serialize(People().Find(p => Id(p) == AccessToken.CurrentAccessToken.UserId)
					?? new Dictionary<string, object> { { "id", AccessToken.CurrentAccessToken.UserId }, { "name", AccessToken.CurrentAccessToken.UserId } });
			else if (path == "me/friends")
			{
				var friends = People().FindAll(p => Id(p) != AccessToken.CurrentAccessToken.UserId);
				r.RawResult = Json.Serialize(new Dictionary<string, object> { { "data", friends }, { "summary", new Dictionary<string, object> { { "total_count", friends.Count } } } });
			}
			else if (path.EndsWith("/picture"))
			{
				r.RawResult = string.Empty;
				r.Texture = new Texture2D(128, 128);
			}
			else
				r.Error = "Unknown path components: /" + path;
			callback?.Invoke(r);
		}

		public static void ShareLink(Uri contentURL, string contentTitle, string contentDescription, Uri photoURL, FacebookDelegate<IShareResult> callback)
		{
			Console.WriteLine("FB.ShareLink: " + contentURL);
			callback?.Invoke(new Result { RawResult = Json.Serialize(new Dictionary<string, object> { { "shared", contentURL.ToString() } }) });
		}

		static string FindFriendsFile()
		{
			foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
				for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
				{
					string f = Path.Combine(dir.FullName, "stubs", "Facebook", "friends.json");
					if (File.Exists(f)) return f;
				}
			throw new FileNotFoundException("stubs/Facebook/friends.json");
		}
	}
}
