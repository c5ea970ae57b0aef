// The host: does Unity's part for the game, as shared/engine.md says. It builds in code what the missing scene
// would hold (blank placeholders), runs the frames, takes the typed commands and prints the board.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.UI;

public static class game
{
	/// <summary>
	/// Filled by button() under the name it was given, so a second button with the same name would
	/// replace the first; "press" and the menu line of board() look buttons up here and throw on an
	/// unknown name.
	/// </summary>
	static Dictionary<string, Button> buttons = new Dictionary<string, Button> ();
	/// <summary>
	/// Kept so that tap() can turn a board slot into the screen point that the game's raycast will
	/// map back to that slot.
	/// </summary>
	static Camera camera;

	public static void Main (string[] args)
	{
		// The first argument is the save folder, "data" if none is given. A numeric second
		// argument seeds Random so that the same seed deals the same board.
		Application.persistentDataPath = args.Length > 0 ? args [0] : "data";
		Directory.CreateDirectory (Application.persistentDataPath);
		if (args.Length > 1)
			UnityEngine.Random.InitState (int.Parse (args [1]));
		start ();
		Console.Write (board ());
		string line;
		// Runs until input ends or Application.Quit sets Engine.quit. The board is reprinted after
		// every command except the one that quits.
		while (!Engine.quit && (line = Console.ReadLine ()) != null) {
			run (line);
			if (!Engine.quit)
				Console.Write (board ());
		}
	}

	public static void start ()
	{
		// Set before LoadLevel, because LoadLevel clears the scene and then calls Engine.load. The
		// one Frame that follows runs Start and the first Update on everything build made.
		Engine.load = build;
		Application.LoadLevel (0);
		Engine.Frame ();
	}

	static void build ()
	{
		Screen.width = 1280;
		Screen.height = 720;
		GameObject eye = new GameObject ("camera");
		// Centres the view on the 16 by 8 grid with its 1.5 spacing: columns 0..15 give x 0..22.5,
		// whose midpoint is 11.25, and rows 0..7 give z 0..10.5, whose midpoint is 5.25.
		eye.transform.position = new Vector3 (11.25f, 10, 5.25f);
		camera = eye.AddComponent<Camera> ();
		camera.orthographicSize = 7;
		// AddComponent runs main's Awake at once, before any of the fields below are filled, so
		// only Start, in the first Frame, sees them set.
		main m = eye.AddComponent<main> ();

		GameObject speaker = new GameObject ("sounds");
		speaker.AddComponent<AudioSource> ();
		// Every clip field gets an empty clip named after the field, so playing it prints "sound
		// click", "sound wrong" and so on, which is what the tests count.
		assets (speaker.AddComponent<sounds> ());
		assets (m);
		m.cellPrefab = prefab ("cell", true);
		m.lightCellPrefab = prefab ("light cell", true);
		m.caretPrefab = prefab ("caret", false);
		m.explosPrefab = prefab ("explosion", false);
		m.goldcellPrefab = prefab ("gold", false);
		m.border = new GameObject ("border");
		m.border.AddComponent<Renderer> ();
		m.border.transform.position = new Vector3 (-1.5f, 0, 5.25f);

		m.canvasMain = canvas ("main");
		m.buttonBuyBomb = button ("bomb", m.canvasMain);
		m.buttonBuyKrest = button ("krest", m.canvasMain);
		m.textTime1 = text ("time1", m.canvasMain);
		m.textTime2 = text ("time2", m.canvasMain);
		m.textTime3 = text ("time3", m.canvasMain);
		m.textTime4 = text ("time4", m.canvasMain);
		m.canvasWOL = canvas ("WOL");
		m.textWOLinfo = text ("info", m.canvasWOL);
		m.buttonWOLContinue = button ("continue", m.canvasWOL);
		m.buttonWOLrestart = button ("restart", m.canvasWOL);
		m.buttonWOLexit = button ("exit", m.canvasWOL);
		text ("continue text", m.buttonWOLContinue);
		m.canvasTips = canvas ("tips");
		m.buttonTip = button ("tip", m.canvasTips);
	}

	static void assets (MonoBehaviour script)
	{
		// GetFields() with no flags returns only public fields. A field is filled only if its type
		// is a UnityEngine.Object that is neither a Component nor a GameObject, such as AudioClip
		// or Sprite, and it must have a parameterless constructor.
		foreach (FieldInfo f in script.GetType ().GetFields ()) {
			if (typeof (UnityEngine.Object).IsAssignableFrom (f.FieldType) && !typeof (Component).IsAssignableFrom (f.FieldType) && f.FieldType != typeof (GameObject)) {
				UnityEngine.Object asset = (UnityEngine.Object)Activator.CreateInstance (f.FieldType);
				asset.name = f.Name;
				f.SetValue (script, asset);
			}
		}
	}

	static GameObject prefab (string name, bool box)
	{
		GameObject g = new GameObject (name);
		// The GameObject constructor puts every new object into the scene. Taking the prefab back
		// out keeps it away from frames, physics and tile(), while Instantiate's clones join the
		// scene on their own.
		Engine.scene.Remove (g);
		g.AddComponent<Renderer> ();
		if (box) {
			// With scale 0.8 the box spans 0.4 either side of the tile's centre, so raycasts pick
			// tiles but the gaps between them.
			g.transform.localScale = new Vector3 (0.8f, 0.8f, 0.8f);
			g.AddComponent<BoxCollider> ();
		}
		return g;
	}

	static GameObject ui (string name, Component parent)
	{
		GameObject g = new GameObject (name);
		g.AddComponent<RectTransform> ();
		if (parent != null)
			g.transform.parent = parent.transform;
		return g;
	}

	static Canvas canvas (string name)
	{
		return ui (name, null).AddComponent<Canvas> ();
	}

	static Text text (string name, Component parent)
	{
		return ui (name, parent).AddComponent<Text> ();
	}

	static Button button (string name, Canvas parent)
	{
		GameObject g = ui (name, parent);
		g.AddComponent<Image> ();
		return buttons [name] = g.AddComponent<Button> ();
	}

	public static void run (string line)
	{
		// A blank line leaves FirstOrDefault null, so no case matches; unknown commands are
		// ignored as well. A known command with too few words throws.
		string[] words = line.Split (' ', StringSplitOptions.RemoveEmptyEntries);
		switch (words.FirstOrDefault ()) {
		case "tap":
			tap (int.Parse (words [1]), int.Parse (words [2]));
			break;
		case "hold":
			// Frame clears the mouse flags at its end, so the press is seen in the first of the 72
			// frames (1.2 s at 60 fps) and the release in the extra frame after them.
			// mousePosition is left as it was.
			Input.mouseDown = true;
			frames (72);
			Input.mouseUp = true;
			Engine.Frame ();
			break;
		case "wait":
			// Seconds become frames at the target rate: "wait 1.5" at 60 fps runs 90 frames.
			// InvariantCulture makes "." the decimal point whatever the locale.
			frames ((int)Math.Round (double.Parse (words [1], CultureInfo.InvariantCulture) * Application.targetFrameRate));
			break;
		case "press":
			Button b = buttons [words [1]];
			// A press on a hidden button, or on one whose canvas is disabled, does nothing. Every
			// button's parent is the canvas given in build().
			if (b.gameObject.activeSelf && b.transform.parent.GetComponent<Canvas> ().enabled) {
				b.onClick.Invoke ();
				Engine.Frame ();
			}
			break;
		case "ad":
			BannerView.leave ();
			break;
		}
	}

	static void frames (int count)
	{
		for (int i = 0; i < count; i++)
			Engine.Frame ();
	}

	static void tap (int column, int row)
	{
		// The press is seen in one frame at the old mouse position. The release, at the new
		// position, is seen in the first of the next three frames.
		Input.mouseDown = true;
		Engine.Frame ();
		// For column 0, row 0: scale = 360/7 ≈ 51.43, so x = 640 − 11.25·51.43 ≈ 61.4 and y = 360
		// − 5.25·51.43 = 90.
		Input.mousePosition = camera.WorldToScreenPoint (new Vector3 (1.5f * column, 0, 1.5f * row));
		Input.mouseUp = true;
		frames (3);
		// Keeps stepping until no active caret clone is left, so the next command starts only once
		// the selection effect has finished.
		while (Engine.scene.Any (g => g.name == "caret(Clone)" && g.activeSelf))
			Engine.Frame ();
	}

	public static GameObject tile (int column, int row)
	{
		Vector3 slot = new Vector3 (1.5f * column, 0, 1.5f * row);
		// Vector3 == allows 1e-5 of error. Only active objects whose names start with "cell_"
		// count, which excludes the prefabs named "cell". Null means the slot is empty.
		return Engine.scene.FirstOrDefault (g => g.activeSelf && g.name.StartsWith ("cell_") && g.transform.position == slot);
	}

	public static string board ()
	{
		main m = main.Instance;
		StringBuilder s = new StringBuilder ();
		// Row 7 is printed first, so row 0 ends up as the bottom line. '.' marks an empty slot,
		// '#' a block, and "cell_3" becomes 'd'. The selected start cell is shown in upper case.
		for (int row = 7; row >= 0; row--) {
			for (int column = 0; column < 16; column++) {
				GameObject t = tile (column, row);
				char c = t == null ? '.' : t.name == "cell_block" ? '#' : (char)('a' + int.Parse (t.name.Substring (5)));
				s.Append (t != null && t == m.startCell ? char.ToUpper (c) : c);
			}
			s.AppendLine ();
		}
		s.Append ("time " + m.textTime1.text);
		if (m.goldCellPlane.activeSelf)
			s.Append (" gold " + m.goldCellPlane.transform.position.x / 1.5f + " " + m.goldCellPlane.transform.position.z / 1.5f);
		s.AppendLine ();
		if (m.canvasTips.enabled)
			s.AppendLine ("tips " + m.buttonTip.GetComponent<Image> ().sprite.name);
		if (m.canvasWOL.enabled) {
			if (m.textWOLinfo.gameObject.activeSelf)
				s.AppendLine (m.textWOLinfo.text);
			// Lists whichever of the three buttons are active, always in this fixed order.
			s.AppendLine ("menu " + string.Join (" ", new[] { "continue", "restart", "exit" }.Where (n => buttons [n].gameObject.activeSelf)));
		}
		return s.ToString ();
	}
}
