/*
 * Swaps the Text font when UISettings.defaultLanguage changes: language 10 uses arabicFont, 11
 * uses hindiFont, and any other restores the font captured in Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChangeFont : MonoBehaviour {

    public Font arabicFont;
    public Font hindiFont;
    private Text myText;
    private Font defaultFont;
    private int prevLang;

    // Use this for initialization
    void Start () {
        prevLang = UISettings.defaultLanguage;
        myText = gameObject.GetComponent<Text>();
        defaultFont = myText.font;
        UpdateFont();
    }
	
	// Update is called once per frame
	void Update () {
        if (prevLang != UISettings.defaultLanguage)
        {
            UpdateFont();
        }
        prevLang = UISettings.defaultLanguage;
    }

    void UpdateFont() {
        // Resetting first means leaving language 10 or 11 brings back the original font.
        myText.font = defaultFont;
        if (UISettings.defaultLanguage == 10) //Arabic
        {
            myText.font = arabicFont;
        }
        if (UISettings.defaultLanguage == 11) //Hindi
        {
            myText.font = hindiFont;
        }        
    }
}
