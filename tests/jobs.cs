/*
 * Plays the game through game.run and checks the result with game.board, main.Instance and the
 * captured console output. Each test gets a fresh instance, with its own console capture and its
 * own empty temporary save folder. start() seeds Random with 1 before building, so every test
 * begins on the same board. The helpers rename tiles to force pairs or blocks, remove tiles
 * through main.cellDestroy, and count the "sound" lines that the audio prints. All tests share the
 * static engine state, which is why the assembly turns off parallel runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GoogleMobileAds.Api;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

// Each job of shared/jobs.md played through the example's scene and commands, on the board of seed 1.
public class jobs
{
	StringWriter console = new StringWriter ();
	/// <summary>
	/// A new temporary folder for each test keeps the record, ad-timer and first-launch files from
	/// carrying over between tests.
	/// </summary>
	string data = Directory.CreateTempSubdirectory ().FullName;

	public jobs ()
	{
		Console.SetOut (console);
		Application.persistentDataPath = data;
	}

	void start (bool firstLaunch = false)
	{
		if (!firstLaunch)
			File.WriteAllText (data + "/frst.txt", "1");
		// Seeded before game.start, because the board is dealt while the level is being built.
		UnityEngine.Random.InitState (1);
		game.start ();
	}

	int time => int.Parse (main.Instance.textTime1.text);

	/// <summary>
	/// Index i covers column i/8 (0..15) and row i%8 (0..7): i = 13 is column 1, row 5.
	/// </summary>
	int tiles => Enumerable.Range (0, 128).Count (i => game.tile (i / 8, i % 8) != null);

	int played (string sound)
	{
		return console.ToString ().Split ('\n').Count (l => l == "sound " + sound);
	}

	int explosions (int column, int row)
	{
		// Destroyed explosions leave the scene at the end of their frame, so only live ones are
		// counted.
		return Engine.scene.Count (g => g.name == "explosion(Clone)" && g.transform.position == new Vector3 (1.5f * column, 0, 1.5f * row));
	}

	void name (string name, params (int column, int row)[] slots)
	{
		// Renaming is how the tests set what a tile is. Every slot named must still hold a tile,
		// or this throws.
		foreach ((int column, int row) in slots)
			game.tile (column, row).name = name;
	}

	void clear (params (int column, int row)[] slots)
	{
		foreach ((int column, int row) in slots)
			main.Instance.cellDestroy (game.tile (column, row), false, false);
		// Destroy only takes effect at the end of a frame, so tile() keeps finding the cleared
		// tiles until this frame has run.
		Engine.Frame ();
	}

	void match ((int column, int row) first, (int column, int row) second)
	{
		game.run ($"tap {first.column} {first.row}");
		game.run ($"tap {second.column} {second.row}");
	}

	[Fact]
	public void start_lays_out_pairs_zooms_and_counts_down ()
	{
		start (true);
		string cells = string.Concat (game.board ().Split ('\n').Take (8));
		// 16 × 8 = 128 slots, all filled, and every character, blocks included, appears an even
		// number of times.
		Assert.Equal (128, cells.Count (c => c != '.'));
		Assert.All (cells.GroupBy (c => c), g => Assert.Equal (0, g.Count () % 2));
		Assert.True (main.Instance.border != null);
		game.run ("wait 1");
		Assert.True (main.Instance.border == null);
		// On a first launch the tips are still open, so the clock holds at 100. After the three
		// tips are dismissed, five seconds take it to 95.
		Assert.Equal (100, time);
		for (int i = 0; i < 3; i++)
			game.run ("press tip");
		game.run ("wait 5");
		Assert.Equal (95, time);
	}

	[Fact]
	public void tips_show_on_first_launch_only_and_hold_the_game ()
	{
		start (true);
		Assert.Contains ("tips tip1", game.board ());
		// A tap while tips are showing gives no click and costs no time.
		game.run ("tap 1 0");
		game.run ("wait 2");
		Assert.Equal (100, time);
		Assert.Equal (0, played ("click"));
		game.run ("press tip");
		Assert.Contains ("tips tip2", game.board ());
		game.run ("press tip");
		Assert.Contains ("tips tip3", game.board ());
		game.run ("press tip");
		Assert.DoesNotContain ("tips", game.board ());
		// frst.txt now exists, so reloading shows no tips.
		game.start ();
		Assert.DoesNotContain ("tips", game.board ());
	}

	[Fact]
	public void matching_pair_leaves_and_other_pictures_are_refused ()
	{
		start ();
		name ("cell_3", (0, 0), (0, 1));
		name ("cell_4", (1, 0));
		name ("cell_5", (1, 1));
		int before = time;
		double clock = Engine.time;
		match ((0, 0), (0, 1));
		Assert.True (game.tile (0, 0) == null && game.tile (0, 1) == null);
		Assert.Equal (1, explosions (0, 0));
		Assert.Equal (1, explosions (0, 1));
		// Steps frames until a full second of engine time has passed since the match began.
		while (Engine.time < clock + 1 - 1e-6)
			Engine.Frame ();
		// A pair adds 4 and the second that passed takes 1, so 100 becomes 103.
		Assert.Equal (before + 4 - 1, time);
		match ((1, 0), (1, 1));
		Assert.Equal (1, played ("wrong"));
		Assert.True (game.tile (1, 0) != null && game.tile (1, 1) != null);
		Assert.Null (main.Instance.startCell);
	}

	[Fact]
	public void third_pair_brings_a_new_pair_off_the_slots_just_emptied ()
	{
		start ();
		// Three pairs go from columns 0, 1 and 2, so 128 − 6 = 122. A new pair then lands, giving
		// 124, on two of the four slots freed by the first two pairs and not on the third pair's
		// slots.
		for (int column = 0; column < 3; column++) {
			name ("cell_3", (column, 0), (column, 1));
			match ((column, 0), (column, 1));
		}
		Assert.Equal (124, tiles);
		Assert.True (game.tile (2, 0) == null && game.tile (2, 1) == null);
		GameObject[] landed = new[] { game.tile (0, 0), game.tile (0, 1), game.tile (1, 0), game.tile (1, 1) }.Where (t => t != null).ToArray ();
		Assert.Equal (2, landed.Length);
		Assert.Equal (landed [0].name, landed [1].name);
	}

	int win ()
	{
		name ("cell_3", (0, 0), (0, 1));
		// Indexes 2..127 cover every slot except (0,0) and (0,1): index 2 is (0,2) and 127 is
		// (15,7). Blocks stay, and the last pair is matched last.
		clear (Enumerable.Range (2, 126).Select (i => (i / 8, i % 8)).Where (s => game.tile (s.Item1, s.Item2).name != "cell_block").ToArray ());
		match ((0, 0), (0, 1));
		return time;
	}

	[Fact]
	public void win_shows_the_score_keeps_the_record_and_stops_the_game ()
	{
		start ();
		int score = win ();
		Assert.Contains ("Congratulations! Score: " + score + Environment.NewLine + "New record!", game.board ());
		// The record is saved as plain text in rcrd.txt.
		Assert.Equal (score.ToString (), File.ReadAllText (data + "/rcrd.txt"));
		game.run ("wait 25");
		Assert.Equal (score, time);
		Assert.Contains ("Congratulations! Score: " + score, game.board ());
		game.run ("hold");
		game.run ("press continue");
		// Runs on a task with a 10 s real-time limit, so the test fails rather than hangs if the
		// twenty-second wait never returns.
		Assert.True (Task.Run (() => game.run ("wait 20")).Wait (10000));
		Assert.DoesNotContain ("gold", game.board ());
		game.start ();
		// The second game starts 10 lower, so its score falls short of the saved record.
		main.Instance.changeTime (-10);
		win ();
		Assert.Contains ("Record: " + score, game.board ());
	}

	[Fact]
	public void block_costs_40_and_a_purchase_to_0_ends_the_game ()
	{
		start ();
		name ("cell_block", (0, 0));
		// 100 − 61 = 39, one short of the 40 a block costs, so the tap is refused. Adding 1 makes
		// it exactly 40, and clearing the block takes the clock to 0.
		main.Instance.changeTime (-61);
		game.run ("tap 0 0");
		Assert.True (game.tile (0, 0) != null);
		Assert.Equal (39, time);
		main.Instance.changeTime (1);
		game.run ("tap 0 0");
		Assert.True (game.tile (0, 0) == null);
		Assert.Equal (0, time);
		game.run ("wait 1");
		Assert.Contains ("Time is out", game.board ());
	}

	[Fact]
	public void one_turn_path_through_the_second_corner_is_found ()
	{
		start ();
		name ("cell_3", (1, 1), (3, 3));
		// (1,3) is emptied too, but (1,2) and (2,3) still hold tiles, so the only open route runs
		// through (3,1), then (3,2), to (3,3).
		clear ((1, 3), (3, 1), (2, 1), (3, 2));
		match ((1, 1), (3, 3));
		Assert.True (game.tile (1, 1) == null && game.tile (3, 3) == null);
	}

	[Fact]
	public void two_turn_path_turning_at_the_origin_is_found ()
	{
		start ();
		name ("cell_3", (0, 1), (2, 1));
		name ("cell_4", (1, 1));
		// (1,1) keeps another picture between the pair, so the path must go down to (0,0), along
		// row 0 to (2,0), and back up to (2,1).
		clear ((0, 0), (1, 0), (2, 0));
		match ((0, 1), (2, 1));
		Assert.True (game.tile (0, 1) == null && game.tile (2, 1) == null);
	}

	[Fact]
	public void leaving_through_the_banner_holds_ads_back_ten_minutes ()
	{
		// shown is static and would otherwise carry over from an earlier test.
		BannerView.shown = null;
		start ();
		Assert.NotNull (BannerView.shown);
		game.run ("ad");
		Assert.Null (BannerView.shown);
		// Convert.ToDateTime reads with the current culture, the same one DateTime.ToString writes
		// with.
		Assert.True (DateTime.Now - Convert.ToDateTime (File.ReadAllText (data + "/chck.txt")) < TimeSpan.FromMinutes (1));
		game.start ();
		Assert.Null (BannerView.shown);
		// Eleven minutes back is past the ten-minute hold, so the next start shows a banner again.
		File.WriteAllText (data + "/chck.txt", DateTime.Now.AddMinutes (-11).ToString ());
		game.start ();
		Assert.NotNull (BannerView.shown);
	}

	[Fact]
	public void bomb_blows_up_the_adjacent_blocks_and_a_tapped_block_once ()
	{
		start ();
		// The tapped block at (5,3) has blocks on three sides and a picture at (6,3), plus two
		// diagonal blocks. Exactly four tiles go: the tapped block and its three blocked
		// neighbours.
		name ("cell_block", (5, 3), (4, 3), (5, 2), (5, 4), (4, 2), (6, 4));
		name ("cell_3", (6, 3));
		int before = tiles;
		game.run ("press bomb");
		// 100 drops to 20, so the bomb cost 80. The second press, with only 20 left, is refused.
		Assert.Equal (20, time);
		game.run ("tap 5 3");
		Assert.Equal (before - 4, tiles);
		Assert.True (game.tile (5, 3) == null && game.tile (4, 3) == null && game.tile (5, 2) == null && game.tile (5, 4) == null);
		Assert.Equal (1, explosions (5, 3));
		Assert.Equal (1, played ("cellDestroy"));
		game.run ("press bomb");
		Assert.Equal (20, time);
	}

	[Fact]
	public void cross_clears_the_blocks_in_the_row_and_column ()
	{
		start ();
		name ("cell_3", (5, 3));
		name ("cell_block", (0, 3), (5, 7), (6, 4));
		// Column 5 and row 3 together make 16 + 8 − 1 = 23 slots. The cross must remove every
		// block among them and nothing else.
		var lines = Enumerable.Range (0, 128).Select (i => (column: i / 8, row: i % 8)).Where (s => s.column == 5 || s.row == 3).ToArray ();
		int blocks = lines.Count (s => game.tile (s.column, s.row).name == "cell_block");
		int before = tiles;
		game.run ("press krest");
		// 100 drops to 40, so the cross costs 60.
		Assert.Equal (40, time);
		game.run ("tap 5 3");
		Assert.Equal (before - blocks, tiles);
		Assert.All (lines, s => Assert.NotEqual ("cell_block", game.tile (s.column, s.row)?.name));
	}

	[Fact]
	public void last_thirty_seconds_warn_every_sixth_second_then_time_is_out ()
	{
		start ();
		// 100 − 70 = 30. After 29 seconds one is left and five warnings have played; one more
		// second runs out the time.
		main.Instance.changeTime (-70);
		game.run ("wait 29");
		Assert.Equal (5, played ("warn"));
		Assert.DoesNotContain ("Time is out", game.board ());
		game.run ("wait 1");
		Assert.Contains ("Time is out", game.board ());
	}

	[Fact]
	public void holding_opens_the_pause_menu ()
	{
		start ();
		game.run ("hold");
		Assert.Contains ("menu continue restart exit", game.board ());
		int paused = time;
		game.run ("wait 3");
		Assert.Equal (paused, time);
		game.run ("press continue");
		game.run ("wait 1");
		Assert.Equal (paused - 1, time);
		Assert.DoesNotContain ("menu", game.board ());
		string board = game.board ();
		game.run ("hold");
		game.run ("press restart");
		Assert.Equal (100, time);
		// Restart does not reseed Random, so the new deal differs from the old one.
		Assert.NotEqual (board.Split ('\n').Take (8), game.board ().Split ('\n').Take (8));
		game.run ("hold");
		game.run ("press exit");
		Assert.True (Engine.quit);
	}

	[Fact]
	public void gold_marks_a_tile_and_goes_with_it ()
	{
		start ();
		Vector3 mark = main.Instance.goldCellPlane.transform.position;
		// The slot next to the gold tile is the one above it, or the one below it on the top row.
		// It gets the gold tile's picture, so the two can be matched.
		int column = (int)(mark.x / 1.5f), row = (int)(mark.z / 1.5f), next = row == 7 ? 6 : row + 1;
		GameObject gold = game.tile (column, row);
		Assert.Equal (main.Instance.goldCell, gold);
		Assert.NotEqual ("cell_block", gold.name);
		Assert.Contains ($"gold {column} {row}", game.board ());
		name (gold.name, (column, next));
		match ((column, row), (column, next));
		Assert.DoesNotContain ("gold", game.board ());
		game.run ("wait 20");
		Assert.Contains ("gold", game.board ());
	}
}
