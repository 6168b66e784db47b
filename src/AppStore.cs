/// <summary>
/// Where this build is sold; PlayIntroSound picks the licence checks by it, and any other store
/// goes through in-app billing (UIAbout.unibill).
/// </summary>
public enum AppStore {
	Web,
	Oculus,
	MacAppStore,
	Steam,
	Unlocked
}
