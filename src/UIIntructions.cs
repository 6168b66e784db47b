/*
 * Fills textInstructions once at Start from localized strings: the VR part first, then one part
 * chosen by UISettings.selectedGame, then a closing part, each separated by a blank line.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIIntructions : MonoBehaviour 
{	
	public Text textInstructions;
	public GameObject scrollBar;
	string instructions;
	bool mobile = false;
	
	void Start() 
	{
		if(Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
		{
			mobile = true;
		}

		initializeInterfaz();
	}
	
	void initializeInterfaz()
	{
		instructions =  LanguageManager.GetText("Instructions1VR");
		
		// Games 0 to 5 map to Instructions2 to Instructions7, so selectedGame 3 appends
		// Instructions5. Any other value appends nothing, leaving only the first and closing
		// parts.
		if(UISettings.selectedGame == 0)
		{
			instructions = instructions + "\n\n" +  LanguageManager.GetText("Instructions2");
		}
		
		if(UISettings.selectedGame == 1)
		{
			instructions = instructions + "\n\n" +  LanguageManager.GetText("Instructions3");
		}
		
		if(UISettings.selectedGame == 2)
		{
			instructions = instructions + "\n\n" +  LanguageManager.GetText("Instructions4");
		}
		
		if(UISettings.selectedGame == 3)
		{
			instructions = instructions + "\n\n" +  LanguageManager.GetText("Instructions5");
		}
		
		if(UISettings.selectedGame == 4)
		{
			instructions = instructions + "\n\n" +  LanguageManager.GetText("Instructions6");
		}
		
		if(UISettings.selectedGame == 5)
		{
			instructions = instructions + "\n\n" +  LanguageManager.GetText("Instructions7");
		}
		
		textInstructions.text = instructions + "\n\n" +  LanguageManager.GetText("Instructions8");
	}
}
