/*
 * Builds every scene of the game in code and registers each builder with Engine under its scene
 * name, so a load runs the matching Build method to create the objects, add components and fill
 * the fields the scripts read. RegisterAll must run before any scene is built: it makes the four
 * shared input action references and the six variant prefabs, and BuildGame indexes the prefab
 * array, which is null until then. The helpers Obj, Label, Control, Button and Toggle make named
 * objects. The variant and card prefabs get their script fields by name through Set, which skips
 * any name that is not a public field of that script.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine.XR.Interaction.Toolkit.Interactables;
using UnityEngine.XR.Interaction.Toolkit.Interactors;

/// <summary>
/// Unity's part of the start: builds each scene as the editor would hold it (objects, names,
/// components and inspector values the scripts read) and registers it with the stand-in
/// SceneManager. Art is blank placeholders; sounds are silent clips of a given length.
/// </summary>
public static partial class Scenes
{
	/// <summary>
	/// The order is the index BuildGame uses: variantPrefabs[0] is Klondike and [5] is Tripeak.
	/// Each name is also joined into class names such as CreateCardsSpider, so it must match those
	/// classes exactly.
	/// </summary>
	public static readonly string[] Variants = { "Klondike", "Freecell", "Spider", "Cruel", "Canfield", "Tripeak" };

	/// <summary>The controllers' triggers and buttons, shared by the rig and every card.</summary>
	public static InputActionReference LeftTrigger, RightTrigger, LeftButton, RightButton;

	/// <summary>
	/// Made once inside Engine.BuildPrefab, so every load of Game hands GameController these same
	/// six roots rather than new ones.
	/// </summary>
	static GameObject[] variantPrefabs;

	public static void RegisterAll()
	{
		LeftTrigger = new InputActionReference { name = "Left Trigger" };
		RightTrigger = new InputActionReference { name = "Right Trigger" };
		LeftButton = new InputActionReference { name = "Left Button" };
		RightButton = new InputActionReference { name = "Right Button" };
		variantPrefabs = Engine.BuildPrefab(() => Variants.Select(VariantPrefab).ToArray());
		Engine.RegisterScene("Intro", BuildIntro);
		Engine.RegisterScene("Game", BuildGame);
		Engine.RegisterScene("Settings", BuildSettings);
		Engine.RegisterScene("Instructions", BuildInstructions);
		Engine.RegisterScene("About", BuildAbout);
	}

	// ---- building blocks ----

	public static GameObject Obj(string name, Transform parent = null, bool active = true)
	{
		// worldPositionStays is false, so the child keeps a zero local position and starts at its
		// parent's origin; with no parent the object stays a root.
		GameObject g = new GameObject(name);
		if (parent != null) g.transform.SetParent(parent, false);
		g.SetActive(active);
		return g;
	}

	public static Text Label(string name, Transform parent, string text = "")
	{
		Text t = Obj(name, parent).AddComponent<Text>();
		t.text = text;
		return t;
	}

	/// <summary>A UI control with a label child, as Unity's Button and Toggle templates are.</summary>
	public static GameObject Control<T>(string name, Transform parent, string text = "") where T : Component
	{
		GameObject g = Obj(name, parent);
		g.AddComponent<RectTransform>();
		g.AddComponent<T>();
		// The label is a child named Label holding a Text, which BuildMenu reaches with
		// GetComponentInChildren<Text> to set its wording.
		Label("Label", g.transform, text);
		return g;
	}

	public static AudioClip Clip(string name, float length = 0.5f) => AudioClip.Create(name, length);

	public static GameObject Button(string name, Transform parent, Action onClick)
	{
		GameObject g = Control<Button>(name, parent);
		g.GetComponent<Button>().onClick.AddListener(() => onClick());
		return g;
	}

	public static GameObject Toggle(string name, Transform parent, Action onChange)
	{
		GameObject g = Control<Toggle>(name, parent);
		// The new on/off value is dropped, since onChange takes no argument; a handler that needs
		// the state must read it from the Toggle.
		g.GetComponent<Toggle>().onValueChanged.AddListener(on => onChange());
		return g;
	}

	// ---- Intro ----

	static void BuildIntro()
	{
		GameObject canvas = Obj("Canvas");
		canvas.AddComponent<Canvas>();
		GameObject intro = Obj("Intro");
		AudioSource sound = intro.AddComponent<AudioSource>();
		sound.clip = Clip("Intro", 5f);
		PlayIntroSound play = intro.AddComponent<PlayIntroSound>();
		play.appStore = AppStore.Web;
		play.textMessage = Label("Message", canvas.transform);
		play.buttonDownload = Button("Download", canvas.transform, play.OnClickButtonDownload);
		// Each manager is its own root of the Intro scene, and Engine.LoadScene destroys the old
		// scene's roots, so they go with the Intro unless their own scripts keep them.
		Obj("LanguageManager").AddComponent<LanguageManager>();
		Obj("Analytiks").AddComponent<Analytiks>();
		Obj("InputManager").AddComponent<InputManager>();
	}

	// ---- the menu every scene but the Intro holds ----

	static UINavigation BuildMenu(string scene)
	{
		GameObject canvas = Obj("Menu");
		canvas.AddComponent<Canvas>();
		UINavigation nav = canvas.AddComponent<UINavigation>();
		// The lambda captures scene and nav: in Game the toggle calls OnClickButtonNewGame, in
		// every other scene OnClickButtonGame, matching the "New Game" or "Game" label set below.
		nav.buttonGame = Toggle("Game", canvas.transform, () => { if (scene == "Game") nav.OnClickButtonNewGame(); else nav.OnClickButtonGame(); });
		nav.buttonSetting = Toggle("Settings", canvas.transform, nav.OnClickButtonSettings);
		nav.buttonInstructions = Toggle("Instructions", canvas.transform, nav.OnClickButtonInstructions);
		nav.buttonAbout = Toggle("About", canvas.transform, nav.OnClickButtonAbout);
		// English labels as the scene was saved; UINavigation rewrites them when the language changes.
		nav.buttonGame.GetComponentInChildren<Text>().text = scene == "Game" ? "New Game" : "Game";
		nav.buttonSetting.GetComponentInChildren<Text>().text = "Settings";
		nav.buttonInstructions.GetComponentInChildren<Text>().text = "Instructions";
		nav.buttonAbout.GetComponentInChildren<Text>().text = "About";
		nav.scrollbarVertical = Obj("Scrollbar Vertical", canvas.transform);
		nav.scrollbarVertical.AddComponent<Scrollbar>();
		nav.scrollbarHorizontal = Obj("Scrollbar Horizontal", canvas.transform);
		nav.scrollbarHorizontal.AddComponent<Scrollbar>();
		nav.tempMessage = Label("Temp Message", canvas.transform);
		return nav;
	}

	// ---- Game ----

	static readonly Vector3 TableCentre = new Vector3(20.45f, 0, 12);

	/// <summary>
	/// Each reference is made before it is stored: the light before the camera and GameController,
	/// the menu before the Undo button and GameOver placed on it, and GameController before the rig
	/// that is handed it.
	/// </summary>
	static void BuildGame()
	{
		GameObject world = Obj("World");
		world.AddComponent<AlignWorldToPlayer>();

		Light light = Obj("Spot Light").AddComponent<Light>();
		// Thirty units straight above the table centre, at (20.45, 30, 12), with its forward axis
		// turned to point down.
		light.transform.position = TableCentre + new Vector3(0, 30, 0);
		light.transform.rotation = Quaternion.LookRotation(-Vector3.up);

		Transform target = Obj("Camera Target").transform;
		target.position = TableCentre;
		GameObject cam = Obj("Main Camera");
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		cam.transform.rotation = Quaternion.Euler(60, 0, 0);
		CameraControl cc = cam.AddComponent<CameraControl>();
		cc.target = target;
		cc.sceneLight = light;

		CardSets("Cards", false);
		CardSets("CardsMobile", true);

		GameController gc = Obj("GameController").AddComponent<GameController>();
		gc.klondikepref = variantPrefabs[0];
		gc.freecellpref = variantPrefabs[1];
		gc.spiderpref = variantPrefabs[2];
		gc.cruelpref = variantPrefabs[3];
		gc.canfieldpref = variantPrefabs[4];
		gc.tripeakpref = variantPrefabs[5];
		// Six tables in each array, named from 1, so "Table 1" is Tables[0] and "Table Mobile 6"
		// is TablesMobile[5].
		gc.Tables = Enumerable.Range(0, 6).Select(i => Table("Table " + (i + 1))).ToArray();
		gc.TablesMobile = Enumerable.Range(0, 6).Select(i => Table("Table Mobile " + (i + 1))).ToArray();
		gc.thelight = light;

		UINavigation nav = BuildMenu("Game");
		gc.buttonUndo = Button("Undo", nav.transform, gc.UndoMovePR);

		GameObject over = Obj("GameOver", nav.transform);
		GameOver go = over.AddComponent<GameOver>();
		go.rawImage = over.AddComponent<RawImage>();
		go.gameOverImgs = LanguageManager.langNames.Select(l => new Texture2D(4, 4) { name = "Game Over " + l }).ToArray();

		BuildRig(gc);
	}

	/// <summary>A card set holder ("Cards"/"CardsMobile") with blank materials in the sizes the code indexes.</summary>
	static void CardSets(string name, bool mobile)
	{
		// Face sets hold 52 materials, base sets 5 and backs 6, numbered from 1: the desktop
		// holder gets "Set1 Face 1" to "Set1 Face 52", and the mobile one ends its backs at
		// "Mobile Back 6".
		Cards cs = Obj(name).AddComponent<Cards>();
		string kind = mobile ? "Mobile " : "";
		Material[] Set(string what, int n) => Enumerable.Range(1, n).Select(k => new Material(kind + what + " " + k)).ToArray();
		cs.Materials1 = Set("Set1 Face", 52); cs.Materials2 = Set("Set2 Face", 52); cs.Materials3 = Set("Set3 Face", 52);
		cs.Materials4 = Set("Set4 Face", 52); cs.Materials5 = Set("Set5 Face", 52); cs.Materials6 = Set("Set6 Face", 52);
		cs.Backs = Set("Back", 6);
		cs.Bases1 = Set("Set1 Base", 5); cs.Bases2 = Set("Set2 Base", 5); cs.Bases3 = Set("Set3 Base", 5);
		cs.Bases4 = Set("Set4 Base", 5); cs.Bases5 = Set("Set5 Base", 5); cs.Bases6 = Set("Set6 Base", 5);
	}

	/// <summary>A table top under the cards: 10 by 10 before GameController widens it; hidden until chosen.</summary>
	static GameObject Table(string name)
	{
		// Made inactive as a root; the box is 10 by 0.05 by 10 with its centre 0.05 below the
		// table centre, so its top face lies at y = -0.025.
		GameObject t = Obj(name, null, false);
		t.transform.position = TableCentre + new Vector3(0, -0.05f, 0);
		BoxCollider box = t.AddComponent<BoxCollider>();
		box.size = new Vector3(10, 0.05f, 10);
		t.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material(name) };
		Obj("Top", t.transform);
		return t;
	}

	/// <summary>
	/// One pass of the loop per hand, h = 0 left and h = 1 right; the thumbs are cross-linked only
	/// after the loop, because each needs the other already made.
	/// </summary>
	static void BuildRig(GameController gc)
	{
		GameObject origin = Obj("XR Origin");
		origin.AddComponent<BackToOrigin>();
		XRControllerButton undo = origin.AddComponent<XRControllerButton>();
		undo.gameController = gc;
		undo.leftButtonInput = LeftButton;
		undo.rightButtonInput = RightButton;

		GameObject[] rays = new GameObject[2];
		ThumbGestureFlag[] thumbs = new ThumbGestureFlag[2];
		for (int h = 0; h < 2; h++)
		{
			string side = h == 0 ? "Left" : "Right";
			GameObject controller = Obj(side + " Controller", origin.transform);
			controller.transform.position = HandHome(h);
			GameObject ray = Obj("Ray Interactor", controller.transform);
			XRRayInteractor interactor = ray.AddComponent<XRRayInteractor>();
			interactor.selectInput = h == 0 ? LeftTrigger : RightTrigger;
			Obj("Ray Visual", ray.transform).AddComponent<ControllerRaycasterControl>().transform.localPosition = new Vector3(0, 0, 0.1f);
			rays[h] = ray;

			GameObject hand = Obj(side + " Hand", origin.transform);
			Transform bone = Obj(side + " Index Bone", hand.transform).transform;
			// The index bone sits one unit in front of its controller, at (17, 6, 3) for the left
			// hand; the tip is a separate root that starts at the bone and is given it to follow.
			bone.position = HandHome(h) + new Vector3(0, 0, 1);
			GameObject tip = Obj(side + " IndexTip");
			FollowFingerTip follow = tip.AddComponent<FollowFingerTip>();
			follow.tipToFollow = bone;
			tip.transform.position = bone.position;
			tip.AddComponent<IndexTipAwaker>();
			Touch(tip, 0.2f);
			GameObject thumb = Obj(side + " Thumb", hand.transform);
			// The thumb starts two units beyond the tip, at (17, 6, 5) on the left, so the two
			// 0.2-wide trigger boxes are well apart at rest.
			thumb.transform.position = bone.position + new Vector3(0, 0, 2);
			thumbs[h] = thumb.AddComponent<ThumbGestureFlag>();
			thumbs[h].indexTip = tip.transform;
			Touch(thumb, 0.2f);
		}
		thumbs[0].otherTGF = thumbs[1];
		thumbs[1].otherTGF = thumbs[0];

		XRControllerTrackingMonitor monitor = origin.AddComponent<XRControllerTrackingMonitor>();
		monitor.leftRayInteractorObject = rays[0];
		monitor.rightRayInteractorObject = rays[1];
	}

	/// <summary>Where each controller rests, in front of the table at chest height.</summary>
	public static Vector3 HandHome(int hand) => new Vector3(hand == 0 ? 17 : 24, 6, 2);

	/// <summary>
	/// A trigger box with a kinematic Rigidbody, the usual Unity setup for a collider that raises
	/// trigger events while moved by script rather than pushed by physics.
	/// </summary>
	static void Touch(GameObject g, float size)
	{
		BoxCollider box = g.AddComponent<BoxCollider>();
		box.size = new Vector3(size, size, size);
		box.isTrigger = true;
		g.AddComponent<Rigidbody>().isKinematic = true;
	}

	// ---- the six variant prefabs ----

	static Type GameType(string name) => typeof(GameController).Assembly.GetType(name);

	/// <summary>
	/// Runs inside BuildPrefab, so everything made here belongs to the prefab scene. Only Canfield
	/// also gets a number mark, thirteen number materials and two six-entry colour arrays.
	/// </summary>
	static GameObject VariantPrefab(string variant)
	{
		GameObject root = Obj(variant);
		root.AddComponent<AudioSource>();
		// GameType looks the class up by full name in GameController's assembly, so these scripts
		// have to be in the global namespace there.
		Component create = root.AddComponent(GameType("CreateCards" + variant));
		Set(create, "CardSample", CardPrefab("Card " + variant, variant, root.transform));
		Set(create, "BaseSample", CardPrefab("Base " + variant, variant, root.transform));
		Set(create, "intro", Clip(variant + " Intro", 1));
		Set(create, "finish", Clip(variant + " Finish", 2));
		Set(create, "koin", Clip(variant + " Coin"));
		Set(create, "undosound", Clip(variant + " Undo"));
		if (variant == "Canfield")
		{
			// Made as a root, not under the variant root, yet still a prefab because BuildPrefab
			// is in force.
			GameObject mark = Obj("Number Mark");
			mark.AddComponent<MeshRenderer>();
			Set(create, "numbermarkpref", mark);
			Set(create, "numbermaterial", Enumerable.Range(1, 13).Select(k => new Material("Number " + k)).ToArray());
			Set(create, "numberColor", Enumerable.Repeat(Color.white, 6).ToArray());
			Set(create, "numberColorMobile", Enumerable.Repeat(Color.black, 6).ToArray());
		}
		return root;
	}

	/// <summary>A card (or pile base) sample: flat, face down, kinematic until dropped.</summary>
	static GameObject CardPrefab(string name, string variant, Transform parent)
	{
		GameObject card = Obj(name, parent, false);
		card.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material("Back"), new Material("Face") };
		Rigidbody body = card.AddComponent<Rigidbody>();
		body.isKinematic = true;
		// 1.70443 by 2.545939 by 0.02: the card's width and height lie in X and Y and its
		// thickness in Z.
		card.AddComponent<BoxCollider>().size = new Vector3(1.70443f, 2.545939f, 0.02f);
		card.AddComponent<AudioSource>();
		card.AddComponent<XRSimpleInteractable>();
		Component control = card.AddComponent(GameType("ControlCard" + variant));
		Set(control, "flip", Clip("Flip"));
		Set(control, "fly", Clip("Fly"));
		Set(control, "drops", Enumerable.Range(1, 6).Select(k => Clip("Drop " + k)).ToArray());
		Set(control, "gris", new Color(0.7f, 0.7f, 0.7f, 1));
		// Klondike and Freecell use ManualMouseLikeGrab plus the variant, e.g.
		// ManualMouseLikeGrabFreecell; the other four use ManualMouseLike plus the variant, e.g.
		// ManualMouseLikeSpider.
		Component drag = card.AddComponent(GameType("ManualMouseLike" + (variant == "Klondike" || variant == "Freecell" ? "Grab" : "") + variant));
		Set(drag, "controlCard", control);
		Set(drag, "leftButtonInput", LeftTrigger);
		Set(drag, "rightButtonInput", RightTrigger);
		Set(card.AddComponent(GameType("HandsTipGrab" + variant)), "controlCard", control);
		return card;
	}

	/// <summary>Sets an inspector field, if the script has it.</summary>
	static void Set(Component c, string field, object value) => c.GetType().GetField(field)?.SetValue(c, value);
}
