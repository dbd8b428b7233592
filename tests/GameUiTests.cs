/*
 * Tests for the boarding dialog, the build queue entries, the mouse cursor helper and the survey
 * choices, each run against a scene built with the Scene and UnityHost helpers. Every test calls
 * Reset, builds only the objects its script reads, calls the script's handlers directly the way UI
 * events would, and then checks fields, colours, `Time.timeScale` and the host's `errors` list.
 * The boarding tests share the fields that `Boarding` fills, and the survey tests share `survey`,
 * `q1` and `q2`. xUnit makes a new instance of the class for each test, so none of this state
 * carries from one test to the next.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Scene;
using static UnityEngine.UnityHost;
using Phase = BuildTurretScript.BuildPhase;
using Q = LanriTo.SurveyService.Question;
using Cur = MouseCursorHelper.MouseCursor;

// The boarding dialog, build queue entry, mouse cursor, survey choice.
public class GameUiTests
{
	/// <summary>
	/// Filled by `Boarding` and read afterwards by the boarding tests' assertions.
	/// </summary>
	ShipUnit ship;
	playerHangar hangar;
	GameObject menu, button;
	BoardingConfirm board;

	// Opened for a ship, its second focus button picked, the game paused.
	void Boarding(int marines)
	{
		// The ship's `amountMarines` is the crew the dialog offers to send and then takes the sent
		// marines from.
		ship = Add<ShipUnit>(new GameObject("Ship"), "ShipSprite");
		ship.amountMarines = marines;
		// The hangar's `fighterPrefab` is set inside its setup callback and handed to `Prefab`.
		// The confirm test later expects one launched fighter from this hangar.
		hangar = Add<playerHangar>("Hangar", null, h => Prefab(null, h.fighterPrefab = new GameObject("Boarder")));
		var buttons = new GameObject("Buttons");
		Child("Focus0", buttons.transform);
		// The selected focus button is the second child of Buttons. That is index 1, the same
		// position the hangar holds in `focusHangarsList` below. The confirm test expects its
		// Image to take `focusedColor`, and the cancel test expects its Toggle to turn off.
		button = Add<Image>(buttons, "Focus1").gameObject;
		button.AddComponent<Toggle>().isOn = true;
		menu = new GameObject("Menu");
		// The first list entry is a bare object, which places the hangar at index 1. Yellow (1, 1,
		// 0) is the colour the confirm test expects on the button.
		Add<FocusController>("Focus", null, f => { f.focusHangarsList.AddRange(new[] { new GameObject(), hangar.gameObject }); f.focusedColor = C(1, 1, 0); });
		// The darkening panel is named Dark so the cancel test can look it up. `GameObject.Find`
		// skips inactive objects, so that check passes whether the panel is hidden or destroyed.
		Add<UIVisibilityManager>("UI", null, u => { u.boardingConfirmMenu = menu; u.darkeningPanel = new GameObject("Dark"); });
		Add<PauseScript>("Pause");
		board = Add<BoardingConfirm>("Boarding", null, b =>
		{
			b.selectedFocusButton = button; b.targetUnit = new GameObject("Target"); b.parentShipSpriteToHangar = ship.gameObject;
			b.amountMarinesNumberText = Add<Text>(menu, "Number"); b.amountMarinesToSendText = Add<Text>(menu, "Send");
			b.marinesAmountSlider = Add<Slider>(menu, "Slider"); b.marinesTooLow = Child("TooLow", menu.transform);
		});
		// Fills the number text, the send text and the slider from the ship's crew. With 12
		// marines it shows 12, presets 6 to send, and sets the slider to 6 with a maximum of 11.
		board.SetConfirmInformation();
		// The dialog is treated as opened during a pause, so the tests can see confirm or cancel
		// set the time scale back to 1.
		Time.timeScale = 0;
	}

	string Sending => board.amountMarinesToSendText.text;
	Slider Bar => board.marinesAmountSlider;

	[Fact]
	public void BoardingSendsMarinesThroughHangarAndUnpauses()
	{
		Reset();
		Boarding(12);
		// 12 marines: half of them, 6, are preset. The slider stops at 11, one below the crew.
		Assert.Equal(("12", "6", 6f, 11f), (board.amountMarinesNumberText.text, Sending, Bar.value, Bar.maxValue));
		Bar.value = 9;
		// Setting `Bar.value` in code does not refresh the text here, so the handler the slider
		// would call is invoked by hand.
		board.OnSliderValueChanged();
		Assert.Equal("9", Sending);
		board.OnClickBoardingConfirm();
		// Sending 9 of 12 leaves 3 aboard and hands 9 to the hangar for its boarder.
		Assert.Equal((3, 9, C(1, 1, 0)), (ship.amountMarines, hangar.amountMarinesForBoarder, button.GetComponent<Image>().color));
		Assert.True(!menu.activeSelf && Time.timeScale == 1);
		// The launch itself only shows after a frame: `launchedFighters` then holds one entry
		// whose value is the target unit.
		Frame();
		Assert.Same(board.targetUnit, hangar.launchedFighters.Single().Value);
		Assert.Empty(errors);
	}

	[Fact]
	public void FiveMarinesOnlyWarnAndCancelCloses()
	{
		Reset();
		Boarding(5);
		board.OnClickBoardingConfirm();
		// With 5 marines, confirm only shows the warning. The menu stays open, the crew stays at
		// 5, nothing is launched and the game stays paused.
		Assert.True(board.marinesTooLow.activeSelf && menu.activeSelf && ship.amountMarines == 5 && !hangar.launchFighter && Time.timeScale == 0);
		board.OnClickBoardingCancel();
		// Cancel undoes the whole dialog: the warning, the focus toggle, the menu and the
		// darkening panel, and then the test checks that time runs again.
		Assert.False(board.marinesTooLow.activeSelf || button.GetComponent<Toggle>().isOn || menu.activeSelf || GameObject.Find("Dark") != null);
		Assert.Equal(1, Time.timeScale);
	}

	[Theory]
	[InlineData(11, 50, 5)]
	[InlineData(10, 75, 7)]
	[InlineData(11, 100, 11)]
	public void BoardingPresetsRoundDown(int marines, int percent, int sent)
	{
		Reset();
		Boarding(marines);
		// The handler name is built from the percent, for example OnClick75PercentButton. A
		// missing name would make `GetMethod` return null, and `Invoke` would then throw.
		typeof(BoardingConfirm).GetMethod($"OnClick{percent}PercentButton").Invoke(board, null);
		// The text shows the rounded-down preset while the slider is held at crew minus one. For
		// example, 75% of 10 is 7.5 and shows 7, and 100% of 11 shows 11 while the slider sits at
		// 10.
		Assert.Equal((sent.ToString(), System.Math.Min(sent, marines - 1f)), (Sending, Bar.value));
	}

	[Fact]
	public void HeldButtonsStopAtCrewAndAtOne()
	{
		Reset();
		Boarding(8);
		// Holding plus is driven by frames, not by repeated calls. The shown count goes up while
		// the button is held.
		board.OnPressPlusButton();
		Run(0.5f, 0.25f);
		Assert.Equal("7", Sending);
		Run(2);
		Assert.Equal("8", Sending);
		// Plus is released before minus is pressed, so only one button is held at a time.
		board.OnReleasePlusButton();
		board.OnPressMinusButton();
		Run(3);
		// However long minus is held, the count and the slider both stop at 1. Plus, in the same
		// way, stopped at the full crew of 8.
		Assert.Equal(("1", 1f), (Sending, Bar.value));
	}

	// Two entries drawn into the queue's content.
	static BuildQueueItem[] Queue(Phase phase)
	{
		var content = new GameObject("Content");
		var builder = Add<BuildTurretScript>("Builder", null, b => b.buildPhase = phase);
		Add<UnitInformation>("Info", null, u => { u.buildQueueContentParent = content; u.selectedBuildTurret = builder; });
		var unit = new GameObject("Unit");
		unit.AddComponent<SpriteRenderer>().color = C(1, 0, 0);
		Add<SpriteRenderer>(Child("Body", unit.transform), "Gun");
		// Entry 0 is the head of the queue, the one the builder's phase can lock.
		return new[] { 0, 1 }.Select(i =>
		{
			var e = Add<BuildQueueItem>("Entry", content.transform, e =>
			{
				e.button = e.gameObject.AddComponent<Button>();
				e.gameObject.AddComponent<Image>();
				Add<DrawSprites>(e.gameObject, "QueueItem");
				// The icon starts inactive so the lock test can see the head switch it on.
				Child("UnderConstructionIcon", e.transform).SetActive(false);
			});
			// Each entry is given the unit and its index in the queue, and draws the unit's
			// sprites into its QueueItem child.
			e.SetAndDrawUnitItem(unit, i);
			return e;
		}).ToArray();
	}

	[Fact]
	public void QueueEntryDrawsUnitAndIsSelected()
	{
		Reset();
		BuildQueueItem[] q = Queue(Phase.Building);
		BuildQueueItem head = q[0], next = q[1];
		Transform drawn = next.transform.Find("QueueItem");
		// QueueItem gets one child per drawn sprite, named after the sprite's object and placed
		// flat under it, so Body does not appear between Unit and Gun.
		Assert.Equal(new[] { "Unit", "Gun" }, drawn.Cast<Transform>().Select(t => t.name));
		// The drawn Image takes its colour from the unit's SpriteRenderer.
		Assert.Equal(C(1, 0, 0), drawn.GetChild(0).GetComponent<Image>().color);
		next.OnClickItemButton();
		ColorBlock colors = next.button.colors;
		// The clicked entry's Image takes its button's `pressedColor`, and the other entry is set
		// back to `highlightedColor`.
		Assert.Equal((colors.pressedColor, colors.highlightedColor), (next.GetComponent<Image>().color, head.GetComponent<Image>().color));
		Assert.Same(next.gameObject, UnitInformation.instance.selectedBuildQueueItem);
		// The selection is stored on the `UnitInformation` instance, both as the entry's object
		// and as its queue index.
		Assert.Equal(1, UnitInformation.instance.selectedBuildQueueItemIndex);
		Assert.Empty(errors);
	}

	[Theory]
	[InlineData(Phase.Idle, false)]
	[InlineData(Phase.Building, true)]
	[InlineData(Phase.Completed, true)]
	public void HeadLockedOnlyWhileBuildingOrCompleted(Phase phase, bool locked)
	{
		Reset();
		BuildQueueItem[] q = Queue(phase);
		BuildQueueItem head = q[0];
		// While the builder is Building or Completed, the head is marked under construction, its
		// button stops being interactable and its icon is shown. In Idle all three stay off.
		Assert.Equal((locked, !locked, locked), (head.underConstruction, head.button.interactable, head.transform.Find("UnderConstructionIcon").gameObject.activeSelf));
		Assert.False(q[1].underConstruction);
		head.OnClickItemButton();
		// Clicking a locked head does not select it. In Idle the same click does select it.
		Assert.Equal(!locked, UnitInformation.instance.selectedBuildQueueItem == head.gameObject);
	}

	static MouseCursorHelper Cursors()
	{
		// The helper is given an EventSystem. The UI-hover test feeds pointer hits through
		// `pointerHits`.
		Add<EventSystem>("EventSystem");
		var m = Add<MouseCursorHelper>("Cursor", null, h =>
		{
			// Each public `Texture2D` field gets its own 1×1 texture, so `Assert.Same` can tell
			// which field became the cursor.
			foreach (var f in typeof(MouseCursorHelper).GetFields().Where(f => f.FieldType == typeof(Texture2D)))
				f.SetValue(h, new Texture2D(1, 1));
		});
		// After one frame the default cursor is already in use.
		Frame();
		Assert.Same(m.defaultCursor, cursor);
		return m;
	}

	[Fact]
	public void CursorPerStateAndResetOnMouseUp()
	{
		Reset();
		MouseCursorHelper m = Cursors();
		// The first four enum values map to these field names by position. Every later value maps
		// to "cursor" plus the value's name, for example "cursorAttack" for a value named Attack.
		string[] first = { "defaultCursor", "panCursor", "boxSelectCursor", "cursorMoveUnits" };
		foreach (Cur c in System.Enum.GetValues<Cur>())
		{
			m.SetMouseCursor(c);
			// A name with no matching field makes `GetField` return null, and the test then fails
			// on `GetValue`.
			Assert.Same(typeof(MouseCursorHelper).GetField((int)c < 4 ? first[(int)c] : "cursor" + c).GetValue(m), cursor);
		}
		// Releasing mouse button 2 puts the default cursor back on the next frame.
		mouseButtonsUp.Add(2);
		Frame();
		Assert.Same(m.defaultCursor, cursor);
		Assert.Empty(errors);
	}

	[Theory]
	[InlineData("UnitButton", 0, false)]
	[InlineData("Untagged", 5, false)]
	[InlineData("Untagged", 0, true)]
	public void CursorStaysOverUnitButtonOrUiLayer(string tag, int layer, bool changes)
	{
		Reset();
		MouseCursorHelper m = Cursors();
		// The pointer is over either an object tagged UnitButton or one on layer 5, Unity's
		// built-in UI layer. Each of these blocks the pan cursor. An untagged object on layer 0
		// does not block it.
		pointerHits.Add(new GameObject("Hit") { tag = tag, layer = layer });
		m.SetMouseCursor(Cur.Pan);
		Assert.Same(changes ? m.panCursor : m.defaultCursor, cursor);
		// With nothing under the pointer, the same call does change the cursor.
		pointerHits.Clear();
		m.SetMouseCursor(Cur.Pan);
		Assert.Same(m.panCursor, cursor);
	}

	LanriTo.SurveyService.Survey survey = new LanriTo.SurveyService.Survey();
	Q q1 = new Q { questionId = 1 }, q2 = new Q { questionId = 2 };

	// A choice with its Image, a Caret, then its InputText.
	ChoiceObject Choice(GameObject list, Q q, int choice) => Add<ChoiceObject>("Choice", list.transform, o =>
	{
		// Each choice writes into the shared survey under the question it is given. The free-text
		// object reuses the same type with choice id 0.
		o.surveyObject = survey; o.q = q; o.c = new LanriTo.SurveyService.Choice { choiceId = choice };
		o.gameObject.AddComponent<Image>();
		Child("Caret", o.transform);
		Add<InputField>(o.gameObject, "InputText");
	});

	(int, int, string)[] Answers => survey.answers.Select(x => (x.questionId, x.choiceId, x.data)).ToArray();

	[Fact]
	public void ChoiceAndFreeTextAnswerTheSurvey()
	{
		Reset();
		var cloud = Add<CloudManager>("Cloud", null, c => { c.choiceColor = C(0, 0, 1); c.selectedChoiceColor = C(0, 1, 0); });
		var list = new GameObject("Choices");
		ChoiceObject a = Choice(list, q1, 10), b = Choice(list, q1, 11), text = Choice(new GameObject("Free"), q2, 0);
		Frame();
		// After a frame the Caret sits at child index 1 of the choice.
		Assert.Equal("Caret", a.transform.GetChild(1).name);
		b.OnClickChoiceButton();
		// `selectedChoiceIndex` is the clicked choice's position among its siblings, 1 for b. The
		// other choice is set back to `choiceColor`.
		Assert.Equal((1, C(0, 0, 1), C(0, 1, 0)), (cloud.selectedChoiceIndex, a.GetComponent<Image>().color, b.GetComponent<Image>().color));
		text.transform.Find("InputText").GetComponent<InputField>().text = "more ships";
		text.OnSetFreeText();
		// A choice answer is stored with null data. A free-text answer carries the field's text
		// with choice id 0.
		Assert.Equal(new[] { (1, 11, (string)null), (2, 0, "more ships") }, Answers);
		Assert.Empty(errors);
	}

	[Fact]
	public void SurveyKeepsLatestAnswerPerQuestion()
	{
		Reset();
		Add<CloudManager>("Cloud");
		var list = new GameObject("Choices");
		ChoiceObject a = Choice(list, q1, 10), b = Choice(list, q1, 11), other = Choice(list, q2, 20);
		// Order of answering: question 1 with choice 10, then question 2, then question 1 again
		// with choice 11.
		a.OnClickChoiceButton();
		other.OnClickChoiceButton();
		b.OnClickChoiceButton();
		a.transform.Find("InputText").GetComponent<InputField>().text = "none";
		// Free text on a choice of question 1 replaces that question's answer with choice 0 and
		// the text, not with the object's own choice 10.
		a.OnSetFreeText();
		// Only one answer per question is kept. A replaced answer moves to the end, which is why
		// question 2 now comes first.
		Assert.Equal(new[] { (2, 20, (string)null), (1, 0, "none") }, Answers);
	}
}
