using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The devices' part: typed commands stand in for the VR controllers, the hands, the keyboard, a
/// gamepad and UI clicks, and for a look at the table and the view. One command a line; see README.md.
/// </summary>
public static class Devices
{
	static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

	/// <summary>Runs one command; returns false on "quit".</summary>
	public static bool Run(string line, Action<string> output)
	{
		string[] w = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0 || w[0].StartsWith("#")) return true;
		switch (w[0])
		{
			case "wait":
				Engine.Run(F(w[1]));
				break;
			case "key":
				Input.QueueKeyPress(w[1].Replace('_', ' '), w.Skip(2).Select(m => m.Replace('_', ' ')).ToArray());
				for (int i = 0; i < 4; i++) Engine.Frame();
				break;
			case "scroll":
				Input.QueueAxis("Mouse ScrollWheel", F(w[1]));
				Engine.Frame();
				break;
			case "axis":
				Input.HoldAxis(w[1].Replace('_', ' '), F(w[2]));
				Engine.Frame();
				break;
			case "ray":
				Aim(w[1] == "left" ? 0 : 1, new Vector3(F(w[2]), F(w[3]), F(w[4])));
				if (w.Length > 5) Trigger(w[1], F(w[5]));
				Engine.Frame();
				break;
			case "trigger":
				Trigger(w[1], F(w[2]));
				Engine.Frame();
				break;
			case "button":
				(w[1] == "left" ? Scenes.LeftButton : Scenes.RightButton).action.SetValue(F(w[2]));
				Engine.Frame();
				break;
			case "finger":
				// The hand moves as a whole: the thumb keeps its place beside the index (a pinch holds).
				Vector3 to = new Vector3(F(w[1]), F(w[2]), F(w[3]));
				Find("Right Thumb").transform.position += to - Find("Right Index Bone").transform.position;
				Find("Right Index Bone").transform.position = to;
				Engine.Frame();
				break;
			case "pinch":
				Transform tip = Find("Right Index Bone").transform;
				Find("Right Thumb").transform.position = tip.position + (w[1] == "on" ? Vector3.zero : new Vector3(0, 0, 2));
				Engine.Frame();
				break;
			case "click":
				EventSystem.Send(Find(Rest(w, 1)), "click", new PointerEventData());
				Engine.Frame();
				break;
			case "toggle":
				Find(Rest(w, 2)).GetComponent<Toggle>().isOn = w[1] == "on";
				Engine.Frame();
				break;
			case "slider":
				Slide(Find(Rest(w, 2)), F(w[1]));
				Engine.Frame();
				break;
			case "table":
				output(Table());
				break;
			case "texts":
				output(Texts());
				break;
			case "view":
				output(View());
				break;
			case "quit":
				Engine.Quit();
				return false;
			default:
				output("unknown command: " + w[0]);
				break;
		}
		return !Application.isQuitting;
	}

	static string Rest(string[] w, int from) => string.Join(" ", w.Skip(from));

	static GameObject Find(string name) =>
		GameObject.Find(name) ?? throw new ArgumentException("no active object named '" + name + "'");

	static void Trigger(string hand, float value) =>
		(hand == "left" ? Scenes.LeftTrigger : Scenes.RightTrigger).action.SetValue(value);

	/// <summary>Turns the controller at its resting place so its ray passes through the point.</summary>
	static void Aim(int hand, Vector3 point)
	{
		Transform c = Find(hand == 0 ? "Left Controller" : "Right Controller").transform;
		c.position = Scenes.HandHome(hand);
		c.rotation = Quaternion.LookRotation(point - c.position);
	}

	/// <summary>A press on the slider where the value lies along its width, as a pointer would send it.</summary>
	static void Slide(GameObject g, float value)
	{
		Slider s = g.GetComponent<Slider>();
		RectTransform r = g.GetComponent<RectTransform>();
		float x = Mathf.Lerp(r.rect.xMin, r.rect.xMax, Mathf.InverseLerp(s.minValue, s.maxValue, value));
		PointerEventData e = new PointerEventData { position = new Vector2(Screen.width / 2f, Screen.height / 2f) };
		e.pointerCurrentRaycast = new RaycastResult { gameObject = g, worldPosition = g.transform.TransformPoint(new Vector3(x, 0, 0)) };
		EventSystem.Send(g, "down", e);
		EventSystem.Send(g, "up", e);
	}

	/// <summary>Every card of the running variant: rank, suit, face, position, parent and pile.</summary>
	public static string Table()
	{
		string variant = UISettings.gameNames[UISettings.selectedGame];
		var (cards, bases) = Dealt(variant);
		StringBuilder sb = new StringBuilder(variant + " table (" + Application.loadedLevelName + ")\n");
		if (cards == null) return sb.Append("no cards\n").ToString();
		for (int i = 0; i < cards.Count; i++)
		{
			GameObject card = cards[i]?.card;
			if (!card) continue;
			Transform t = card.transform;
			Component control = card.GetComponent("ControlCard" + variant);
			int number = Field<int>(control, "mynumber"), suite = Field<int>(control, "mysuite");
			sb.AppendFormat(CultureInfo.InvariantCulture, "{0,2} {1,-2}{2} {3,-4} at ({4:F2}, {5:F2}, {6:F2}) on {7} pile {8}{9}\n",
				i, Rank(number), "?CHSD"[Math.Clamp(suite, 0, 4)], t.forward.y < 0 ? "down" : "up", // suits 1 and 3 share a colour
				t.position.x, t.position.y, t.position.z, t.parent ? Name(t.parent, cards, bases) : "-", Pile(t, cards, bases),
				Field<bool>(control, "thelast") ? " last" : "");
		}
		return sb.ToString();
	}

	/// <summary>The variant's cards and bases as its CreateCards class holds them.</summary>
	static (List<CardClass> cards, List<GameObject> bases) Dealt(string variant)
	{
		Type create = typeof(GameController).Assembly.GetType("CreateCards" + variant);
		return (create.GetField("CardsArray").GetValue(null) as List<CardClass>, create.GetField("BasesArray")?.GetValue(null) as List<GameObject>);
	}

	static string Rank(int n) => n >= 1 && n <= 13 ? "A23456789TJQK"[n - 1].ToString() : n.ToString();

	static string Name(Transform t, List<CardClass> cards, List<GameObject> bases)
	{
		int c = cards.FindIndex(k => k != null && k.card && k.card.transform == t);
		if (c >= 0) return "C" + c;
		int b = bases == null ? -1 : bases.FindIndex(k => k && k.transform == t);
		return b >= 0 ? "B" + b : t.name;
	}

	static string Pile(Transform t, List<CardClass> cards, List<GameObject> bases)
	{
		for (Transform p = t.parent; p; p = p.parent)
			if (p.name.StartsWith("Base")) return Name(p, cards, bases);
		return "-";
	}

	static T Field<T>(Component c, string name)
	{
		FieldInfo f = c?.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		return f != null ? (T)f.GetValue(c) : default;
	}

	/// <summary>The texts on screen: every active Text and every shown picture.</summary>
	public static string Texts()
	{
		StringBuilder sb = new StringBuilder("texts (" + Application.loadedLevelName + ")\n");
		foreach (Text t in UnityEngine.Object.FindObjectsOfType<Text>().Where(t => t.isActiveAndEnabled && t.text != ""))
			sb.Append(Path(t.transform)).Append(t.font ? " [font " + t.font.name + "]" : "").Append(": ").Append(t.text.Replace("\n", "\n    ")).Append('\n');
		foreach (RawImage r in UnityEngine.Object.FindObjectsOfType<RawImage>().Where(r => r.isActiveAndEnabled && r.texture))
			sb.Append(Path(r.transform)).Append(": [picture ").Append(r.texture.name).Append("]\n");
		return sb.ToString();
	}

	static string Path(Transform t) => t.parent ? Path(t.parent) + "/" + t.name : t.name;

	/// <summary>
	/// What the screen shows: the main camera, the table shown, the lights, and the card set's
	/// materials (in the Game one card's back and face and a base; in Settings the set on show).
	/// </summary>
	public static string View()
	{
		StringBuilder sb = new StringBuilder("view (" + Application.loadedLevelName + ")\n");
		Camera cam = Camera.main;
		sb.Append(cam ? string.Format(CultureInfo.InvariantCulture, "camera at {0} rotation {1} field of view {2:0.##}",
			V(cam.transform.position), V(cam.transform.eulerAngles), cam.fieldOfView) : "camera none").Append('\n');
		GameObject table = UnityEngine.Object.FindObjectsOfType<Renderer>().Select(r => r.gameObject).FirstOrDefault(g => g.name.StartsWith("Table"));
		sb.Append("table ").Append(table ? table.name + " scale " + V(table.transform.localScale) : "none").Append('\n');
		foreach (Light l in UnityEngine.Object.FindObjectsOfType<Light>())
			sb.AppendFormat(CultureInfo.InvariantCulture, "light {0} rotation {1} spot angle {2:0.##} shadows {3}\n",
				l.name, V(l.transform.eulerAngles), l.spotAngle, l.shadows);
		if (Application.loadedLevelName == "Game")
		{
			var (cards, bases) = Dealt(UISettings.gameNames[UISettings.selectedGame]);
			Material[] card = cards?.FirstOrDefault(c => c != null && c.card)?.card.GetComponent<Renderer>().sharedMaterials;
			if (card != null) sb.Append("card back ").Append(card[0].name).Append(", face ").Append(card[1].name).Append('\n');
			GameObject pile = bases?.FirstOrDefault(b => b);
			if (pile) sb.Append("base ").Append(pile.GetComponent<Renderer>().sharedMaterial?.name).Append('\n');
		}
		foreach (Renderer r in UnityEngine.Object.FindObjectsOfType<Renderer>().Where(r => r.name.StartsWith("Cards")))
			sb.Append("cards ").Append(r.name).Append(": ").Append(r.sharedMaterial?.name).Append('\n');
		return sb.ToString();
	}

	static string V(Vector3 v) => string.Format(CultureInfo.InvariantCulture, "({0:0.00;-0.00;0.00}, {1:0.00;-0.00;0.00}, {2:0.00;-0.00;0.00})", v.x, v.y, v.z);
}
