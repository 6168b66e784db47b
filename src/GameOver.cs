using UnityEngine;

/// <summary>
/// Shows the game-over picture for the current language once the static flag is raised.
/// </summary>
[System.Serializable]
public class GameOver : MonoBehaviour {

	public UnityEngine.UI.RawImage rawImage;
	public Texture2D[] gameOverImgs;
	public static bool showGameOver;

	// Use this for initialization
	void Start () {
        // The static flag is reset here because it keeps its value across scene loads.
        showGameOver = false;
		rawImage.enabled = false;
	}
	
	// Update is called once per frame
	void Update () {
		if (showGameOver) {
            // gameOverImgs needs one entry per language index in UISettings.defaultLanguage.
            rawImage.texture = gameOverImgs[UISettings.defaultLanguage];
			rawImage.enabled = true;
		}
	}
}
