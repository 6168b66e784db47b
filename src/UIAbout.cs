/// <summary>
/// Licence state shared by every scene: the store the build was made for, whether the full game
/// is unlocked, the pay-per-play coins, and the addresses of the licence servers.
/// </summary>
public class UIAbout {

	public static AppStore appStore;
	public static bool unibill;
	public static bool unlocked = false;
	public static int koins = 0;
	public static bool coincharged = false;
	public static string expiration = "";
	public static string messageString = "";

	// Subscription, pay-per-play balance, pay-per-play charge and full-version key servers.
	public static string thesaddress = "https://www.gamemaker.example/Solitaire/subscription.php";
	public static string thepaddress = "https://www.gamemaker.example/Solitaire/payperplay.php";
	public static string theppaddress = "https://www.gamemaker.example/Solitaire/payperplaycharge.php";
	public static string themaddress = "https://www.gamemaker.example/Solitaire/keycheck.php";

	/// <summary>
	/// The key the maker's licence service issues for this e-mail and product. That service and
	/// its secret are not part of the game, so no key is made here: the answer is null, which no
	/// stored key equals, and every key check refuses.
	/// </summary>
	public static string generatePassword(string email, string product) {
		return null;
	}
}
