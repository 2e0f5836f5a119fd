// The start and the screens around the game (jobs A1-A9, A13-A14, F; issues 14, 15, 16): the serial form and
// the licence server stand-in, the intro movies, the disclaimer, the main menu and its overlay, an ending,
// an achievement and the movie texture example. The serial-form tests need the licence server stand-in reached
// through http_proxy (.ci/run starts it).
using System;
using System.IO;
using System.Linq;
using System.Net;
using UnityEngine;
using Xunit;

public class FrontTests
{
	// The start-up main menu, reached behind the gate as a player reaches it.
	static void MainMenu(string prefs = null)
	{
		// The prefs text is in the PlayerPrefs.txt line form, so "Autosave\tx\n" starts with one
		// key, Autosave, holding x; the language and overlay tests pass a saved file's whole
		// contents.
		Play.Boot(prefs);
		Play.BehindGate();
		Assert.True(Play.ToMainMenu());
		Host.Frame();
	}

	// After New game's darken, the wake-up and the first visit's movie: the hero is the player's.
	static bool Playing()
	{
		// Each wait has its own limit of 20; a timeout in either gives false, and the second needs
		// all four conditions on the same frame.
		return Play.Until(() => World.gameState == World.States.MOVIE, 20)
			&& Play.Until(() => World.gameState == World.States.HOUSE && World.IsInputEnabled && !ScreenDarken.IsStarted && World.hero.State == Hero.States.NORMAL, 20);
	}

	/// <summary>
	/// The typed text goes through a frame before OK is clicked, and one more frame lets the form
	/// show the server's answer before the caller checks it.
	/// </summary>
	static void Submit(string serial)
	{
		Host.Type(serial);
		Host.Frame();
		Assert.True(Host.Click("OK"));
		Host.Frame();
	}

	[Fact]
	public void SerialFormIsRefusedByTheLicenceServer()
	{
		Play.Boot();
		Assert.Equal(World.States.AUTH_FORM, World.gameState);
		Assert.True(Play.Shows("Enter your serial number:"));
		// The entry field shows its text in brackets, so an empty field reads "[]" and a typed 7
		// reads "[7]".
		Assert.Contains("[]", Host.Texts);
		Assert.Contains("OK", Host.Buttons);

		Submit("1234-5678-9012");

		Assert.True(Play.Shows(AuthForm.invalidSerialNumber + "\nIf the problem persists, contact the support team."));
		Assert.Equal(World.States.AUTH_FORM, World.gameState);
		// A refused serial stores nothing: the Additional key stays absent.
		Assert.False(PlayerPrefs.HasKey("Additional"));
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void IntroMoviesAreSkippedToTheDisclaimerAndTheMainMenu()
	{
		Play.Boot();
		Play.BehindGate();
		// Each pass lets the current movie run past its one-second hold-off, skips it with Space
		// and expects the placeholder line of the movie that follows.
		foreach (string next in new[] { "LOGO_TORLALOR", "TITLE" }) {
			Host.Run(1.2f);
			Host.Key(KeyCode.Space);
			Host.Frame();
			Assert.True(Play.Shows("Play the movie " + next + "."));
		}
		Host.Run(1.2f);
		Host.Key(KeyCode.Space);
		Assert.True(Play.Until(() => World.gameState == World.States.DISCLAIMER, 3));
		Host.Frame();
		Assert.True(Play.Shows(World.texts["disclaimer_EN"]));

		Host.Frames(2);
		Host.Key(KeyCode.Escape);
		Assert.True(Play.Until(() => World.gameState == World.States.MAIN_MENU, 3));
		Host.Frame();
		// Without a save there is no Continue entry.
		Assert.Equal(new[] { "New game", "Credits", "Exit" }, Host.Buttons);
	}

	[Fact]
	public void NewGameAsksFirstWhenASaveExists()
	{
		// Any value under Autosave counts as a save, so Continue appears and New game asks before
		// starting.
		MainMenu("Autosave\tx\n");
		Assert.Equal(new[] { "Continue", "New game", "Credits", "Exit" }, Host.Buttons);
		Host.Click("New game");
		Host.Frame();
		Assert.True(Play.Shows("Start a new game? Your progress will be lost."));
		Host.Click("No");
		Host.Frame();
		Assert.Equal(new[] { "Continue", "New game", "Credits", "Exit" }, Host.Buttons);

		Host.Click("New game");
		Host.Frame();
		Host.Click("Yes");
		Assert.True(Play.Until(() => World.gameState == World.States.HOUSE, 5));
		Assert.NotNull(World.hero);
	}

	[Fact]
	public void ExitAsksFirstAndQuits()
	{
		MainMenu();
		Host.Click("Exit");
		Host.Frame();
		Assert.True(Play.Shows("Exit the game?"));
		Host.Click("No");
		Host.Frame();
		// Only the Yes answer quits.
		Assert.False(Host.QuitCalled);
		Host.Click("Exit");
		Host.Frame();
		Host.Click("Yes");
		Assert.True(Host.QuitCalled);
	}

	[Fact]
	public void MainMenuButtonOpensAndClosesThePauseOverlay()
	{
		MainMenu();
		Host.Click("New game");
		Assert.True(Playing());

		// The overlay stops the game's time (timeScale 0) and lists no Credits; pressing the same
		// button again closes it and restores timeScale to 1.
		Host.Press("Main Menu");
		Host.Frames(3);
		Assert.Equal(World.States.MAIN_MENU, World.gameState);
		Assert.Equal(new[] { "Continue", "New game", "Exit" }, Host.Buttons);
		Assert.Equal(0f, Time.timeScale);

		Host.Press("Main Menu");
		Host.Frames(3);
		Assert.Equal(World.States.HOUSE, World.gameState);
		Assert.Empty(Host.Buttons);
		Assert.Equal(1f, Time.timeScale);

		// Closing through Continue must restore the time just as the button does.
		Host.Press("Main Menu");
		Host.Frames(3);
		Host.Click("Continue");
		Host.Frames(2);
		Assert.Equal(World.States.HOUSE, World.gameState);
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void TheOverlayLeavesTheWakeUpAndASpeechAsItFoundThem()
	{
		MainMenu();
		Host.Click("New game");
		// The wake-up waits under the overlay, and goes on after Continue with the game's time still stopped.
		Assert.True(Play.Until(() => World.gameState == World.States.HOUSE && World.hero.State == Hero.States.WAKE_UP && !ScreenDarken.IsStarted, 20));
		Host.Press("Main Menu");
		Host.Frames(3);
		Host.Run(10);
		Assert.Equal(Hero.States.WAKE_UP, World.hero.State);
		Host.Click("Continue");
		Host.Frames(2);
		Assert.Equal(0f, Time.timeScale);
		// After the first night's scene the hero's first words wait under the overlay too, and go on to their end
		// after Continue.
		Assert.True(Playing());
		Assert.True(Play.Until(() => Hero.IsTalking, 20));
		Host.Press("Main Menu");
		Host.Frames(3);
		Host.Run(10);
		Assert.True(Hero.IsTalking);
		Host.Click("Continue");
		Assert.True(Play.Until(() => !Hero.IsTalking && World.IsInputEnabled, 15));
	}

	[Fact]
	public void CreditsAnswerOnlyAfterTheGameWasFinishedOnce()
	{
		MainMenu();
		// The click is accepted, yet two seconds later the menu is still up, because the
		// GameFinishedOnce flag is missing.
		Assert.True(Host.Click("Credits"));
		Host.Run(2);
		Assert.Equal(World.States.MAIN_MENU, World.gameState);

		MainMenu("GameFinishedOnce\tTrue\n");
		Host.Click("Credits");
		Assert.True(Play.Until(() => Forest.IS_CREDITS && World.gameState == World.States.FOREST, 5));
		Assert.True(Play.Until(() => Play.Shows("Thank you for playing"), 10));
	}

	[Fact]
	public void EndingMovieLeadsToTheCredits()
	{
		MainMenu();
		Host.Click("New game");
		Assert.True(Playing());
		Movie.Play(Movie.SceneNames.MEET_GIRL, false);
		Host.Frame();
		Assert.Equal(World.States.MOVIE, World.gameState);
		Assert.True(Play.Until(() => World.gameState == World.States.FOREST, 8));
		Assert.True(Forest.IS_CREDITS);
		// The ending stores the flag as the string "True", the same value the credits test boots
		// with.
		Assert.Equal("True", PlayerPrefs.GetString("GameFinishedOnce"));
		// The hero speaks the forest's phrase in the credits too.
		Assert.True(Play.Until(() => Hero.IsTalking, 15));
		// A row back, and one row only, as in the forest.
		Assert.True(Play.Until(() => !Hero.IsTalking, 15));
		int row = Forest.ACTIVE_LAYER;
		// Vertical held at -1 for 0.1 s: starting from row r, the active row must be exactly r + 1
		// after three seconds.
		Host.Axis("Vertical", -1, 0.1f);
		Host.Run(3);
		Assert.Equal(row + 1, Forest.ACTIVE_LAYER);
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void ReadingADiaryPageUnlocksAnAchievement()
	{
		MainMenu();
		Host.Click("New game");
		Assert.True(Playing());
		// Cleared first, so the DIARY achievement checked below can only come from reading the
		// page.
		Achievements.ResetAchievements();
		// A second instance, as the scene loaded again makes, and its end leave Steamworks to the first.
		GameObject again = new GameObject("again");
		again.AddComponent<Achievements>();
		Host.Frame();
		UnityEngine.Object.Destroy(again);
		Host.Frame();
		// The back-quote key opens an input line; the typed command ends in a newline to submit
		// it.
		Host.Key(KeyCode.BackQuote);
		Host.Frame();
		Host.Type("diary child_page_01_EN\n");
		Assert.True(Play.Until(() => World.gameState == World.States.DIARY, 2));
		Assert.True(Play.Until(() => Play.Shows("Stats saved to the server successfully."), 1));
		// The call returns whether the read succeeded; the achieved flag itself comes back through
		// the out argument.
		Assert.True(Achievements.steam.Stats.GetAchievement("DIARY", out bool achieved));
		Assert.True(achieved);
	}

	[Fact]
	public void MovieTextureExamplePlaysPausesAndFinishesOnce()
	{
		Play.Boot();
		GameObject example = new GameObject("Example");
		MobileMovieTexture movie = example.AddComponent<MobileMovieTexture>();
		// With autoplay off, playback starts only from the Play button that TestMobileTexture
		// draws.
		movie.autoplay = false;
		movie.movieName = "example.ogv";
		example.AddComponent<TestMobileTexture>();
		int finished = 0;
		// Counts onFinished calls; after the end and one more second there must have been exactly
		// one.
		movie.onFinished += m => finished++;
		StringWriter log = new StringWriter();
		TextWriter stdout = System.Console.Out;
		// Debug.Log writes to Console, so the log line about the finished movie is captured here;
		// the finally block restores the old writer even when an assertion throws.
		System.Console.SetOut(log);
		try {
			Host.Frame();
			Assert.True(Host.Click("Play"));
			Host.Frames(15);
			Assert.True(movie.isPlaying);
			// Reads the private textures array by reflection; its first entry is the luma channel.
			ChannelTexture luma = ((ChannelTexture[])typeof(MobileMovieTexture).GetField("textures", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(movie))[0];
			// The placeholder's picture is a flat luma of 17.
			Assert.Equal(17, luma.tex.GetPixels32(0)[0].r);

			Assert.True(Host.Click("Pause"));
			// Sixty frames are two seconds of paused playback at 1/30 s a frame.
			Host.Frames(60);
			Assert.False(movie.isPlaying);
			Assert.True(Host.Click("Play"));
			Host.Frames(10);
			// Resumed where it paused: more than the paused time is left.
			Assert.True(movie.isPlaying);
			Assert.Equal(0, finished);
			Assert.True(Play.Until(() => finished > 0, 5));
			// One more second after the finish, to catch a second onFinished call.
			Host.Run(1);
		} finally {
			System.Console.SetOut(stdout);
		}
		Assert.Equal(1, finished);
		Assert.Contains("example.ogv has finished", log.ToString());
	}

	// The licence servers reached through a chosen proxy each: the stand-in (http_proxy) or a closed port.
	class Route : IWebProxy
	{
		/// <summary>
		/// Decides per destination URI whether a request goes to the closed port instead of the
		/// http_proxy server.
		/// </summary>
		public Func<Uri, bool> Refused;
		public ICredentials Credentials { get; set; }
		public Uri GetProxy(Uri destination) { return Refused(destination) ? ClosedPort : new Uri(Environment.GetEnvironmentVariable("http_proxy")); }
		/// <summary>
		/// Never bypassed, so every request, loopback included, is routed through GetProxy.
		/// </summary>
		public bool IsBypassed(Uri host) { return false; }

		static readonly Uri ClosedPort = Closed();
		/// <summary>
		/// Binding port 0 lets the system choose a free port; the listener stops at once, so
		/// nothing listens there and connecting is refused.
		/// </summary>
		static Uri Closed()
		{
			System.Net.Sockets.TcpListener listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return new Uri("http://127.0.0.1:" + port);
		}
	}

	[Fact]
	public void SerialFormSendsAnEmptySerialAndAnEditClearsTheAnswer()
	{
		Play.Boot();
		// An empty serial is still sent and refused like any unknown one.
		Submit("");
		Assert.True(Play.Shows(AuthForm.invalidSerialNumber));

		// Typing after an answer clears it from the form, and the field shows the new text.
		Host.Type("7");
		Host.Frames(2);
		Assert.False(Play.Shows(AuthForm.invalidSerialNumber));
		Assert.True(Play.Shows("[7]"));
	}

	[Fact]
	public void SerialFormTriesTheSecondServerAndShowsTheConnectionError()
	{
		// DefaultWebProxy is shared by the whole process, so the finally block puts the original
		// back for the other tests.
		IWebProxy system = WebRequest.DefaultWebProxy;
		try {
			Play.Boot();
			// Only the first server's host is refused; the refusal message still shows, so the
			// answer came from the second server.
			WebRequest.DefaultWebProxy = new Route { Refused = uri => uri.Host == "license-server.example" };
			Submit("1234");
			Assert.True(Play.Shows(AuthForm.invalidSerialNumber));

			Host.Type("5");
			// Every server is refused now, which gives the connection-error message rather than
			// the refusal.
			WebRequest.DefaultWebProxy = new Route { Refused = uri => true };
			Submit("");
			Assert.True(Play.Shows(AuthForm.errorSerialNumber + "\nIf the problem persists, contact the support team."));
			Assert.Equal(World.States.AUTH_FORM, World.gameState);
			Assert.Empty(Host.Errors);
		} finally {
			WebRequest.DefaultWebProxy = system;
		}
	}

	[Fact]
	public void SerialFormAddsTheContactsToTheRefusalsOnly()
	{
		Play.Boot();
		AuthForm form = AuthForm.gameObject.GetComponent<AuthForm>();
		// Called directly with the disabled-serial answer, which gets the contact line appended;
		// the arbitrary text "Checked." below is shown as it is, without that line.
		form.PushSerialButton(AuthForm.disabledSerialNumber);
		Host.Frame();
		Assert.True(Play.Shows("This serial number has been disabled.\nIf the problem persists, contact the support team."));
		form.PushSerialButton("Checked.");
		Host.Frame();
		Assert.Contains("Checked.", Host.Texts);
	}

	[Fact]
	public void IntroMovieSkipWaitsASecondForAReleasedKeyButTab()
	{
		Play.Boot();
		// Space is held for 1.5 s from the start. Escape at 1.2 s, while Space is still down, does
		// not skip. Tab after the release does not skip either, but Space does. In the next movie,
		// Space after only 0.5 s is ignored.
		Host.HoldKey(KeyCode.Space, 1.5f);
		Play.BehindGate();
		Host.Run(1.2f);
		Host.Key(KeyCode.Escape);
		Host.Frames(2);
		Assert.False(Play.Shows("Play the movie LOGO_TORLALOR."));
		Host.Run(0.4f);
		Host.Key(KeyCode.Tab);
		Host.Frames(2);
		Assert.False(Play.Shows("Play the movie LOGO_TORLALOR."));
		Host.Key(KeyCode.Space);
		Host.Frames(2);
		Assert.True(Play.Shows("Play the movie LOGO_TORLALOR."));

		Host.Run(0.5f);
		Host.Key(KeyCode.Space);
		Host.Frames(2);
		Assert.False(Play.Shows("Play the movie TITLE."));
	}

	[Fact]
	public void DisclaimerGoesOnToTheMainMenuAfterItsTime()
	{
		Play.Boot();
		// The serial form is removed and the disclaimer loaded directly, skipping the gate and the
		// movies.
		UnityEngine.Object.Destroy(AuthForm.gameObject);
		World.LoadDisclaimer();
		// Still on the disclaimer after 55 s, then on the menu within 15 s more: it moves on by
		// itself somewhere between those times.
		Host.Run(55);
		Assert.Equal(World.States.DISCLAIMER, World.gameState);
		Assert.True(Play.Until(() => World.gameState == World.States.MAIN_MENU, 15));
		Assert.True(Disclaimer.gameObj == null);
	}

	[Fact]
	public void LanguageViewStoresTheChoiceForTheNextStart()
	{
		MainMenu();
		// The state is set directly to open the language view. English returns to MAIN, while
		// Polish quits; the saved prefs file then boots a menu with Polish labels.
		global::MainMenu.MainMenuMono.currentState = global::MainMenu.States.CHANGE_LANGUAGE;
		Host.Frame();
		Host.Click("English");
		Host.Frame();
		Assert.Equal(global::MainMenu.States.MAIN, global::MainMenu.MainMenuMono.currentState);

		global::MainMenu.MainMenuMono.currentState = global::MainMenu.States.CHANGE_LANGUAGE;
		Host.Frame();
		Host.Click("Polish");
		Assert.True(Host.QuitCalled);
		MainMenu(File.ReadAllText(Path.Combine(Host.PrefsFolder, "PlayerPrefs.txt")));
		Assert.Equal(new[] { "Nowa gra", "Twórcy", "Wyjście" }, Host.Buttons);
	}

	[Fact]
	public void PanicAttackEndingErasesTheSaveAndHidesCredits()
	{
		MainMenu("GameFinishedOnce\tTrue\n");
		Host.Click("New game");
		Assert.True(Playing());
		Assert.True(PlayerPrefs.HasKey("Autosave"));
		// Even with GameFinishedOnce set, this ending removes the Autosave key and leaves the menu
		// without Continue and without Credits.
		Movie.Play(Movie.SceneNames.MAX_HEADACHE, false);
		Assert.True(Play.Until(() => World.gameState == World.States.MAIN_MENU, 8));
		Host.Frame();
		Assert.False(PlayerPrefs.HasKey("Autosave"));
		Assert.Equal(new[] { "New game", "Exit" }, Host.Buttons);
	}

	[Fact]
	public void ScreenDarkenKeepsTheMenuUntilBlackAndTheMenuTakesOneClick()
	{
		MainMenu();
		Host.Click("New game");
		// Half a second in, the darken is still running and the menu is still drawn, but the click
		// on New game was its one click: Exit no longer asks anything.
		Host.Run(0.5f);
		Assert.Equal(World.States.SCREEN_DARKEN, World.gameState);
		Assert.Contains("Exit", Host.Buttons);
		Host.Click("Exit");
		Host.Frame();
		Assert.False(Play.Shows("Exit the game?"));

		Assert.True(Play.Until(() => World.gameState == World.States.HOUSE, 2));
		// By the time the house is loaded the menu object is gone, and the darken then finishes
		// within two seconds.
		Assert.True(global::MainMenu.MainMenuObject == null);
		Assert.True(ScreenDarken.IsStarted);
		Assert.True(Play.Until(() => !ScreenDarken.IsStarted, 2));
	}

	[Fact]
	public void OverlayNewGameLeavesTheHouseForANewFirstLevel()
	{
		// A save of the third visit home (the diary comes), with pages read, bumps and searches counted, continued.
		Assert.True(Play.StartAt(1, 3));
		// All three counters are set to 2 so that their reset to 0 after the new game can be seen.
		Diary.totalPaperNum = PoltergeistBase.forceCount = EnemyBase.hero_search = 2;
		Autosave.Save();
		// Boots again from the file Autosave.Save just wrote, as a later start would.
		MainMenu(File.ReadAllText(Path.Combine(Host.PrefsFolder, "PlayerPrefs.txt")));
		Host.Click("Continue");
		Assert.True(Playing());
		Assert.True(Diary.isEnabled);
		Hero first = World.hero;
		Host.Press("Main Menu");
		Host.Frames(3);
		Host.Click("New game");
		Host.Frame();
		Host.Click("Yes");
		Assert.True(Playing());
		// The continued game's hero object no longer exists.
		Assert.True(first == null);
		Assert.Equal(1, House.level);
		Assert.Equal(1, House.dreamNumber);
		// Nothing of the continued game is left.
		Assert.False(Diary.isEnabled);
		Assert.Equal(0, Diary.totalPaperNum + PoltergeistBase.forceCount + EnemyBase.hero_search);
		Assert.False(World.OverrideMenu);
		Assert.Equal(1f, Time.timeScale);
	}
}
