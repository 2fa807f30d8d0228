// Stands in for Facebook.MiniJSON (the JSON helper that ships with the Facebook SDK for Unity).
// The game only names the namespace in a using line (FriendsPage.cs) and calls nothing in it; the
// empty class is here because a namespace with no type in it is not seen from another assembly.
namespace Facebook.MiniJSON {

	public static class Json {
	}
}
