/*
 * Plays Freecell, Spider, Cruel, Canfield and Tri-Peaks by saving Level 1 to 5 and starting
 * through the Harness. Pair returns the first ordered pair of distinct cards that meets a rule, so
 * each test states the rule and the deal supplies the cards. The shared helpers reach each
 * variant's CreateCards class by reflection (CardsArray, movescounter), so Parents and
 * RestoredThenTrialEnds work for any variant. KlondikeTests also uses Astray. Settle waits out
 * animations for variants that deal over time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Freecell, Spider, Cruel, Canfield and Tri-Peaks chosen by the saved variant and played in the
/// Player's Game scene; moves are found from the dealt cards of a fixed seed.
/// </summary>
[Collection("Engine")]
public class VariantTests
{
	static void Start(int level, int seed = 1)
	{
		Harness.NewRun(); PlayerPrefs.SetInt("Level", level); PlayerPrefs.Save();
		Harness.StartToGame(keepFiles: true, seed: seed);
	}

	/// <summary>
	/// Returns the first ordered pair (x, y) with x and y distinct by Equals and fits(x, y) true;
	/// First throws if the deal has none.
	/// </summary>
	static (T, T) Pair<T>(List<T> tops, Func<T, T, bool> fits) => (from x in tops from y in tops where !x.Equals(y) && fits(x, y) select (x, y)).First();
	static List<T> All<T>(List<CardClass> cards) => cards.Select(c => c.card.GetComponent<T>()).ToList();
	/// <summary>
	/// Reflection reads the static CardsArray field of the given CreateCards type, so one helper
	/// serves every variant.
	/// </summary>
	static List<CardClass> Cards(Type create) => (List<CardClass>)create.GetField("CardsArray").GetValue(null);
	/// <summary>
	/// Each card's parent is given as an index in the same list, or -1 when the parent is not a
	/// card, such as a base; equal arrays mean the same layout.
	/// </summary>
	static int[] Parents(List<CardClass> cards) => cards.Select(c => cards.FindIndex(k => k.card.transform == c.card.transform.parent)).ToArray();
	static bool On(Component card, Component under) => card.transform.parent == under.transform;
	/// <summary>
	/// Invariant formatting keeps dots in the commands after the culture is switched to sv-SE.
	/// </summary>
	static string P(Vector3 v) => FormattableString.Invariant($"{v.x} {v.y} {v.z}");

	/// <summary>The right ray presses on the card's middle, or its far half (0.8) under another card; a
	/// pressed card follows the ray on the plane y = 1 and is let go over the target.</summary>
	static void Press(Component c, float far = 0) => Harness.Do("ray right " + P(c.transform.position + new Vector3(0, 0, far)) + " 1\nwait 0.2");
	static void Drag(Component from, Component to, float far = 0)
	{
		Press(from, far);
		// The drop point takes the target's x and z with y set to 1, the plane a pressed card
		// follows.
		Harness.Do("ray right " + P(Vector3.Scale(to.transform.position, new Vector3(1, 0, 1)) + Vector3.up) + " 1\nwait 0.5\ntrigger right 0\nwait 2");
	}

	/// <summary>Held over a target, then over empty table with the ray raised above the horizon, the card
	/// stays where the ray left the table and goes back when let go.</summary>
	internal static void Astray(Component c, Component over)
	{
		// The parent is recorded before the press, and it must be the same after the release.
		Transform from = c.transform.parent;
		Press(c);
		// The ray passes over the target, then meets the table at (20, 1, 5), then is raised off
		// the table. The card must stay within one unit of where the ray last met the plane.
		Harness.Do("ray right " + P(Vector3.Scale(over.transform.position, new Vector3(1, 0, 1)) + Vector3.up) + " 1\nwait 0.5\nray right 20 1 5 1\nwait 0.5\nray right 20 10 12\nwait 0.5");
		Assert.InRange((c.transform.position - new Vector3(20, 1, 5)).magnitude, 0, 1);
		Harness.Do("trigger right 0\nwait 2");
		Assert.Same(from, c.transform.parent);
	}

	/// <summary>The fingertip touches the card's near edge, slides it over the target and lifts.</summary>
	static void Touch(Component from, Component to)
	{
		Vector3 f = from.transform.position, t = to.transform.position;
		// The finger starts 0.9 back in z from the card's centre, at its near edge. It moves over
		// the target at the card's height, then rises to y 2, which releases the card.
		Harness.Do("finger " + P(f - new Vector3(0, 0, 0.9f)) + "\nwait 0.2\nfinger " + P(new Vector3(t.x, f.y, t.z)) + "\nwait 0.3\nfinger " + P(new Vector3(t.x, 2, t.z)) + "\nwait 2");
	}

	/// <summary>
	/// Waits at most 200 steps of 0.2 seconds, 40 seconds in all, while GameController.animating is
	/// set, with one extra second before and after.
	/// </summary>
	static void Settle() { Harness.Do("wait 1"); for (int i = 0; i < 200 && GameController.animating; i++) Harness.Do("wait 0.2"); Harness.Do("wait 1"); }

	/// <summary>Quit saves and the next start restores, where the locale writes a decimal comma (Swedish); after
	/// 19 moves the next release ends the trial in About.</summary>
	static void RestoredThenTrialEnds(Type create, int card, bool restart = true)
	{
		// The layout is recorded before the restart.
		int[] parents = Parents(Cards(create));
		if (restart) Harness.Restart("sv-SE");
		Assert.Equal(parents, Parents(Cards(create)));
		// With the counter at 19, the press and release below is the twentieth move, even though
		// the card is let go where it was picked up.
		create.GetField("movescounter").SetValue(null, 19);
		Press(Cards(create)[card].card.transform);
		Harness.Do("trigger right 0\nwait 3");
		Assert.Equal("About", Application.loadedLevelName);
		Assert.Equal(0, Engine.ExceptionCount);
	}

	[Fact]
	public void FreecellDealsMovesByColourUndoesAndRestores()
	{
		Start(1);
		var cards = All<ControlCardFreecell>(CreateCardsFreecell.CardsArray);
		// Column counts start at BasesArray[8], less each base's own Rigidbody: four columns of 7
		// and four of 6, which holds all 52 cards.
		Assert.Equal(new[] { 7, 7, 7, 7, 6, 6, 6, 6 }, CreateCardsFreecell.BasesArray.Skip(8).Select(b => b.GetComponentsInChildren<Rigidbody>().Length - 1));
		var tops = cards.Where(c => c.transform.childCount == 0).ToList();
		var (a, b) = Pair(tops, (x, y) => x.mynumber == y.mynumber - 1 && x.mycolor != y.mycolor);
		// The second pair breaks the rank rule and never moves a or b.
		var (c, d) = Pair(tops, (x, y) => x != a && x != b && x.mynumber != y.mynumber - 1);
		Transform from = a.transform.parent;
		Astray(a, b);
		// BasesArray[4] is the first of the free cells that the next test takes from
		// BasesArray[4..7].
		Astray(a, CreateCardsFreecell.BasesArray[4].transform);
		Touch(a, b);
		Assert.True(On(a, b));
		Drag(c, d);
		Assert.False(On(c, d));
		// Undo reverses the touch move; the refused drag left no step to undo.
		Harness.Do("key u\nwait 1");
		Assert.Same(from, a.transform.parent);
		RestoredThenTrialEnds(typeof(CreateCardsFreecell), cards.IndexOf(a));
	}

	[Fact]
	public void FreeCellsHoldOneCardAndEmptyCellsLimitTheRunThatMoves()
	{
		// Seed 5 gives tops that form a chain of alternating colours, a on b on c; Pair and First
		// throw if the chain is missing.
		Start(1, seed: 5);
		var tops = All<ControlCardFreecell>(CreateCardsFreecell.CardsArray).Where(c => c.transform.childCount == 0).ToList();
		var (a, b) = Pair(tops, (x, y) => x.mynumber == y.mynumber - 1 && x.mycolor != y.mycolor && tops.Any(z => z.mynumber == y.mynumber + 1 && z.mycolor != y.mycolor));
		var c = tops.First(z => z.mynumber == b.mynumber + 1 && z.mycolor != b.mycolor);
		var others = tops.Except(new[] { a, b, c }).ToList();
		var cells = CreateCardsFreecell.BasesArray.Skip(4).Take(4).ToList();
		Drag(a, b);
		// The four free cells are filled, so emptybases reads 0.
		for (int i = 0; i < 4; i++) Drag(others[i], cells[i].transform);
		Assert.Equal(0, CreateCardsFreecell.emptybases);
		// A fifth card on an occupied cell is refused, and the cell keeps its first card.
		Drag(others[4], cells[0].transform);
		Assert.Same(others[0].transform, cells[0].transform.GetChild(0));

		// With no empty cell only one card moves, so the two-card run stays; one freed cell lets it go.
		Transform from = b.transform.parent;
		// The 0.8 offset presses b's far half, the part of b that a does not cover.
		Drag(b, c, 0.8f);
		Assert.Same(from, b.transform.parent);
		// The undo takes back the last free-cell move and frees one cell; the refused moves were
		// never recorded.
		Harness.Do("key u\nwait 1");
		Assert.Equal(1, CreateCardsFreecell.emptybases);
		// With one empty cell, the two-card run of b and a can move onto c.
		Drag(b, c, 0.8f);
		Assert.True(On(b, c));
		Assert.True(On(a, b));
	}

	[Theory]
	[InlineData(1, "Freecell", 52 + 16)]
	[InlineData(2, "Spider", 104 + 18)]
	[InlineData(3, "Cruel", 52 + 5)]
	[InlineData(4, "Canfield", 52 + 9)]
	public void AnUnreachableFinishableDealFallsBackToOneRandomDeal(int level, string variant, int cardsAndBases)
	{
		Harness.NewRun(); PlayerPrefs.SetInt("Level", level); PlayerPrefs.SetInt("Finishable", 1); PlayerPrefs.Save();
		Harness.StartToGame(keepFiles: true);
		Settle();
		Assert.False(UISettings.finishable);
		// Counts cards and bases as Rigidbodies under the variant's root; the counts hold one deal
		// (Spider's 104 cards), so no second deal was added.
		Assert.Equal(cardsAndBases, GameObject.Find(variant + "(Clone)").GetComponentsInChildren<Rigidbody>().Length);
		// At least one card is listed as up, so the deal was laid out.
		Assert.Contains(" up ", Devices.Table());
		Assert.Equal(0, Engine.ExceptionCount);
	}

	/// <summary>
	/// Spider's tableau columns start at BasesArray[8]; one is subtracted for each base's own
	/// Rigidbody.
	/// </summary>
	static int[] Columns() => CreateCardsSpider.BasesArray.Skip(8).Select(b => b.GetComponentsInChildren<Rigidbody>().Length - 1).ToArray();

	[Fact]
	public void SpiderDealsTenFromTheStockAndTheControllerUndoesIt()
	{
		Start(2);
		var cards = All<ControlCardSpider>(CreateCardsSpider.CardsArray);
		// 4 × 6 + 6 × 5 = 54 cards are dealt, which leaves 50 in the stock.
		Assert.Equal(new[] { 6, 6, 6, 6, 5, 5, 5, 5, 5, 5 }, Columns());
		// The stock is shuffled: from the bottom up, few neighbours follow each other as in the unshuffled deck (2, 3, ... K, A, 2).
		var stock = CreateCardsSpider.DeckArray.Cast<CardClass>().Reverse().ToList();
		// In an unshuffled stock nearly every neighbour would follow in rank, so at most 10 such
		// pairs are allowed.
		Assert.InRange(stock.Zip(stock.Skip(1), (x, y) => y.number == x.number % 13 + 1).Count(f => f), 0, 10);
		Assert.Equal(7, GameObject.Find("Table 1").transform.localScale.x);
		var tops = cards.Where(k => k.thelast && k.playing).ToList();
		var (a, b) = Pair(tops, (x, y) => x.mynumber == y.mynumber - 1);
		var (c, d) = Pair(tops, (x, y) => x != a && x != b && y != b && x.mynumber != y.mynumber - 1);
		Astray(a, b);
		Drag(a, b);
		Assert.True(On(a, b));
		Drag(c, d);
		Assert.False(On(c, d));

		int[] columns = Columns();
		// Space deals one card to each of the ten columns, taking the stock from 50 to 40.
		Harness.Do("key space\nwait 4");
		Assert.Equal(40, CreateCardsSpider.DeckArray.Count);
		Assert.Equal(columns.Select(n => n + 1), Columns());
		// The controller undo returns all ten cards to the stock in one step.
		Harness.Do("button right 1\nbutton right 0\nwait 2");
		Assert.Equal(50, CreateCardsSpider.DeckArray.Count);
		Assert.Equal(columns, Columns());
		RestoredThenTrialEnds(typeof(CreateCardsSpider), cards.IndexOf(a));
	}

	[Fact]
	public void OnlySameSuitRunsLiftAndAFullRunGoesToItsSlot()
	{
		Start(2);
		var tops = All<ControlCardSpider>(CreateCardsSpider.CardsArray).Where(k => k.thelast && k.playing).ToList();
		var (a, b) = Pair(tops, (x, y) => x.mynumber == y.mynumber - 1 && x.mysuite == y.mysuite);
		var (c, d) = Pair(tops, (x, y) => x.mynumber == y.mynumber - 1 && x.mysuite != y.mysuite && x != b && y != a && y != b);
		Drag(a, b);
		Drag(c, d);
		// c of another suit now lies on d. Pressing d's far half must not grab d, because a run of
		// mixed suits cannot be lifted.
		Press(d, 0.8f);
		Assert.False(d.grabbed);
		Harness.Do("trigger right 0");
		// b carries a of the same suit, so b lifts and a rises with it to the drag plane.
		Press(b, 0.8f);
		Assert.True(b.grabbed);
		Assert.True(a.transform.position.y > 0.9f);
		Harness.Do("trigger right 0\nwait 2");

		// Thirteen stock cards made a King-to-Ace run of one suit, laid face up on the table.
		var run = CreateCardsSpider.DeckArray.Take(13).Select(k => ((CardClass)k).card.GetComponent<ControlCardSpider>()).ToList();
		// The first 13 stock cards are forced to ranks 13 down to 1 of suit 1, laid 0.8 apart in
		// z, and each is parented to the one before. run[0], the King, therefore carries the whole
		// run.
		for (int i = 0; i < 13; i++)
		{
			(run[i].mynumber, run[i].mysuite, run[i].playing) = (13 - i, 1, true);
			run[i].transform.position = new Vector3(20.45f, 0.05f * (i + 1), 8 - 0.8f * i);
			run[i].transform.rotation = b.transform.rotation;
			if (i > 0) run[i].transform.parent = run[i - 1].transform;
		}
		Harness.Do("wait 0.5");
		// BasesArray[0] is a run slot; afterwards it holds the 13 cards plus its own Rigidbody, 14
		// in all.
		GameObject slot = CreateCardsSpider.BasesArray[0];
		Drag(run[0], slot.transform, 0.8f);
		Assert.Equal(14, slot.GetComponentsInChildren<Rigidbody>().Length);
		Assert.DoesNotContain(run, k => k.playing);
	}

	/// <summary>Cruel's piles in dealing order, each from its bottom card up.</summary>
	static List<List<Transform>> Piles() => CreateCardsCruel.HelperArray.Where(c => c.card.transform.parent.name != "Card Cruel(Clone)")
		.Select(c => c.card.GetComponentsInChildren<Transform>().ToList()).ToList();

	[Fact]
	public void CruelDealsPilesOfFourMovesBySuitAndTheButtonUndoes()
	{
		Start(3);
		Settle();
		var cards = All<ControlCardCruel>(CreateCardsCruel.CardsArray);
		// Foundations BasesArray[1..4] each start with the Ace of its own suit, 1 to 4.
		Assert.Equal(new[] { 1, 2, 3, 4 }, CreateCardsCruel.BasesArray.Skip(1).Select(f => f.GetComponentsInChildren<ControlCardCruel>().Single(k => k.mynumber == 1).mysuite));
		// Twelve piles of four make 48 cards, the 52 less the four Aces.
		Assert.Equal(Enumerable.Repeat(4, 12), Piles().Select(p => p.Count));
		var tops = cards.Where(k => k.thelast && !k.thebase).ToList();
		var (a, b) = Pair(tops, (x, y) => x.mynumber == y.mynumber - 1 && x.mysuite == y.mysuite);
		var (c, d) = Pair(tops, (x, y) => x.mynumber == y.mynumber - 1 && x.mysuite != y.mysuite);
		Transform from = a.transform.parent;
		Drag(c, d);
		Assert.False(On(c, d));
		Astray(a, b);
		Drag(a, b);
		Assert.True(On(a, b));
		Harness.Do("click Undo\nwait 2");
		Assert.Same(from, a.transform.parent);
		RestoredThenTrialEnds(typeof(CreateCardsCruel), cards.IndexOf(a));
	}

	[Fact]
	public void CruelRedealKeepsThePileOrderInFoursAndUndoes()
	{
		Start(3);
		Settle();
		var two = All<ControlCardCruel>(CreateCardsCruel.CardsArray).First(k => k.thelast && !k.thebase && k.mynumber == 2);
		// BasesArray is indexed by mysuite, so the 2 goes on its own Ace.
		Drag(two, CreateCardsCruel.BasesArray[two.mysuite].transform);
		Assert.True(two.thebase);
		var piles = Piles();

		Harness.Do("key space");
		Settle();
		// The redeal keeps the card order across piles. With one card gone to a foundation there
		// are 47 cards left: eleven piles of four and a last pile of three.
		Assert.Equal(piles.SelectMany(p => p), Piles().SelectMany(p => p));
		Assert.Equal(new[] { 4, 4, 4, 4, 4, 4, 4, 4, 4, 4, 4, 3 }, Piles().Select(p => p.Count));
		Harness.Do("key u\nwait 2");
		// Undo restores the old piles, compared pile by pile.
		Assert.Equal(piles, Piles());
	}

	/// <summary>
	/// Playable tableau tops exclude foundation, helper and reserve cards.
	/// </summary>
	static List<ControlCardCanfield> Tableau(List<ControlCardCanfield> cards) => cards.Where(k => k.thelast && k.playing && !k.thebase && !k.helper && !k.reserve).ToList();

	[Fact]
	public void CanfieldDealsTheReserveDrawsThreeAndCountsItsOwnMoves()
	{
		Start(4);
		var cards = All<ControlCardCanfield>(CreateCardsCanfield.CardsArray);
		// 13 reserve cards with exactly one top, and every card marked thelast has been dealt.
		Assert.Equal(13, cards.Count(k => k.reserve));
		Assert.Single(cards, k => k.reserve && k.thelast);
		Assert.DoesNotContain(cards, k => !k.playing && k.thelast);

		Harness.Do("key space\nwait 4");
		// Space draws three, so the stock went from 34 to 31 and only the third drawn card is
		// playable.
		Assert.Equal(31, CreateCardsCanfield.DeckArray.Count);
		Assert.Equal(new[] { false, false, true }, new[] { CreateCardsCanfield.card1, CreateCardsCanfield.card2, CreateCardsCanfield.card3 }
			.Select(k => k.card.GetComponent<ControlCardCanfield>().thelast));

		var tops = Tableau(cards);
		// Canfield's tableau wraps, so a King may go on an Ace.
		var (a, b) = Pair(tops, (x, y) => x.mycolor != y.mycolor && (x.mynumber == y.mynumber - 1 || x.mynumber == 13 && y.mynumber == 1));
		var (c, d) = Pair(tops, (x, y) => x != a && x != b && y != b && x.mynumber != y.mynumber - 1);
		Transform from = a.transform.parent;
		Drag(a, b);
		Assert.True(On(a, b));
		Drag(c, d);
		Assert.False(On(c, d));
		// The counter is read from CreateCardsCanfield, which keeps its own count apart from
		// Klondike's.
		Assert.Equal(3, CreateCardsCanfield.movescounter);
		// Command-z undoes the legal move.
		Harness.Do("key z left_cmd\nwait 2");
		Assert.Same(from, a.transform.parent);
		Astray(a, b);
		RestoredThenTrialEnds(typeof(CreateCardsCanfield), cards.IndexOf(a));
	}

	[Fact]
	public void CanfieldFoundationsStartAtTheStarterAndWrapAndTheReserveFillsAColumn()
	{
		// Seed 39 gives a tableau card of the starter's rank; First throws otherwise.
		Start(4, seed: 39);
		var cards = All<ControlCardCanfield>(CreateCardsCanfield.CardsArray);
		int starter = CreateCardsCanfield.firstnumber;
		var foundations = CreateCardsCanfield.BasesArray.Skip(1).Take(4).Select(f => f.GetComponent<ControlCardCanfield>()).ToList();
		// Each foundation base carries the rank below the starter, so the starter is the first
		// card it accepts.
		Assert.All(foundations, f => Assert.Equal(starter - 1, f.mynumber));
		Assert.Single(cards, k => k.thebase && k.playing && k.mynumber == starter);
		var same = Tableau(cards).First(k => k.mynumber == starter);
		// The other card is not of the starter's rank, and its foundation holds only the base, so
		// the drag must be refused.
		var other = Tableau(cards).First(k => k.mynumber != starter && foundations[k.mysuite - 1].transform.childCount == 1);
		Drag(other, foundations[other.mysuite - 1]);
		Assert.False(other.thebase);

		Transform column = same.transform.parent;
		// lastreserve is the reserve's top card. When the starter leaves its column, that card
		// fills the column and the card beneath it becomes lastreserve.
		GameObject reserve = ControlCardCanfield.lastreserve;
		Transform under = reserve.transform.parent;
		Drag(same, foundations[same.mysuite - 1]);
		Assert.True(same.thebase);
		Assert.Same(column, reserve.transform.parent);
		Assert.False(reserve.GetComponent<ControlCardCanfield>().reserve);
		Assert.Same(under.gameObject, ControlCardCanfield.lastreserve);

		// An Ace follows a King of its suit.
		(same.mynumber, other.mysuite, other.mynumber) = (13, same.mysuite, 1);
		Drag(other, same);
		Assert.True(On(other, same));
		Assert.True(other.thebase);
	}

	[Fact]
	public void TripeakPlaysByFingertipAndTheButtonUndoesOnAWideTable()
	{
		Start(5);
		Assert.Equal((7f, 60f), (GameObject.Find("Table 1").transform.localScale.x, GameObject.Find("Spot Light").GetComponent<Light>().spotAngle));
		var cards = All<ControlCardTripeak>(CreateCardsTripeak.CardsArray);
		var waste = cards.Single(k => k.thebase);
		var open = cards.Where(k => k.playing && !k.thebase && !k.flipable).ToList();
		// A difference of 1, or 12 for King and Ace, leaves remainder 1 modulo 11; for example, 12
		// % 11 = 1.
		var a = open.First(k => Math.Abs(k.mynumber - waste.mynumber) % 11 == 1);
		var c = open.First(k => k != a && Math.Abs(k.mynumber - a.mynumber) % 11 != 1);
		Touch(a, waste);
		Assert.True(On(a, waste));
		Drag(c, a);
		Assert.False(c.thebase);
		Harness.Do("click Undo\nwait 2");
		Assert.False(a.thebase);
		Assert.Single(waste.GetComponentsInChildren<ControlCardTripeak>());
		// restart is false, so the parent layout is compared without a restart and only the trial
		// end is checked, with c pressed as the twentieth move.
		RestoredThenTrialEnds(typeof(CreateCardsTripeak), cards.IndexOf(c), restart: false);
	}
}
