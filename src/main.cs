/*
 * Runs a pair-matching tile game on a 16 by 8 grid of tiles, some of them obstacle blocks. Start
 * builds the board and starts coroutines for the countdown, the gold marker and the zoom. On each
 * released click Update picks a tile: the first is highlighted, and a second goes to calculate,
 * which fills caretPoints with a path of at most two turns for caret_moving to animate before
 * cellDestroy removes both. The shared time value is both countdown and money for weapons and
 * block removal, and each matched tile adds 2. Tile kinds live only in object names, as
 * cell_<index> or cell_block.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using GoogleMobileAds.Api;
using System;
using System.IO;

public class main : MonoBehaviour
{

	//Prefabs
	public GameObject cellPrefab;
	public GameObject caretPrefab;
	public GameObject explosPrefab;
	public GameObject lightCellPrefab;
	public GameObject goldcellPrefab;

	//Materials
	public Material matCell;
	public Material matCellChoosed;
	public Material texture1;
	public Material texture2;
	public Material texture3;
	public Material texture4;
	public Material texture5;
	public Material texture6;
	public Material texture7;
	public Material texture8;
	public Material texture9;
	public Material texture10;
	public Material texture11;
	public Material texture12;
	public Material texture13;
	public Material nonTexture;
	GameObject lightCell;
	public GameObject goldCellPlane;

	sounds sounds;

	//Main
	private List<Material> textures = new List<Material> ();
	/// <summary>
	/// Tiles currently on the board; the path searches use it to test whether a turning point is
	/// occupied, and the gold pick and the win test read it too.
	/// </summary>
	List<GameObject> allCellsList = new List<GameObject> ();
	/// <summary>
	/// Positions freed by cellDestroy, in the order they were freed; respawned tiles are placed on
	/// them.
	/// </summary>
	List<Vector3> emptyCellsVector = new List<Vector3> ();
	/// <summary>
	/// A new block pair is allowed during generation while blocksCount is at most this value.
	/// </summary>
	int blockcountMax = 30;
	Vector3 cameraPosOriginal = Vector3.zero;
	public GameObject border;

	/// <summary>
	/// Seconds left, which also serve as money; changeTime is the only writer and refreshes every
	/// label.
	/// </summary>
	int time = 100;
	int normalCellsCountToWin = 0;
	int weaponBombPrice = 80;
	int weaponKrestPrice = 60;
	int blockDestroyPrice = 40;
	/// <summary>
	/// Set while a bought weapon waits for its target; it stops new start selections and paid block
	/// removal.
	/// </summary>
	bool weaponActivated = false;
	int blocksCount = 0;
	bool pause = false;
	float screenHeight;
	float screenWidth;
	/// <summary>
	/// Tiles cleared by matches since the last respawn; reaching 6 brings in one new pair.
	/// </summary>
	int countToNewCell = 0;
	public static main Instance { get; private set; }

	/// <summary>
	/// Publishes this component as the static Instance before any Start runs, mirroring how
	/// sounds.Instance is read in Start.
	/// </summary>
	public void Awake ()
	{
		Instance = this;
	}

	void Start ()
	{
		//declare constants
		Application.targetFrameRate = 60;
		// Unity honours targetFrameRate only while vSyncCount is 0.
		QualitySettings.vSyncCount = 0;
		QualitySettings.maxQueuedFrames = 0;

		screenHeight = Screen.height;
		screenWidth = Screen.width;
		camera = gameObject.GetComponent<Camera> ();

		// Order matters here: textures must exist before tiles draw from them, and tiles must
		// exist before prepareCanvas measures nizCell.
		filltextures ();
		fillCells ();

		caret = Instantiate (caretPrefab);
		caret.SetActive (false);
		prepareCanvas ();
		StartCoroutine (timer ());
		lightCell = Instantiate (lightCellPrefab);
		goldCellPlane = Instantiate (goldcellPrefab);
		lightCell.name = "cell_100";
		lightCell.SetActive (false);

		sounds = sounds.Instance;

		StartCoroutine (goldTimer ());
		// One enumerator is created and reused for every press; restarting it resumes after its
		// last yield instead of from the top, so Update resets clickTimerCount itself.
		clickTimerCorutine = clickTimer ();
		// Saved so the continue button can bring the camera back after showWOL moves it away.
		cameraPosOriginal = camera.transform.position;

		checkTips ();
		if (checkIfCanShowAd ())
			RequestBanner ();

		StartCoroutine (Scale ());
	}

	/// <summary>
	/// Zooms out from size 1 by 0.2 every 0.02 seconds until the border renderer becomes visible,
	/// then removes the border, so the final size depends on the screen's aspect.
	/// </summary>
	IEnumerator Scale ()
	{
		Renderer renderer = border.GetComponent<Renderer> ();
		camera.orthographicSize = 1;
		while (true) {
			if (!renderer.isVisible)
				camera.orthographicSize += 0.2f;
			else {
				Destroy (border);
				yield break;
			}
			yield return new WaitForSeconds (0.02f);
		}
	}

	/// <summary>
	/// Every 20 seconds, unless paused, moves goldCell and its marker plane, raised to y 4, onto a
	/// random non-block tile. The Exists test matters because the retry loop below has no other way
	/// out.
	/// </summary>
	IEnumerator goldTimer ()
	{
		GameObject tempCell = null;
		Vector3 pos = Vector3.zero;
		while (true) {
			if (!pause && allCellsList.Exists (c => c != null && !c.name.Contains ("block"))) {
				while (true) {
					// This retries until it draws a non-block tile.
					tempCell = allCellsList [UnityEngine.Random.Range (0, allCellsList.Count)];
					if (tempCell != null && !tempCell.name.Contains ("block")) {
						goldCell = tempCell;
						pos = goldCell.transform.position;
						break;
					}
				}
				goldCellPlane.SetActive (true);
				goldCellPlane.transform.position = new Vector3 (pos.x, 4, pos.z);
			}
			yield return new WaitForSeconds (20);
		}
	}


	[Header ("Canvas")]
	public Canvas canvasMain;
	public Canvas canvasWOL;
	public Canvas canvasTips;
	public Text textTime1;
	public Text textTime2;
	public Text textTime3;
	public Text textTime4;
	public Text textWOLinfo;
	public Button buttonBuyBomb;
	public Button buttonBuyKrest;
	public Button buttonWOLrestart;
	public Button buttonWOLexit;
	public Button buttonWOLContinue;
	public Button buttonTip;
	public Sprite spriteBomb;
	public Sprite spriteBombCH;
	public Sprite spriteKrest;
	public Sprite spriteKrestCH;
	public Sprite tip1;
	public Sprite tip2;
	public Sprite tip3;

	/// <summary>
	/// Buttons are square, their side the screen y of a point just in front of nizCell, the tile at
	/// the grid origin, so they fill the strip between the screen's bottom edge and the board.
	/// </summary>
	void prepareCanvas ()
	{
		Vector2 buttonWidthAndHeight = new Vector2 (screenWidth / 5, screenHeight / 16);
		float distance = camera.WorldToScreenPoint (nizCell.transform.position - new Vector3 (0, 0, nizCell.GetComponent<Renderer> ().bounds.size.z / 1.5f)).y;
		Vector2 buttonSize = new Vector2 (distance, distance);

		buttonBuyBomb.GetComponent<RectTransform> ().sizeDelta = buttonSize;
		buttonBuyKrest.GetComponent<RectTransform> ().sizeDelta = buttonSize;
		textTime1.rectTransform.sizeDelta = buttonSize;
		textTime2.rectTransform.sizeDelta = buttonSize;

		// Font size is screenHeight/32; a 1920-pixel-high screen gives 60.
		textTime2.fontSize = (int)buttonWidthAndHeight.y / 2;
		textTime1.fontSize = textTime2.fontSize;
		textTime3.fontSize = textTime2.fontSize;
		textTime4.fontSize = textTime2.fontSize;

		float margin = screenHeight / 200;
		// Canvas positions are screen pixels: the bomb goes bottom-left, the cross bottom-right,
		// each inset by screenHeight/200.
		buttonBuyBomb.transform.position = new Vector3 (buttonSize.x / 2 + margin, buttonSize.y / 2 + margin, 0);
		buttonBuyBomb.onClick.AddListener (() => {
			StartCoroutine (activateBomb ());
		});
		buttonBuyKrest.transform.position = new Vector3 (screenWidth - (buttonSize.x / 2 + margin), buttonSize.y / 2 + margin, 0);
		buttonBuyKrest.onClick.AddListener (() => {
			StartCoroutine (activateKrest ());
		});

		textTime1.transform.position = buttonBuyBomb.transform.position;
		textTime2.transform.position = buttonBuyKrest.transform.position;

		Vector2 buttonWOLSize = new Vector2 (screenWidth / 2, screenHeight / 4);
		// The three end-screen slots are stacked downward with a gap of screenHeight/30. On
		// 1080x1920 each button is 540x480 and the slots sit at y 1504, 960 and 416; the info text
		// shares the top slot with continue, and showWOL shows only one of them.
		Vector3 buttonWOLPos = new Vector3 (screenWidth / 2, screenHeight / 2 + buttonWOLSize.y + screenHeight / 30, 0);
		buttonWOLrestart.GetComponent<RectTransform> ().sizeDelta = buttonWOLSize;
		buttonWOLexit.GetComponent<RectTransform> ().sizeDelta = buttonWOLSize;
		buttonWOLContinue.GetComponent<RectTransform> ().sizeDelta = buttonWOLSize;
		textWOLinfo.rectTransform.sizeDelta = new Vector2 (screenWidth, buttonWOLSize.y);
		textWOLinfo.fontSize = (int)buttonWOLSize.y / 4;
		buttonWOLContinue.GetComponentInChildren<Text> ().fontSize = (int)buttonWOLSize.y / 2;

		textWOLinfo.transform.position = buttonWOLPos;
		buttonWOLContinue.transform.position = buttonWOLPos;
		buttonWOLPos.y -= buttonWOLSize.y + screenHeight / 30;
		buttonWOLrestart.transform.position = buttonWOLPos;
		buttonWOLPos.y -= buttonWOLSize.y + screenHeight / 30;
		buttonWOLexit.transform.position = buttonWOLPos;
		// Restart reloads scene 0, which rebuilds all state.
		buttonWOLrestart.onClick.AddListener (() => Application.LoadLevel (0));
		buttonWOLexit.onClick.AddListener (() => Application.Quit ());
		// Continue only closes the pause menu; time, tiles and selection stay as they were.
		buttonWOLContinue.onClick.AddListener (() => {
			pause = false;
			canvasMain.enabled = true;
			canvasWOL.enabled = false;
			camera.transform.position = cameraPosOriginal;
		});
		canvasWOL.enabled = false;
		tips.Add (tip1);
		tips.Add (tip2);
		tips.Add (tip3);
		buttonTip.onClick.AddListener (() => {
			nextTip ();
		});
		// Shows the first tip at once; each tap moves on, and the canvas hides when the list runs
		// out.
		nextTip ();



	}


	/// <summary>
	/// The file is a first-launch marker: on the first run it is created and the tips stay open, on
	/// later runs they close at once.
	/// </summary>
	void checkTips ()
	{
		string url = Application.persistentDataPath + "/frst.txt";
		if (File.Exists (url)) {
			closeTips (); 
		} else {
			File.WriteAllText (url, "1");
		}
	}

	List<Sprite> tips = new List<Sprite> ();

	public void closeTips ()
	{
		canvasTips.enabled = false;
	}

	void nextTip ()
	{
		if (tips.Count > 0) {
			Sprite sprite = tips [0];
			buttonTip.GetComponent<Image> ().sprite = sprite;
			tips.Remove (sprite);
		} else
			canvasTips.enabled = false;
	}

	/// <summary>
	/// A material's index in this list is the tile kind written into cell names.
	/// </summary>
	void filltextures ()
	{
		textures.Add (texture1);
		textures.Add (texture2);
		textures.Add (texture3);
		textures.Add (texture4);
		textures.Add (texture5);
		textures.Add (texture6);
		textures.Add (texture7);
		textures.Add (texture8);
		textures.Add (texture9);
		textures.Add (texture10);
		textures.Add (texture11);
		textures.Add (texture12);
		textures.Add (texture13);
	}

	/// <summary>
	/// Pool of generated but not yet placed tiles; fillCellArray appends pairs and placement
	/// removes them.
	/// </summary>
	List<GameObject> cellsArray = new List<GameObject> ();

	/// <summary>
	/// Appends max pairs to cellsArray; each pair is a tile plus a copy with the same name, so both
	/// halves match. About one draw in five becomes a block pair; otherwise a texture index
	/// differing from the previous one is drawn, and prev starts at 20, outside 0..12, so the first
	/// draw always passes. blocksCount rises per pair here but drops per tile in cellDestroy.
	/// </summary>
	void fillCellArray (int max)
	{

		int index = 0;
		int r = 0;
		int prev = 20;
		int i = 0;
		GameObject pairCell = null;

		while (i < max) {
			i++;
			GameObject tempCell = Instantiate (cellPrefab);
			tempCell.transform.rotation = Quaternion.Euler (new Vector3 (0, 180, 0));
			r = UnityEngine.Random.Range (0, 100);
			if (r < 20 && blocksCount <= blockcountMax) {
				tempCell.GetComponent<Renderer> ().sharedMaterial = nonTexture;
				tempCell.name = "cell_block";
				blocksCount++;
			} else {
				while (true) {
					index = UnityEngine.Random.Range (0, textures.Count);
					if (index != prev) { 
						prev = index;
						break;
					}
				}
				Material mt = textures [index];
				tempCell.GetComponent<Renderer> ().sharedMaterial = mt;
				tempCell.name = "cell_" + index;
			}

			cellsArray.Add (tempCell);
			pairCell = Instantiate (tempCell);
			// Instantiate appends "(Clone)" to names, so the name is reset to keep the kind
			// readable.
			pairCell.name = tempCell.name;
			cellsArray.Add (pairCell);
		}
	}

	public GameObject startCell;
	public GameObject endCell;
	public GameObject goldCell;
	public Camera camera;
	private GameObject caret;

	/// <summary>
	/// Fills the grid column by column, x 0 to 22.5 and z 0 to 10.5 in steps of 1.5, which is 16 by
	/// 8 = 128 slots for the 128 tiles of 64 pairs. Each tile is taken from a random pool position,
	/// so pairs end up scattered.
	/// </summary>
	void fillCells ()
	{
		fillCellArray (64);


		float x = 0;
		float z = 0;
		GameObject tempCell = null;
		while (x <= 22.5f) {
			while (z <= 10.5f) {
				tempCell = cellsArray [UnityEngine.Random.Range (0, cellsArray.Count)];
				// The first tile placed sits at the origin and is used later to size the buttons.
				if (nizCell == null)
					nizCell = tempCell;
				tempCell.transform.position = new Vector3 (x, 0, z);
				allCellsList.Add (tempCell);
				z += 1.5f;
				cellsArray.Remove (tempCell);
			}
			x += 1.5f;
			z = 0;
		}
	}


	GameObject nizCell;
	RaycastHit hit;
	Ray ray;
	GameObject choosedCell = null;
	bool caretMoveNow = false;
	IEnumerator clickTimerCorutine;
	int clickTimerCount = 0;
	bool wolShowed = false;

	/// <summary>
	/// Counts tenths of a second while the button is held; after about one second it opens the
	/// pause menu, once per press thanks to wolShowed.
	/// </summary>
	private IEnumerator clickTimer ()
	{
		while (true) {
			clickTimerCount++;
			if (clickTimerCount >= 10) {
				if (!wolShowed) {
					wolShowed = true;
					showWOL (string.Empty, false);
				}
			}
			yield return new WaitForSeconds (0.1f);
		}
	}


	/// <summary>
	/// Input is ignored while the tips canvas is open; a press starts the hold timer and all
	/// selection happens on release.
	/// </summary>
	void Update ()
	{
		if (!canvasTips.enabled) {

			if (Input.GetMouseButtonDown (0)) {
				wolShowed = false;
				StartCoroutine (clickTimerCorutine);
			}
			if (Input.GetMouseButtonUp (0)) {
				StopCoroutine (clickTimerCorutine);
				clickTimerCount = 0;
				if (!caretMoveNow && !pause) {
					ray = camera.ScreenPointToRay (Input.mousePosition);
					// When the ray misses, choosedCell keeps its previous value; the weapons wait
					// for this field to change.
					if (Physics.Raycast (ray, out hit, 15)) {
						choosedCell = hit.transform.gameObject;
					}
					if (choosedCell != null) {
						if (choosedCell.name.Contains ("block")) {
							// Removing a block costs 40 and is refused while a weapon awaits its
							// target or when time would go below 0.
							if (!weaponActivated && time - blockDestroyPrice >= 0) {
								changeTime (-blockDestroyPrice);
								cellDestroy (choosedCell, false, true);
							}
						} else {
							if (startCell == null) {
								if (choosedCell != null && choosedCell.name != "cell_block" && !weaponActivated) {
									startCell = choosedCell;
									makeLightCell (startCell.transform.position);
								}
							} else { //if startcell already exists
								// Clicking the start tile again does nothing; any other tile
								// becomes the end, and a failed check clears both picks so the
								// next click starts over.
								if (choosedCell != startCell) {
									endCell = choosedCell;
									if (calculate ()) {
										unlightCell ();
										StartCoroutine (caret_moving ());
									} else {
										sounds.playAudio (sounds.wrong);
										clearStartEndCells ();
									}
								}
							}
						}
					}
				}
			}
		}
	}

	void clearStartEndCells ()
	{
		startCell = null;
		endCell = null;
		unlightCell ();
	}

	/// <summary>
	/// Removes one tile, records its slot as empty and adjusts the counts. Only matched tiles pass
	/// calculateMoney, which pays 2 and raises par; weapons and paid removals do not, so par
	/// reaches 2 only after caret_moving destroys both halves of a pair.
	/// </summary>
	public void cellDestroy (GameObject cell, bool calculateMoney, bool sound)
	{
		// Clears the selection so it cannot point at the tile being destroyed.
		if (cell == endCell) {
			clearStartEndCells ();
		}

		if (cell == goldCell) {
			goldCellPlane.SetActive (false);
		}
		emptyCellsVector.Add (cell.transform.position);
		allCellsList.Remove (cell);
		if (sound)
			sounds.playAudio (sounds.cellDestroy);
		GameObject explos = Instantiate (explosPrefab);
		explos.transform.position = cell.transform.position;
		if (!cell.name.Contains ("cell_block")) {
			normalCellsCountToWin--;
		} else {
			blocksCount--;
		}
		// Destroy takes effect at the end of the frame, so cell.name is still readable below.
		Destroy (cell);
		if (calculateMoney) {
			changeTime (2);
			par++;
		}
		if (par == 2) { //Удаление пары
			par = 0;
			if (!cell.name.Contains ("cell_block")) {
				bool normalCellsLeft = false;
				// A board holding only blocks, or nothing, means the game is won.
				foreach (GameObject c in allCellsList) {
					if (c != null && c.name != "cell_block") {
						normalCellsLeft = true;
					}
				}
				if (!normalCellsLeft) {
					string url = Application.persistentDataPath + "/rcrd.txt";
					int record = 0;
					if (File.Exists (url)) {
						// The record is the time left at a win; with no file it counts as 0.
						record = Convert.ToInt32 (File.ReadAllText (url));
					} 
					string output = string.Empty;
					if (time > record) {
						output = "New record!";
						File.WriteAllText (url, time.ToString ());
					} else {
						output = "Record: " + record;
					}

					showWOL ("Congratulations! Score: " + time.ToString () + Environment.NewLine + output, true);
				}
			}
			// Every third matched pair brings one new pair, possibly of blocks, onto two free
			// slots.
			countToNewCell += 2;
			if (countToNewCell == 6) {
				countToNewCell = 0;
				int i = 0;
				fillCellArray (1);
				while (i < 2) {
					GameObject c = cellsArray [UnityEngine.Random.Range (0, cellsArray.Count)];
					// Random.Range excludes its upper bound, so the last two entries, the slots of
					// the pair just cleared, are never chosen; with 6 empty slots the pick comes
					// from indices 0 to 3.
					Vector3 pos = emptyCellsVector [UnityEngine.Random.Range (0, emptyCellsVector.Count - 2)];
					c.transform.position = pos;
					GameObject expl = Instantiate (explosPrefab);
					expl.transform.position = pos;
					emptyCellsVector.Remove (pos);
					allCellsList.Add (c);
					i++;
					cellsArray.Remove (c);
				}
			}
		}
	}

	/// <summary>
	/// Starts caretPoints at startCell and accepts the move if a path with at most one turn exists,
	/// or else one with two turns, and both tiles share a kind. If a one-turn path is found but the
	/// kinds differ, the two-turn search is not tried.
	/// </summary>
	bool calculate ()
	{
		bool retval = false;
		caretPoints.Clear ();
		caretPoints.Add (startCell.transform.position);

		if (onePointCalculate ()) {
			if (checkCategories ()) {
				retval = true;
			}
		} else if (twoPointsCalculate ()) {
			if (checkCategories ()) {
				retval = true;
			}
		}
		return retval;
	}

	/// <summary>
	/// A linecast whose first hit is endCell means nothing lies between; a straight move also needs
	/// equal x or z. Otherwise the corner sharing start's x and end's z is tried, then the opposite
	/// corner, skipping any corner a tile occupies; the loop stops once attempt exceeds 2.
	/// </summary>
	bool onePointCalculate ()
	{
		int attempt = 0;
		bool output = false;
		Vector3 start = startCell.transform.position;

		Vector3 end = endCell.transform.position;

		Vector3 point = new Vector3 (start.x, 0, end.z);
		bool lineSee = false;
		if (Physics.Linecast (start, end, out hit)) {
			if (hit.transform.gameObject == endCell) {
				if (start.x == end.x || start.z == end.z) {
					if (checkCategories ()) {
						lineSee = true;
						caretPoints.Add (end);
						output = true;
					}
				}
			}
		}

		if (!lineSee) {
			while (true) {
				bool canCalc = true;
				foreach (GameObject c in allCellsList) {
					if (c != null && c.transform.position == point) {
						canCalc = false;
					}
				}
				if (canCalc && Physics.Linecast (point, start, out hit)) {
					if (hit.transform.gameObject == startCell) {
						if (Physics.Linecast (point, end, out hit)) {
							if (hit.transform.gameObject == endCell) {
								output = true;
								caretPoints.Add (point);
								caretPoints.Add (end);
							}
						}
					}
				}
				if (!output) {
					attempt++;
					if (attempt > 2) {
						break;
					}
					point = new Vector3 (end.x, 0, start.z);
				} else {
					break;
				}
			}
		}
		return output;
	}

	bool twoPointsCalculate ()
	{
		bool zKoordFind = true;
		Vector3 start = startCell.transform.position;

		Vector3 end = endCell.transform.position;
		Vector3 pointStart = Vector3.zero;
		Vector3 pointEnd = Vector3.zero;
		// This searches for a path with two turns. First it scans lines parallel to x at z =
		// -1.5..12, one step outside the grid on either side. Then it scans lines parallel
		// to z at x = -1.5..24 with the start and end z kept. The last valid pair found wins.
		float z = -1.5f;
		float x = -3;
		Vector3 startPoint = start;
		Vector3 endPoint = end;
		bool gotPath = false;

		bool callCanCalc = false;
		startPoint.z = z;
		endPoint.z = z;
		bool canCalc = true;

		while (true) {
			callCanCalc = false;
			// A candidate pair is kept when the segment between the turning points is clear or
			// first reaches endCell, neither point holds a tile, and each point has a clear line
			// to its own tile.
			if (!Physics.Linecast (startPoint, endPoint, out hit)) {
				callCanCalc = true;
			} else if (hit.transform.gameObject == endCell) {
				callCanCalc = true;
			}
			if (callCanCalc) {
				callCanCalc = false;
				if (Physics.Linecast (startPoint, start, out hit)) {
					if (hit.transform.gameObject == startCell) {
						canCalc = true;
						foreach (GameObject c in allCellsList) {
							if (c != null && c.transform.position == startPoint) {
								canCalc = false;
							}
						}
						if (canCalc && Physics.Linecast (endPoint, end, out hit)) {
							if (hit.transform.gameObject == endCell) {
								canCalc = true;
								foreach (GameObject c in allCellsList) {
									if (c != null && c.transform.position == endPoint) {
										canCalc = false;
									}
								}
								if (canCalc) {
									callCanCalc = true;
									pointStart = startPoint;
									pointEnd = endPoint;
									gotPath = true;
								}
							}
						}
					}
				}
			}

			if (zKoordFind) {
				z += 1.5f;
				startPoint.z = z;
				endPoint.z = z;
				if (z > 12) {
					zKoordFind = false;
					startPoint.z = start.z;
					endPoint.z = end.z;
				}
			} else {
				x += 1.5f;
				startPoint.x = x;
				endPoint.x = x;
				if (x > 24) {
					break;
				}
			}
		}
		if (gotPath) {
			caretPoints.Add (pointStart);
			caretPoints.Add (pointEnd);
			caretPoints.Add (end);
		}

		return gotPath;
	}

	/// <summary>
	/// Path of the current move: start, any turning points, then end; calculate rebuilds it on each
	/// attempt.
	/// </summary>
	List<Vector3> caretPoints = new List<Vector3> ();

	/// <summary>
	/// Moves the caret 0.4 units every 0.02 seconds along caretPoints. MoveTowards lands exactly on
	/// a point once it is within one step, so the equality test advances; a 1.5 gap takes 4 steps.
	/// Input waits on caretMoveNow until both tiles are destroyed with pay.
	/// </summary>
	IEnumerator caret_moving ()
	{
		caretMoveNow = true;
		Vector3 targetPos = Vector3.zero;
		Vector3 caretPos = Vector3.zero;
		int i = 0;
		caret.transform.position = caretPoints [0];
		caret.SetActive (true);
		while (true) {
			caretPos = caret.transform.position;
			targetPos = caretPoints [i];
			caretPos = Vector3.MoveTowards (caretPos, targetPos, 0.4f);
			caret.transform.position = caretPos;
			if (caretPos == targetPos) {
				i++;
				if (i > caretPoints.Count - 1) {
					caretMoveNow = false;
					caret.SetActive (false);
					cellDestroy (startCell, true, true);
					cellDestroy (endCell, true, true);
					yield break;
				}
			}
			yield return new WaitForSeconds (0.02f);
		}
	}

	void makeLightCell (Vector3 pos)
	{
		lightCell.SetActive (true);
		// The highlight floats at y 3 above the selected tile.
		lightCell.transform.position = new Vector3 (pos.x, 3, pos.z);
		sounds.playAudio (sounds.click);
	}

	void unlightCell ()
	{
		lightCell.SetActive (false);
	}

	/// <summary>
	/// Compares the text after the underscore, so cell_7 matches cell_7; a missing pick gives
	/// false.
	/// </summary>
	bool checkCategories ()
	{
		bool output = false;
		if (startCell != null && endCell != null) {
			if (startCell.name.Split (new char[] { '_' }) [1] == endCell.name.Split (new char[] { '_' }) [1]) {
				output = true;
			}
		}
		return output;
	}

	/// <summary>
	/// Counts paid tile removals; cellDestroy resets it at 2.
	/// </summary>
	int par = 0;

	/// <summary>
	/// Ticks once per second unless paused or the tips are open; changeTime(0) first fills the
	/// labels and button states. At 30 or below a warning sounds on the first tick and then every
	/// sixth, because warnCount starts at 10, drops to 0 and must climb back to 5.
	/// </summary>
	IEnumerator timer ()
	{
		changeTime (0);
		int warnCount = 10;
		while (true) {
			if (!pause) {
				if (!canvasTips.enabled) {
					changeTime (-1);
					// Time reaching 0 or below ends the game; a purchase may have taken it to 0.
					if (time <= 0) {
						camera.transform.position = new Vector3 (20, 20, 20);
						showWOL ("Time is out", true);
						yield break;
					} else {
						if (time <= 30) {
							if (warnCount >= 5) {
								sounds.playAudio (sounds.warn);
								warnCount = 0;
							} else
								warnCount++;
						}
					}
				}
			}
			yield return new WaitForSeconds (1);
		}
	}


	/// <summary>
	/// Keeps all four labels and the buy buttons in step with time: the bomb shows from 80 and the
	/// cross from 60, so with 70 only the cross is offered.
	/// </summary>
	public void changeTime (int count)
	{
		time += count;
		textTime1.text = time.ToString ();
		textTime2.text = time.ToString ();
		textTime3.text = time.ToString ();
		textTime4.text = time.ToString ();
		buttonBuyBomb.gameObject.SetActive (time >= weaponBombPrice);
		buttonBuyKrest.gameObject.SetActive (time >= weaponKrestPrice);
	}

	/// <summary>
	/// Shared pause and end screen: end true shows the message and hides continue, false does the
	/// reverse. The pause stops the timer, gold moves and clicks, and the camera is moved off the
	/// board.
	/// </summary>
	void showWOL (string text, bool end)
	{
		sounds.playAudio (sounds.WOl);
		canvasMain.enabled = false;
		canvasWOL.enabled = true;
		textWOLinfo.text = text;
		pause = true;
		if (end) {
			textWOLinfo.gameObject.SetActive (true);
			buttonWOLContinue.gameObject.SetActive (false);
		} else {
			textWOLinfo.gameObject.SetActive (false);
			buttonWOLContinue.gameObject.SetActive (true);
		}
		camera.transform.position = new Vector3 (60, 5, 60);
	}

	/// <summary>
	/// Charges 80 at once, then polls every 0.02 seconds until choosedCell changes, meaning a later
	/// click hit a different tile. Blocks reached by a sphere of radius 1.5, one grid step, around
	/// that tile are removed silently, then the tile itself if it is a block, with sound.
	/// </summary>
	IEnumerator activateBomb ()
	{
		if (!weaponActivated && !canvasTips.enabled) {
			sounds.playAudio (sounds.money);
			changeTime (-weaponBombPrice);
			weaponActivated = true;
			buttonBuyBomb.GetComponent<Image> ().sprite = spriteBombCH;
			GameObject tempChoosedCell = choosedCell;
			while (true) {
				if (tempChoosedCell != choosedCell) {
					Collider[] colls = Physics.OverlapSphere (choosedCell.transform.position, 1.5f);
					foreach (Collider col in colls) {
						if (col.gameObject.name == "cell_block" && col.gameObject != choosedCell) {
							cellDestroy (col.gameObject, false, false);
						}
					}
					if (choosedCell.name == "cell_block") {
						cellDestroy (choosedCell, false, true);
					}
					buttonBuyBomb.GetComponent<Image> ().sprite = spriteBomb;
					weaponActivated = false;
					yield break;
				}
				yield return new WaitForSeconds (0.02f);
			}
		}
	}

	/// <summary>
	/// Waits like the bomb but costs 60; rays of 50 units in the four grid directions from the
	/// target remove the blocks in its row and column, and the target itself is handled after the
	/// rays.
	/// </summary>
	IEnumerator activateKrest ()
	{
		if (!weaponActivated && !canvasTips.enabled) {
			sounds.playAudio (sounds.money);
			changeTime (-weaponKrestPrice);
			weaponActivated = true;
			buttonBuyKrest.GetComponent<Image> ().sprite = spriteKrestCH;
			GameObject tempChoosedCell = choosedCell;
			while (true) {
				if (tempChoosedCell != choosedCell) {
					RaycastHit[] colls = Physics.RaycastAll (choosedCell.transform.position, Vector3.left, 50);
					foreach (RaycastHit col in colls) {
						if (col.transform.gameObject.name == "cell_block") {
							cellDestroy (col.transform.gameObject, false, false);
						}
					}
					colls = Physics.RaycastAll (choosedCell.transform.position, Vector3.right, 50);
					foreach (RaycastHit col in colls) {
						if (col.transform.gameObject.name == "cell_block") {
							cellDestroy (col.transform.gameObject, false, false);
						}
					}
					colls = Physics.RaycastAll (choosedCell.transform.position, Vector3.back, 50);
					foreach (RaycastHit col in colls) {
						if (col.transform.gameObject.name == "cell_block") {
							cellDestroy (col.transform.gameObject, false, false);
						}
					}
					colls = Physics.RaycastAll (choosedCell.transform.position, Vector3.forward, 50);
					foreach (RaycastHit col in colls) {
						if (col.transform.gameObject.name == "cell_block") {
							cellDestroy (col.transform.gameObject, false, false);
						}
					}
					if (choosedCell.name == "cell_block") {
						cellDestroy (choosedCell, false, true);
					}
					buttonBuyKrest.GetComponent<Image> ().sprite = spriteKrest;
					weaponActivated = false;
					yield break;
				}
				yield return new WaitForSeconds (0.02f);
			}
		}
	}

		
	#region REKLAMA

	BannerView bannerView;

	/// <summary>
	/// Loads a banner at the bottom of the screen.
	/// </summary>
	void RequestBanner ()
	{
		string id = "YOUR_AD_UNIT_ID";
		bannerView = new BannerView (id, AdSize.Banner, AdPosition.Bottom);
		AdRequest request = new AdRequest.Builder ().Build ();
		bannerView.OnAdLeavingApplication += HandleOnAdLeavingApplication;
		bannerView.LoadAd (request);
	}

	/// <summary>
	/// Stores when the user left through the ad and removes the banner; checkIfCanShowAd reads this
	/// time on later launches.
	/// </summary>
	public void HandleOnAdLeavingApplication (object sender, System.EventArgs args)
	{
		string url = Application.persistentDataPath + "/chck.txt";
		File.WriteAllText (url, DateTime.Now.ToString ());
		bannerView.Destroy ();
	}

	bool checkIfCanShowAd ()
	{
		try {
			string url = Application.persistentDataPath + "/chck.txt";
			if (File.Exists (url)) {
				DateTime date = Convert.ToDateTime (File.ReadAllText (url));
				// Ads are shown when the stored time is 10 minutes old or more or when no file
				// exists. A file that cannot be parsed also allows ads.
				if (date.AddMinutes (10) <= DateTime.Now) {
					return true;
				} else
					return false;
			} else
				return true;
		} catch {
			return true;
		}
	}

	#endregion
}
