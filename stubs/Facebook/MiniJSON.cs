// Stand-in for the Facebook SDK's copy of MiniJSON (package not available here): hands on to the MiniJSON stand-in.
namespace Facebook.MiniJSON
{
	public static class Json
	{
		public static object Deserialize(string json) => global::MiniJSON.Json.Deserialize(json);
	}
}
