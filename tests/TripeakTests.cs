/*
 * Plays Tri-Peaks, saved Level 5, through the Game scene and inspects ControlCardTripeak state.
 * thebase marks waste cards, playing marks dealt cards, flipable marks a face-down covered card,
 * and leftson and rightson are the cards that must be gone before it can flip. Top is the single
 * waste card with nothing on it, and Open is the playable peak cards. Moves use the right ray, and
 * ranks are forced with SendMessage("ApplyNumber") so a move can be made legal whatever the deal.
 * Snapshot turns cards, positions, stock and helper lists into comparable values for the save and
 * restore test.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Tri-Peaks through the Player's Game scene: the deal, the waste rule, covered cards, undo, save.</summary>
[Collection("Engine")]
public class TripeakTests
{
	/// <summary>
	/// The list is rebuilt from CardsArray on every access, so the helpers below always read the
	/// current state.
	/// </summary>
	static List<ControlCardTripeak> All => CreateCardsTripeak.CardsArray.Select(c => c.card.GetComponent<ControlCardTripeak>()).ToList();
	/// <summary>
	/// Single throws unless exactly one waste card has no card on it.
	/// </summary>
	static ControlCardTripeak Top => All.Single(c => c.thebase && c.playing && c.transform.childCount == 0);
	static List<ControlCardTripeak> Open => All.Where(c => c.playing && !c.thebase && !c.flipable).ToList();
	/// <summary>
	/// A card lies face up when its forward vector points upward.
	/// </summary>
	static bool Up(ControlCardTripeak c) => c.transform.forward.y > 0;
	/// <summary>
	/// Ranks fit when they differ by 1, or by 12 so that King and Ace meet; for example, 13 and 1
	/// fit.
	/// </summary>
	static bool Fits(int a, int b) => Math.Abs(a - b) == 1 || Math.Abs(a - b) == 12;
	/// <summary>
	/// Returns -1 for null or for a transform not in CardsArray, which Snapshot uses for missing
	/// parents and covering cards.
	/// </summary>
	static int Index(Transform t) => t ? CreateCardsTripeak.CardsArray.FindIndex(k => k.card.transform == t) : -1;
	static string P(Vector3 v) => string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", v.x, v.y, v.z);

	static void Start()
	{
		// keepFiles lets the start read the Level just saved.
		Harness.NewRun(); PlayerPrefs.SetInt("Level", 5); PlayerPrefs.Save();
		Harness.StartToGame(keepFiles: true);
	}

	/// <summary>The right ray takes the card and drops it on the waste top.</summary>
	static void Drag(ControlCardTripeak c) => Harness.Do("ray right " + P(c.transform.position) + " 1\nwait 0.2\nray right "
		+ P(Top.transform.position + new Vector3(0, 1, 0)) + " 1\nwait 0.5\ntrigger right 0\nwait 2");

	/// <summary>The right ray presses and releases on the card's far half, which no other card covers.</summary>
	static void Click(ControlCardTripeak c) => Harness.Do("ray right " + P(c.transform.position + new Vector3(0, 0, 0.8f)) + " 1\nwait 0.2\ntrigger right 0\nwait 2");

	/// <summary>
	/// The undealt card highest in y is the top of the stock, and clicking it deals one card to the
	/// waste.
	/// </summary>
	static void Deal() => Click(All.Where(c => !c.playing).OrderBy(c => c.transform.position.y).Last());

	/// <summary>
	/// UndoMove is called on the scene's CreateCardsTripeak directly rather than through an input
	/// device, then the test waits for the animation.
	/// </summary>
	static void Undo() { UnityEngine.Object.FindObjectOfType<CreateCardsTripeak>().UndoMove(); Harness.Do("wait 2"); }

	[Fact]
	public void ADealTakesALegalMoveRefusesAnotherAndUndoesAStockDeal()
	{
		Start();
		List<ControlCardTripeak> peaks = All.Where(c => c.playing && !c.thebase).ToList();
		// 28 peak cards: 18 face down with both covering cards and 10 open with none. With the one
		// face-up waste card and 23 stock cards, that makes 52.
		Assert.Equal(28, peaks.Count);
		Assert.Equal(18, peaks.Count(c => c.flipable && !Up(c) && c.leftson && c.rightson));
		Assert.Equal(10, peaks.Count(c => !c.flipable && Up(c) && !c.leftson && !c.rightson));
		Assert.Single(All, c => c.thebase && c.playing && Up(c));
		Assert.Equal(23, CreateCardsTripeak.DeckArray.Count);
		Assert.Equal(23, All.Count(c => !c.playing && !Up(c)));

		ControlCardTripeak waste = Top, legal = Open.First(c => Fits(c.mynumber, waste.mynumber));
		Drag(legal);
		Assert.True(legal.thebase);
		Assert.Same(waste.transform, legal.transform.parent);
		Assert.Same(legal, Top);

		ControlCardTripeak refused = Open.First(c => !Fits(c.mynumber, legal.mynumber));
		Vector3 at = refused.transform.position;
		Drag(refused);
		Assert.False(refused.thebase);
		Assert.True((refused.transform.position - at).magnitude < 0.05f);
		// MovesArray holds a single false entry after the legal move; the refused drag added
		// nothing.
		Assert.Equal(new[] { false }, CreateCardsTripeak.MovesArray);

		Deal();
		ControlCardTripeak dealt = Top;
		Assert.Equal(22, CreateCardsTripeak.DeckArray.Count);
		Assert.Same(legal.transform, dealt.transform.parent);
		Assert.True(Up(dealt));

		Undo();
		Assert.Equal(23, CreateCardsTripeak.DeckArray.Count);
		// The undone card is back in the stock, undealt and face down.
		Assert.False(dealt.playing || Up(dealt));
		Assert.Same(legal, Top);
		Assert.Equal(0, Engine.ExceptionCount);
	}

	[Fact]
	public void OneUpOrDownGoesOnTheWasteWithKingAndAceMeeting()
	{
		Start();
		// Forces the waste top to an Ace, so each case below runs against known ranks.
		Top.SendMessage("ApplyNumber", 1);
		ControlCardTripeak[] open = Open.ToArray();
		// (card, rank it is given, taken): Q on A refused, K on A, A on K, 3 on A refused, 2 on A.
		foreach (var (c, rank, taken) in new[] { (open[0], 12, false), (open[0], 13, true), (open[1], 1, true), (open[2], 3, false), (open[2], 2, true) })
		{
			ControlCardTripeak top = Top;
			c.SendMessage("ApplyNumber", rank);
			Drag(c);
			Assert.Equal(taken, c.thebase);
			Assert.Same(taken ? c : top, Top);
		}
		// Three of the five cases are taken, one MovesArray entry each.
		Assert.Equal(3, CreateCardsTripeak.MovesArray.Count);
	}

	[Fact]
	public void ACoveredCardFlipsOnlyOnceBothCoveringCardsAreGone()
	{
		Start();
		// The chosen covered card has a left cover that is itself open, so that cover can be
		// played at once.
		ControlCardTripeak covered = All.First(c => c.flipable && c.leftson && !c.leftson.GetComponent<ControlCardTripeak>().flipable);
		ControlCardTripeak left = covered.leftson.GetComponent<ControlCardTripeak>(), right = covered.rightson.GetComponent<ControlCardTripeak>();

		Click(covered);
		Assert.True(covered.flipable && !Up(covered));

		// Each covering card is given the rank above the waste top, so it can go whatever the deal.
		left.SendMessage("ApplyNumber", Top.mynumber % 13 + 1);
		Drag(left);
		Assert.True(left.thebase);
		Click(covered);
		Assert.True(covered.flipable && !Up(covered));
		// After one cover is gone the card still does not flip, and rightson stays set.
		Assert.Same(right.gameObject, covered.rightson);

		right.SendMessage("ApplyNumber", Top.mynumber % 13 + 1);
		Drag(right);
		Assert.True(right.thebase);
		Click(covered);
		// With both covers gone, a click turns the card face up and it joins Open.
		Assert.False(covered.flipable);
		Assert.True(Up(covered));
		Assert.Contains(covered, Open);
	}

	[Fact]
	public void QuitAndRestartGiveBackTheSameTable()
	{
		Start();
		Deal();
		// The seed-1 deal is expected to offer a playable card after one stock deal, and the
		// NotNull assertion stops the test if it does not.
		ControlCardTripeak c = Open.FirstOrDefault(k => Fits(k.mynumber, Top.mynumber));
		Assert.NotNull(c);
		Drag(c);
		Deal();
		Harness.Do("wait 2");
		var (cards, places, deck, dealt) = Snapshot();
		// At least one covered card has lost exactly one cover, so the save must keep one covering
		// card and drop the other.
		Assert.Contains(All, k => k.flipable && !k.leftson != !k.rightson);

		Harness.Restart();
		Harness.Do("wait 2");
		var (cards2, places2, deck2, dealt2) = Snapshot();
		Assert.Equal(cards, cards2);
		// Positions only need to match within 0.05, since they are written out and read back.
		for (int i = 0; i < 52; i++) Assert.True((places[i] - places2[i]).magnitude < 0.05f, i + ": " + places[i] + " " + places2[i]);
		Assert.Equal(deck, deck2);
		Assert.Equal(dealt, dealt2);
	}

	static (List<string>, List<Vector3>, int[], int[]) Snapshot()
	{
		// ix maps a stock or helper entry to its card's CardsArray index, or -1 for null.
		Func<object, int> ix = o => o == null ? -1 : Index(((CardClass)o).card.transform);
		// One line per card: rank, suit, face, five flags as T or F, then the parent and
		// covering-card indices.
		return (All.Select(c => c.mynumber + " " + c.mysuite + " " + Up(c) + " " + string.Concat(new[] { c.thelast, c.flipable, c.thebase, c.playing, c.helper }.Select(b => b ? 'T' : 'F'))
				+ " " + Index(c.transform.parent) + " " + Index(c.leftson ? c.leftson.transform : null) + " " + Index(c.rightson ? c.rightson.transform : null)).ToList(),
			All.Select(c => c.transform.position).ToList(),
			CreateCardsTripeak.DeckArray.Select(ix).ToArray(), CreateCardsTripeak.HelperArray.Select(ix).ToArray());
	}
}
