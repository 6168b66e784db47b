/*
 * Plays Klondike by simulated input through Harness.Do scripts: the right controller ray and
 * trigger, the index fingertip, keys, buttons and clicks. Cards are addressed by their index in
 * CreateCardsKlondike.CardsArray. Moves are found from the dealt state itself, so Pair gives a
 * legal or an illegal tableau move whatever the seed. Piles and Devices.Table turn the whole table
 * into text, so undo and restart tests compare states by string equality. Every test starts with
 * Harness.StartToGame so the Game scene is open.
 */
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>Klondike played through the Player's Game scene with the controller ray, keys and buttons.</summary>
[Collection("Engine")]
public class KlondikeTests
{
	/// <summary>
	/// The index stays tied to the same card across moves, so a card taken before a move can be
	/// checked after it.
	/// </summary>
	static ControlCardKlondike Card(int i) => CreateCardsKlondike.CardsArray[i].card.GetComponent<ControlCardKlondike>();
	static Vector3 At(int i) => CreateCardsKlondike.CardsArray[i].card.transform.position;
	/// <summary>
	/// Uses invariant formatting so the command text keeps dots as decimal separators, even after
	/// Restart switches to sv-SE.
	/// </summary>
	static string V(Vector3 p) => string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", p.x, p.y, p.z);

	/// <summary>The face-up cards that end a tableau column.</summary>
	static int[] Tops() => Enumerable.Range(0, 52).Where(i => Card(i).playing && Card(i).thelast && !Card(i).helper && !Card(i).thebase && !Card(i).flipable && Card(i).transform.childCount == 0).ToArray();

	/// <summary>Two tops where the first goes (or not) on the second by the tableau rule.</summary>
	static (int, int) Pair(bool legal) => (from a in Tops() from b in Tops()
		where a != b && (Card(a).mynumber == Card(b).mynumber - 1 && Card(a).mycolor != Card(b).mycolor) == legal select (a, b)).First();

	/// <summary>Picks up what the right ray hits at one point and lets it go over another (dragged cards move on y=1).</summary>
	static void Drag(Vector3 from, Vector3 to) =>
		Harness.Do($"ray right {V(from)} 1\nwait 0.2\nray right {V(new Vector3(to.x, 1, to.z))} 1\nwait 0.5\ntrigger right 0\nwait 2");

	/// <summary>Touches a card with the right index tip, slides it over a point and lifts the finger (the card drops).</summary>
	static void Slide(Vector3 touch, Vector3 to) =>
		Harness.Do($"finger {V(touch)}\nwait 0.1\nfinger {V(new Vector3(to.x, 0.1f, to.z))}\nwait 0.3\nfinger {V(new Vector3(to.x, 2, to.z))}\nwait 2");

	/// <summary>
	/// A click points the pressing ray at the spot, then sets the trigger to 0 with no movement in
	/// between; the 2-second wait lets the card settle before the next assertion.
	/// </summary>
	static void Click(Vector3 at) => Harness.Do($"ray right {V(at)} 1\nwait 0.2\ntrigger right 0\nwait 2");
	/// <summary>
	/// The stock lies three spacings left of x 20.45 at z 19. A click there draws three cards,
	/// which the tests see as DeckArray going from 24 to 21.
	/// </summary>
	static void Draw() => Click(new Vector3(20.45f - 3 * CreateCardsKlondike.spacing, 0, 19));
	/// <summary>
	/// This point is half a unit nearer in z than card i's centre and is used as the drop point for
	/// laying a card onto card i.
	/// </summary>
	static Vector3 Onto(int i) => At(i) - new Vector3(0, 0, 0.5f);

	/// <summary>The table without positions: every card's face, parent and pile.</summary>
	static string Piles() => Regex.Replace(Devices.Table(), @" at \([^)]*\)", "");

	[Fact]
	public void AGameDealsMovesDrawsAndUndoes()
	{
		Harness.StartToGame();
		// A fresh deal has seven column tops and 24 stock cards, the 52 less the 28 dealt to the
		// tableau.
		Assert.Equal(7, Tops().Length);
		Assert.Equal(24, CreateCardsKlondike.DeckArray.Count);

		var (a, b) = Pair(legal: true);
		Drag(At(a), Onto(b));
		Assert.Equal(Card(b).transform, Card(a).transform.parent);
		var (c, d) = Pair(legal: false);
		// The parent is recorded before the illegal drag, so the test can show the card returned
		// to its own column.
		Transform was = Card(c).transform.parent;
		Drag(At(c), Onto(d));
		Assert.Equal(was, Card(c).transform.parent);

		// This state is captured before the draw. One undo must bring back exactly this text, so
		// the three-card draw counts as a single step.
		string before = Piles();
		Draw();
		Assert.Equal(21, CreateCardsKlondike.DeckArray.Count);
		// card3 is the last of the three drawn cards, and it must be the one marked thelast.
		Assert.True(Card(CreateCardsKlondike.CardsArray.IndexOf(CreateCardsKlondike.card3)).thelast);
		Harness.Do("key u\nwait 1");
		Assert.Equal(before, Piles());
		Assert.Equal(0, Engine.ExceptionCount);
	}

	[Fact]
	public void ACardHeldOverATargetThenOverEmptyTableWithTheRayRaisedStaysAndGoesBack()
	{
		Harness.StartToGame();
		var (a, b) = Pair(legal: true);
		VariantTests.Astray(Card(a), Card(b));
	}

	[Fact]
	public void FoundationsTakeTheirSuitFromTheAceAndTheStockRecycles()
	{
		Harness.StartToGame();
		GameObject[] foundations = { null, CreateCardsKlondike.base1, CreateCardsKlondike.base2, CreateCardsKlondike.base3, CreateCardsKlondike.base4 };
		// A non-ace top is dropped on its own suit's foundation, which must refuse it. The
		// foundations array is indexed 1 to 4 by mysuite, hence the null at 0.
		int t = Tops().First(i => Card(i).mynumber != 1);
		Drag(At(t), foundations[Card(t).mysuite].transform.position);
		Assert.False(Card(t).thebase);

		while (CreateCardsKlondike.card3 == null || CreateCardsKlondike.card3.number != 1) Draw();
		int ace = CreateCardsKlondike.CardsArray.IndexOf(CreateCardsKlondike.card3), suit = Card(ace).mysuite;
		// The same touch point is used for both slides because a refused card returns to this
		// spot.
		Vector3 touch = At(ace) + new Vector3(0.35f, 0.07f, 0);
		// suit % 4 + 1 is another foundation in 1..4; for example, suit 4 gives 1. It is never the
		// ace's own foundation, so this slide is refused.
		Slide(touch, foundations[suit % 4 + 1].transform.position);
		Assert.False(Card(ace).thebase);
		Assert.Equal(2, CreateCardsKlondike.movescounter);
		Slide(touch, foundations[suit].transform.position);
		Assert.Equal(foundations[suit].transform, Card(ace).transform.parent);

		while (CreateCardsKlondike.DeckArray.Count > 0) Draw();
		Draw();
		Assert.Equal(23, CreateCardsKlondike.DeckArray.Count);
		Assert.Empty(CreateCardsKlondike.HelperArray);
		Assert.Null(CreateCardsKlondike.card3);
	}

	[Fact]
	public void EachUndoDeviceStepsBackOneMoveFlipOrDraw()
	{
		Harness.StartToGame();
		// Three snapshots are taken, one after each step: the move, the flip of the uncovered
		// card, and the draw. Each undo device below must remove exactly one step, in reverse
		// order.
		string dealt = Piles();
		var (a, b) = Pair(legal: true);
		Transform under = Card(a).transform.parent;
		Drag(At(a), Onto(b));
		string moved = Piles();
		// Clicking the card that the move left face down flips it; the undo history keeps this
		// flip as its own step.
		Click(under.position);
		Assert.False(under.GetComponent<ControlCardKlondike>().flipable);
		string flipped = Piles();
		Draw();

		// Pressing and releasing right button 1 is the controller's undo.
		Harness.Do("button right 1\nbutton right 0\nwait 1");
		Assert.Equal(flipped, Piles());
		Harness.Do("click Undo\nwait 1");
		Assert.Equal(moved, Piles());
		// z with left command is the third way to undo.
		Harness.Do("key z left_cmd\nwait 1");
		Assert.Equal(dealt, Piles());
	}

	[Fact]
	public void CtrlZUndoesADrawWholeAndAnotherModifierChangesNothing()
	{
		Harness.StartToGame();
		string dealt = Piles();
		Draw();
		string drawn = Piles();
		// z with alt must leave the table unchanged, while z with ctrl undoes the whole three-card
		// draw at once.
		Harness.Do("key z left_alt\nwait 1");
		Assert.Equal(drawn, Piles());
		Harness.Do("key z left_ctrl\nwait 1");
		Assert.Equal(dealt, Piles());
		// Drawing again after the undo gives the same table, so the undone cards went back to the
		// stock in their old order.
		Draw();
		Assert.Equal(drawn, Piles());
	}

	[Fact]
	public void QuittingSavesTheTableAndTheNextStartRestoresIt()
	{
		Harness.StartToGame();
		var (a, b) = Pair(legal: true);
		Drag(At(a), Onto(b));
		// The full table with positions is captured, so the restart must restore positions as well
		// as piles.
		string moved = Devices.Table();
		// Swedish writes a decimal comma and its own minus sign (the empty face-up stock slots are -1).
		Harness.Restart("sv-SE");
		Assert.Equal(moved, Devices.Table());
		Draw();
		string table = Devices.Table();

		// The second restart loads the state saved after the draw. One more draw then leaves 18 in
		// the stock: 24, less 3, less 3.
		Harness.Restart();
		Assert.Equal(table, Devices.Table());
		Draw();
		Assert.Equal(18, CreateCardsKlondike.DeckArray.Count);
	}

	[Fact]
	public void TheTrialEndsTheGameAtTheTwentiethMoveAndOpensAbout()
	{
		Harness.StartToGame();
		// Setting the counter to 19 makes the next legal move the twentieth, which ends the trial.
		CreateCardsKlondike.movescounter = 19;
		var (a, b) = Pair(legal: true);
		Drag(At(a), Onto(b));
		Harness.Do("wait 1");

		Assert.Equal("About", Application.loadedLevelName);
		// SavedGame is emptied when the trial ends, so nothing from the ended game is left to
		// restore.
		Assert.Equal("", PlayerPrefs.GetString("SavedGame"));

		// Quitting from About does not save the ended game for the next start.
		Harness.Do("quit");
		Assert.Equal("", PlayerPrefs.GetString("SavedGame"));
	}

	[Fact]
	public void AnUnreachableFinishableDealFallsBackToOneRandomDeal()
	{
		Harness.NewRun();
		// No finishable deal can be fetched here. The start turns the flag off and makes a single
		// deal, so there is one deck of 52 plus 12 bases and a normal stock and tableau.
		PlayerPrefs.SetInt("Finishable", 1);
		PlayerPrefs.Save();
		Harness.StartToGame(keepFiles: true);

		Assert.False(UISettings.finishable);
		Assert.Equal(52 + 12, Object.FindObjectsOfType<ControlCardKlondike>().Length);
		Assert.Equal(24, CreateCardsKlondike.DeckArray.Count);
		Assert.Equal(7, Tops().Length);
	}

	[Fact]
	public void TheUndoButtonUndoesInAGameThatIsNotKlondike()
	{
		Harness.NewRun();
		PlayerPrefs.SetInt("Level", 1);
		PlayerPrefs.Save();
		Harness.StartToGame(keepFiles: true);
		// The test picks an uncovered column card and the base whose mycolor is 4 as its target;
		// undo must return the card to its old parent.
		GameObject top = CreateCardsFreecell.CardsArray.Select(c => c.card).First(c => c.GetComponent<ControlCardFreecell>().thelast && c.transform.childCount == 0);
		Transform was = top.transform.parent;
		GameObject cell = CreateCardsFreecell.BasesArray.First(g => g.GetComponent<ControlCardFreecell>().mycolor == 4);

		Drag(top.transform.position, cell.transform.position);
		Assert.Equal(cell.transform, top.transform.parent);
		Harness.Do("click Undo\nwait 1");
		Assert.Equal(was, top.transform.parent);
	}

	[Fact]
	public void TwoFingersMovingApartZoomTheCameraIn()
	{
		Harness.StartToGame();
		// mobile is set before the touches so the frames below are handled as on a mobile device.
		PlayIntroSound.mobile = true;
		CameraControl camera = Camera.main.GetComponent<CameraControl>();
		float distance = camera.distance;
		Touch Finger(float x, TouchPhase phase) => new Touch { position = new Vector2(x, 100), phase = phase };
		Input.touches = new[] { Finger(100, TouchPhase.Began), Finger(200, TouchPhase.Began) };
		Engine.Frame();
		Input.touches = new[] { Finger(70, TouchPhase.Moved), Finger(230, TouchPhase.Moved) };
		Engine.Frame();
		// The fingers go from 100 points apart to 160 apart, and the camera distance must drop by
		// 3, compared to three decimals.
		Assert.Equal(distance - 3, camera.distance, 3);
	}
}
