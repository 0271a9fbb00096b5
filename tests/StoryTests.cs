/*
 * Drives cutscenes, dialogue and tutorial hints through their managers and checks what the player
 * sees, frame by frame. The cutscene test uses the level and Player from the LevelTest base, while
 * the dialogue and hint tests boot the Gameplay scene and read UI text by object name. The waits
 * are timed against typing and fade speeds, so the ranges and pauses in these tests pin those
 * speeds down.
 */
using UnityEngine;
using UnityEngine.Playables;
using Xunit;

public class StoryTests : LevelTest
{
    [Fact]
    public void CutsceneTakesControlUntilItEndsOrIsSkipped()
    {
        BuildLevel();
        var cc = Player.GetComponent<CharacterController>();
        var director = Activate(Make("Timeline").AddComponent<PlayableDirector>());
        director.duration = 2;
        int ends = 0;
        // The same director plays twice, first to its natural end and then skipped after one
        // second, to show that both exits hand back control.
        foreach (bool skip in new[] { false, true })
        {
            CutsceneManager.Instance.PlayCutscene(director, () => ends++);
            // D is held from the start of the cutscene; the player must not move during it but
            // should move once control returns.
            Press("<Keyboard>/d");
            float x = Player.transform.position.x;
            Wait(1f);
            Assert.Equal(GameState.Cutscene, GameManager.Instance.CurrentState);
            Assert.False(cc.enabled);
            Assert.True((bool)Get(Player, "_isMovementLocked"));
            Assert.Equal(x, Player.transform.position.x);
            // Before the exit the counter holds only earlier passes: 0 on the first pass and 1 on
            // the second.
            Assert.Equal(skip ? 1 : 0, ends);
            if (skip) CutsceneManager.Instance.SkipCutscene();
            else Wait(1.1f);
            Assert.Equal(GameState.Gameplay, GameManager.Instance.CurrentState);
            Assert.True(cc.enabled);
            Assert.Equal(skip ? 2 : 1, ends);
            x = Player.transform.position.x;
            Wait(0.5f);
            Release("<Keyboard>/d");
            // Half a second with D still held moves the player 2 to 3 units, so held input resumes
            // without a new press.
            Assert.InRange(Player.transform.position.x - x, 2f, 3f);
        }
    }

    /// <summary>
    /// Boots Gameplay, starts a two-line dialogue with the optional completion callback and returns
    /// the shared DialogueUI.
    /// </summary>
    static DialogueUI Talk(System.Action onComplete = null)
    {
        Boot("Gameplay");
        var data = ScriptableObject.CreateInstance<DialogueDataSO>();
        data.lines = new[]
        {
            new DialogueLine { characterName = "Smith", text = "Welcome, traveller." },
            new DialogueLine { characterName = "Hero", text = "Hi." },
        };
        UIManager.Instance.DialogueUI.StartDialogue(data, onComplete);
        return UIManager.Instance.DialogueUI;
    }

    [Fact]
    public void DialogueTypesEachLineAndClosesWithTheCallback()
    {
        int done = 0;
        DialogueUI ui = Talk(() => done++);
        Assert.Equal("Smith", Text("Name"));
        Wait(0.25f);
        // After 0.25 s only part of the 19-character line is typed, between 3 and 8 characters.
        Assert.InRange(Text("Text").Length, 3, 8);
        // xUnit's StartsWith takes the expected prefix first, so this checks that the full line
        // begins with the text shown so far.
        Assert.StartsWith(Text("Text"), "Welcome, traveller.");
        Wait(1.5f);
        Assert.Equal("Welcome, traveller.", Text("Text"));
        ui.DisplayNextLine();
        Wait(0.5f);
        Assert.Equal("Hero", Text("Name"));
        Assert.Equal("Hi.", Text("Text"));
        Assert.Equal(0, done);
        // Advancing past the last line removes the dialogue object and runs the callback exactly
        // once.
        ui.DisplayNextLine();
        Assert.Null(Find<DialogueUI>("Dialogue"));
        Assert.Equal(1, done);
    }

    [Fact]
    public void DialogueCompletesTheTypedLineBeforeGoingToTheNext()
    {
        DialogueUI ui = Talk();
        Frames(4);
        // A press while a line is still typing completes that line instead of advancing.
        ui.DisplayNextLine();
        Assert.Equal("Welcome, traveller.", Text("Text"));
        Wait(0.5f);
        Assert.Equal("Smith", Text("Name"));
        Assert.Equal("Welcome, traveller.", Text("Text"));
        ui.DisplayNextLine();
        Assert.Equal("Hero", Text("Name"));
        // A new line shows its first character at once.
        Assert.Equal("H", Text("Text"));
        var next = ScriptableObject.CreateInstance<DialogueDataSO>();
        next.lines = new[] { new DialogueLine { characterName = "Guard", text = "Stop!" } };
        // Starting another dialogue in the middle of a line replaces the current one immediately.
        ui.StartDialogue(next, null);
        Assert.Equal("Guard", Text("Name"));
        Assert.Equal("S", Text("Text"));
    }

    [Fact]
    public void TutorialHintShowsTranslatedAndHidesOnlyOnItsOwnInput()
    {
        Boot("Gameplay");
        LocalizationManager.Instance.SetLanguage(1);
        UIManager.Instance.TutorialUI.ShowHint("LMB - Attack to break boxes", TutorialAction.Attack);
        var panel = Find<CanvasGroup>("Tutorial");
        // With language 1 selected, the English key is shown as its translation.
        Assert.Equal("ЛКМ - атакуйте, чтобы ломать ящики", Text("Hint"));
        Wait(0.6f);
        Assert.Equal(1f, panel.alpha);
        Tap("<Keyboard>/e");
        // Taps on E and Space leave a hint tied to Attack on screen.
        Tap("<Keyboard>/space");
        Wait(0.6f);
        Assert.Equal(1f, panel.alpha);
        Tap("<Mouse>/leftButton");
        Wait(0.6f);
        // The left click fades the panel out within 0.6 s.
        Assert.Equal(0f, panel.alpha);
    }
}
