using System;
using System.IO;
using System.Linq;
using GoogleMobileAds.Api;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

// Each job of shared/jobs.md played through the example's scene and commands, on the board of seed 1.
public class jobs
{
	StringWriter console = new StringWriter ();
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
		UnityEngine.Random.InitState (1);
		game.start ();
	}

	int time => int.Parse (main.Instance.textTime1.text);

	int tiles => Enumerable.Range (0, 128).Count (i => game.tile (i / 8, i % 8) != null);

	int played (string sound)
	{
		return console.ToString ().Split ('\n').Count (l => l == "sound " + sound);
	}

	int explosions (int column, int row)
	{
		return Engine.scene.Count (g => g.name == "explosion(Clone)" && g.transform.position == new Vector3 (1.5f * column, 0, 1.5f * row));
	}

	void name (string name, params (int column, int row)[] slots)
	{
		foreach ((int column, int row) in slots)
			game.tile (column, row).name = name;
	}

	void clear (params (int column, int row)[] slots)
	{
		foreach ((int column, int row) in slots)
			main.Instance.cellDestroy (game.tile (column, row), false, false);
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
		Assert.Equal (128, cells.Count (c => c != '.'));
		Assert.All (cells.GroupBy (c => c), g => Assert.Equal (0, g.Count () % 2));
		Assert.True (main.Instance.border != null);
		game.run ("wait 1");
		Assert.True (main.Instance.border == null);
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
		game.start ();
		Assert.DoesNotContain ("tips", game.board ());
	}
}
