using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The Settings, Instructions and About scenes as the editor holds them. Toggles, buttons and
/// sliders call the scripts' handlers as their UI events would; labels hold the English texts
/// the scenes were saved with until the scripts rewrite them.
/// </summary>
public static partial class Scenes
{
	/// <summary>The language buttons' labels, each in its own language, in UISettings' order.</summary>
	static readonly string[] LanguageLabels = { "English", "Français", "Deutsch", "Italiano", "Português", "Español", "Русский", "日本語", "中文", "한국어", "العربية", "हिन्दी" };

	// ---- Settings ----

	static void BuildSettings()
	{
		Light light = Obj("Directional Light").AddComponent<Light>();
		light.transform.rotation = Quaternion.Euler(50, -30, 0);

		GameObject canvas = Obj("Settings Canvas");
		canvas.AddComponent<Canvas>();
		UISettings settings = canvas.AddComponent<UISettings>();
		settings.mainLight = light;

		settings.textGames = Label("Games", canvas.transform, "Games");
		Transform games = Obj("Game Toggles", canvas.transform).transform;
		ToggleGroup gameGroup = games.gameObject.AddComponent<ToggleGroup>();
		settings.buttonSubGame = new GameObject[Variants.Length];
		for (int i = 0; i < Variants.Length; i++)
		{
			int game = i;
			settings.buttonSubGame[i] = Toggle(Variants[i], games, () => settings.OnClickbuttonSubGame(game));
			settings.buttonSubGame[i].GetComponent<Toggle>().group = gameGroup;
		}

		Transform options = Obj("Options", canvas.transform).transform;
		settings.optionFasterRender = Option("Faster Render", options, settings.OnClickOptionFasterRender);
		settings.optionAutoPlay = Option("Auto Play", options, settings.OnClickOptionAutoPlay);
		settings.optionShowTable = Option("Show Table", options, settings.OnClickOptionShowTable);
		settings.optionSingleCard = Option("Single Card", options, settings.OnClickOptionSingleCard);
		settings.spacerSingleCard = Obj("Spacer Single Card", options);
		settings.optionTwoSuits = Option("Two Suits", options, settings.OnClickOptionTwoSuits);
		settings.optionFinishable = Option("Finishable", options, settings.OnClickOptionFinishable);
		settings.optionMobileCardset = Option("Mobile Cardset", options, settings.OnClickOptionMobileCardset);

		settings.textSoundsVolume = Label("Sounds Volume Text", canvas.transform, "Sounds Volume");
		settings.slideSoundsVolume = VolumeSlider<XRDebugSlider>("Sounds Volume", canvas.transform, settings.OnChangeValueSlideSoundsVolume);
		settings.textMusicVolume = Label("Music Volume Text", canvas.transform, "Music Volume");
		settings.SlideMusicVolume = VolumeSlider<Slider>("Music Volume", canvas.transform, settings.OnChangeValueSlideMusicVolume);

		settings.buttonCardsTable = Button("Cards & Table", canvas.transform, settings.OnClickButtonCardsTable);
		settings.buttonDownload = Button("Download", canvas.transform, settings.OnClickButtonDownload);

		Transform languages = Obj("Languages", canvas.transform).transform;
		ToggleGroup langGroup = languages.gameObject.AddComponent<ToggleGroup>();
		GameObject[] langButtons = new GameObject[LanguageManager.langNames.Length];
		for (int i = 0; i < langButtons.Length; i++)
		{
			int lang = i;
			langButtons[i] = Toggle(LanguageManager.langNames[i], languages, () => settings.OnClickButtonLanguage(lang));
			langButtons[i].GetComponent<Toggle>().group = langGroup;
			langButtons[i].GetComponentInChildren<Text>().text = LanguageLabels[i];
		}
		settings.buttonEnglish = langButtons[0];
		settings.buttonFrench = langButtons[1];
		settings.buttonGerman = langButtons[2];
		settings.buttonItalian = langButtons[3];
		settings.buttonPortuguese = langButtons[4];
		settings.buttonSpanish = langButtons[5];
		settings.buttonRussian = langButtons[6];
		settings.buttonJapanese = langButtons[7];
		settings.buttonChinese = langButtons[8];
		settings.buttonKorean = langButtons[9];
		settings.buttonArabic = langButtons[10];
		settings.buttonHindi = langButtons[11];

		BuildCardSetSelector(light);
		UINavigation nav = BuildMenu("Settings");
		ChangeFonts(canvas, nav.gameObject);
	}

	/// <summary>
	/// An option toggle holding its own label: UpdateInterface relabels options it has just hidden,
	/// and GetComponentInChildren finds a text on an inactive object only on the object itself.
	/// </summary>
	static GameObject Option(string name, Transform parent, Action onChange)
	{
		GameObject g = Obj(name, parent);
		g.AddComponent<RectTransform>();
		g.AddComponent<Toggle>().onValueChanged.AddListener(on => onChange());
		g.AddComponent<Text>().text = name;
		return g;
	}

	/// <summary>A volume slider: a world-space canvas needs ForceSliderDrag to follow the pointer ray.</summary>
	static GameObject VolumeSlider<T>(string name, Transform parent, Action onChange) where T : Slider
	{
		GameObject g = Obj(name, parent);
		g.AddComponent<RectTransform>().sizeDelta = new Vector2(200, 20);
		g.AddComponent<T>().onValueChanged.AddListener(v => onChange());
		g.AddComponent<ForceSliderDrag>();
		return g;
	}

	/// <summary>The turntable showing the chosen card set (desktop or mobile) on its table.</summary>
	static void BuildCardSetSelector(Light light)
	{
		GameObject turntable = Obj("Card Set Selector");
		turntable.transform.position = new Vector3(0, -3, 10);
		CardSetSelector selector = turntable.AddComponent<CardSetSelector>();
		selector.rotSpeed = 20;
		selector.sceneLight = light;
		GameObject Show(string name, string material)
		{
			GameObject g = Obj(name, turntable.transform, false);
			g.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material(material) };
			return g;
		}
		selector.cards = Enumerable.Range(1, 6).Select(k => Show("Cards " + k, "Set" + k + " Face 1")).ToArray();
		selector.cardsMobile = Enumerable.Range(1, 6).Select(k => Show("Cards Mobile " + k, "Mobile Set" + k + " Face 1")).ToArray();
		selector.tables = Enumerable.Range(1, 6).Select(k => Show("Table " + k, "Table " + k)).ToArray();
		selector.tablesMobile = Enumerable.Range(1, 6).Select(k => Show("Table Mobile " + k, "Table Mobile " + k)).ToArray();
	}

	/// <summary>ChangeFont on every text, with the fonts that draw Arabic and Hindi.</summary>
	static void ChangeFonts(params GameObject[] roots)
	{
		Font arabic = new Font("Arabic Font"), hindi = new Font("Hindi Font");
		foreach (Text t in roots.SelectMany(r => r.GetComponentsInChildren<Text>(true)))
		{
			ChangeFont change = t.gameObject.AddComponent<ChangeFont>();
			change.arabicFont = arabic;
			change.hindiFont = hindi;
		}
	}

	// ---- Instructions ----

	static void BuildInstructions()
	{
		GameObject canvas = Obj("Instructions Canvas");
		canvas.AddComponent<Canvas>();
		UIIntructions ui = canvas.AddComponent<UIIntructions>();
		ui.textInstructions = Label("Instructions Text", canvas.transform);
		ui.scrollBar = Obj("Scrollbar", canvas.transform);
		ui.scrollBar.AddComponent<Scrollbar>();
		UINavigation nav = BuildMenu("Instructions");
		ChangeFonts(canvas, nav.gameObject);
	}

	// ---- About ----

	/// <summary>
	/// The dialog is saved shown; its Close button hides it (HideMe) and the menu's About button,
	/// pressed again in this scene, shows it (ShowMe). Nothing in the scripts sets its texts now
	/// that UIAbout is static state, so they stay as saved.
	/// </summary>
	static void BuildAbout()
	{
		GameObject canvas = Obj("About Canvas");
		canvas.AddComponent<Canvas>();
		GameObject dialogObject = Obj("About Dialog", canvas.transform);
		DialogAbout dialog = dialogObject.AddComponent<DialogAbout>();
		dialog.title = Label("Title", dialogObject.transform, "Solitaire VR");
		dialog.message = Label("Message", dialogObject.transform);
		Button("Close", dialogObject.transform, dialog.HideMe).GetComponentInChildren<Text>().text = "Close";
		UINavigation nav = BuildMenu("About");
		nav.buttonAbout.GetComponent<Toggle>().onValueChanged.AddListener(on => dialog.ShowMe());
		ChangeFonts(canvas, nav.gameObject);
	}
}
