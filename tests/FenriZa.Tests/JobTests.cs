/*
 * Runs the app end to end on the device program, with each test playing the server. A test sets
 * the stored settings first, since the app reads them when it starts. It then starts the app,
 * touches the screen with commands, and waits for text on the printed screen. As the server it
 * accepts the connection, sends frames and reads the app's replies in turn.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace FenriZa.Tests
{
	/// <summary>
	/// Each job as a user starts it: the app launched on the device program, touched through its
	/// screen, with the test as the server.
	/// </summary>
	public class JobTests
	{
		/// <summary>
		/// Controls are split by `, fields by ~. The first field is the control type, then column,
		/// row, column span and row span, as "Label~0~0~2~1" shows as "cell 0,0 span 2x1". The
		/// grid's data splits rows by # and cells by ^, and its first row is the header. The
		/// button's "txtArticle#grdStock" names the controls whose values go back with it.
		/// </summary>
		private const string MainScreen = "ScreenLayout|Main|Label~0~0~2~1~Article~~~S1~lblArticle~~999`TextBox~0~1~2~1~~~~S1~txtArticle~~1"
			+ "`Grid~0~2~4~2~~~~S2~grdStock~~2~Name^Qty#Bolt^5#Nut^7~Name#Qty~1#1`Button~0~4~2~1~OK~~txtArticle#grdStock~S1~btnOk~P1~3";

		/// <summary>
		/// With AutoLogin set before Start, the app skips the login form and connects at once.
		/// Passing "Heartbeat" as the reply to the skin request leaves the app without a skin.
		/// </summary>
		private static Rig Connect(string skinReply = "SkinInformation|" + Rig.Skin)
		{
			var rig = new Rig();
			Settings.AutoLogin = true;
			rig.Start();
			rig.Handshake(skinReply);
			return rig;
		}

		[Fact]
		public void StartShowsTheLoginFormFromTheStoredSettingsAndBackKeepsTheAppOpen()
		{
			using var rig = new Rig();
			rig.Start();
			rig.WaitFor("label \"Waiting\"");
			var form = rig.WaitFor("button \"Login\"");
			// The form numbers its inputs, and touches use these numbers: 1 host, 2 port, 3 device
			// type, 4 device id, 5 the keyboard switch, 6 the auto login switch and 7 the Login
			// button.
			Assert.Contains("[1] entry \"127.0.0.1\"", form);
			Assert.Contains("[2] entry \"" + Settings.Port + "\"", form);
			Assert.Contains("[3] entry \"griddevice\"", form);
			Assert.Contains("[4] entry \"6\"", form);
			Assert.Contains("label \"Auto-show keyboard\"", form);
			Assert.Contains("label \"Auto login\"", form);
			Assert.Contains("label \"FenriZa v1.14\"", form);
			// Back is handled inside the app, so the phone does not end.
			rig.Touch("back", "look");
			Assert.False(rig.Phone.Ended.IsCompleted);
		}

		[Fact]
		public void LoginStoresTheFormAndRunsTheHandshake()
		{
			using var rig = new Rig();
			var port = Settings.Port;
			Settings.HostName = "old.example";
			Settings.Port = 1;
			Settings.DeviceType = "old";
			Settings.DeviceId = "1";
			rig.Start();
			rig.WaitFor("button \"Login\"");
			// "x" is not a port number, so login stops at the alert and the old settings stay as
			// they were.
			rig.Touch("type 2 x", "tap 7");
			rig.WaitFor("alert \"Error\" \"Invalid port\" [OK]");
			rig.Touch("ok");
			Assert.Equal(("old.example", 1), (Settings.HostName, Settings.Port));
			rig.Touch("type 1 127.0.0.1", "type 2 " + port, "type 3 scanner", "type 4 9", "tap 6", "tap 7");
			rig.WaitFor("label \"Connecting\"");
			rig.Accept();
			rig.Send("RequestSubscriptionInformation");
			// The handshake runs in a fixed order: subscription, then device information, then the
			// skin request and StartProcess. Each reply carries the device id typed into entry 4.
			Assert.Equal("SubscriptionInformation|scanner|9|LicenseCode|Version", rig.Receive());
			rig.Send("DeviceInformation|1|4|6");
			Assert.Equal("RequestSkinInformation|9", rig.Receive());
			rig.Send("SkinInformation|" + Rig.Skin);
			Assert.Equal("StartProcess|9", rig.Receive());
			Assert.Equal(("127.0.0.1", port, "scanner", "9", true), (Settings.HostName, Settings.Port, Settings.DeviceType, Settings.DeviceId, Settings.AutoLogin));
		}

		[Fact]
		public void AutoLoginConnectsWithoutTheFormAndKeepsTheStoredSwitches()
		{
			using var rig = new Rig();
			Settings.AutoLogin = true;
			Settings.AutoShowKeyboard = true;
			rig.Start();
			rig.Handshake();
			Assert.DoesNotContain("button \"Login\"", rig.Printed);
			Assert.True(Settings.AutoLogin && Settings.AutoShowKeyboard);
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void ServerScreenShowsStyledControlsAndFocusesTheFirstTabControl(bool autoShowKeyboard)
		{
			using var rig = new Rig();
			rig.Start();
			rig.WaitFor("button \"Login\"");
			if (autoShowKeyboard)
			{
				rig.Touch("tap 5");
			}
			rig.Touch("tap 7");
			rig.Handshake();
			rig.Send(MainScreen);
			// Waits for a screen that shows both the focus mark and the keyboard state that switch
			// 5 chose.
			var screen = rig.WaitFor("focused", autoShowKeyboard ? "keyboard up" : "keyboard down");
			Assert.Contains("grid 4x6", screen);
			// Skin S1 gives size 14.4 and bold; text without a skin shows size 14.
			Assert.Contains("label \"Article\" cell 0,0 span 2x1 color #FFFF0000 size 14.4 bold", screen);
			Assert.Contains("[1] entry \"\" cell 0,1 span 2x1 color #FFFF0000 size 14.4 bold focused", screen);
			Assert.Contains("list cell 0,2 span 4x2 background #FF0000FF row height 40", screen);
			Assert.Contains("header \"Name\" cell 0,0 size 14 | \"Qty\" cell 1,0 size 14", screen);
			Assert.Contains("[2] row \"Bolt\" cell 0,0 size 14 | \"5\" cell 1,0 size 14", screen);
			Assert.Contains("[3] row \"Nut\"", screen);
			Assert.Contains("[4] button \"OK\" cell 0,4 span 2x1 color #FFFF0000 size 14.4 bold", screen);
			if (autoShowKeyboard)
			{
				// Looks again after a pause to check that the keyboard is still up.
				Thread.Sleep(300);
				rig.Touch("look");
				Assert.Contains("keyboard up", rig.WaitFor("focused"));
			}
		}

		[Fact]
		public void ServerScreenWithoutASkinShowsItsControlsUnstyled()
		{
			using var rig = Connect("Heartbeat");
			rig.Send(MainScreen);
			var screen = rig.WaitFor("list");
			// The line ending proves that nothing, such as a colour or bold, follows the size.
			Assert.Contains("label \"Article\" cell 0,0 span 2x1 size 14" + Environment.NewLine, screen);
			Assert.Contains("header \"Name\" cell 0,0 size 14 | \"Qty\" cell 1,0 size 14", screen);
		}

		[Fact]
		public void ListGridIsBoldOnlyWhereItsSkinSaysFontWeightBold()
		{
			using var rig = Connect("SkinInformation|SN^FontWeight~Normal|SB^FontWeight~Bold");
			rig.Send("ScreenLayout|Main|Grid~0~0~4~2~~~~SN~grdNormal~~1~A^B#a^b~A#B~1#1`Grid~0~2~4~2~~~~SB~grdBold~~2~C^D#c^d~C#D~1#1");
			var screen = rig.WaitFor("list");
			Assert.Contains("header \"A\" cell 0,0 size 14 | \"B\" cell 1,0 size 14" + Environment.NewLine, screen);
			Assert.Contains("row \"a\" cell 0,0 size 14 | \"b\" cell 1,0 size 14" + Environment.NewLine, screen);
			Assert.Contains("header \"C\" cell 0,0 size 14 bold | \"D\" cell 1,0 size 14 bold", screen);
			Assert.Contains("row \"c\" cell 0,0 size 14 bold | \"d\" cell 1,0 size 14 bold", screen);
		}

		[Theory]
		[InlineData("4711")]
		[InlineData("Zürich €")]
		public void ButtonSendsTheTypedTextAndTheSelectedRow(string text)
		{
			using var rig = Connect();
			// This first screen, whose entry has the same name, is replaced by MainScreen before
			// anything is typed.
			rig.Send("ScreenLayout|Start|TextBox~0~0~1~1~~~~~txtArticle~~1");
			rig.WaitFor("[1] entry");
			rig.Send(MainScreen);
			rig.WaitFor("list");
			// Tap 3 selects the Nut row and tap 4 presses OK. "Zürich €" checks that text outside
			// ASCII arrives intact. The 6 in the reply is the stored device id that the form
			// showed.
			rig.Touch("type 1 " + text, "tap 3", "tap 4");
			rig.WaitFor("label \"processing...\"");
			Assert.Equal("ScreenLayoutConfirm|6|btnOk|P1|Single~txtArticle~" + text + "`Row~grdStock~Name^Qty#Nut^7", rig.Receive());
		}

		[Fact]
		public void EnterMovesTheFocusToTheNextTabIndexAndPressesAButtonThere()
		{
			using var rig = Connect();
			rig.Send("ScreenLayout|Main|TextBox~0~0~1~1~~~~~txtA~~1`TextBox~0~1~1~1~~~~~txtB~~2`Button~0~2~1~1~OK~~txtA#txtB~~btnOk~P1~3");
			rig.WaitFor("button \"OK\"");
			// Enter moves the focus from tab index 1 to 2. Enter on 2 presses the button at index
			// 3.
			rig.Touch("type 1 a", "enter 1");
			rig.WaitFor("[2] entry \"\" cell 0,1 size 14 focused");
			rig.Touch("enter 2");
			Assert.Equal("ScreenLayoutConfirm|6|btnOk|P1|Single~txtA~a`Single~txtB~", rig.Receive());
		}

		[Fact]
		public void HeartbeatIsAnswered()
		{
			using var rig = Connect();
			rig.Send("Heartbeat");
			Assert.Equal("Heartbeat|6", rig.Receive());
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void InvalidSubscriptionShowsAnAlertThenTheLoginForm(bool autoLogin)
		{
			using var rig = new Rig();
			Settings.AutoLogin = autoLogin;
			rig.Start();
			if (!autoLogin)
			{
				rig.WaitFor("button \"Login\"");
				rig.Touch("tap 7");
			}
			rig.Accept();
			rig.Send("RequestSubscriptionInformation");
			rig.Receive();
			rig.Send("InvalidSubscriptionInformation");
			rig.WaitFor("alert \"Error\" \"Invalid subscriptioninfo\" [OK]");
			rig.Touch("ok");
			Assert.Contains("[6] switch " + (autoLogin ? "on" : "off"), rig.WaitFor("button \"Login\""));
			rig.Touch("tap 6", "tap 7");
			Assert.Equal(!autoLogin, Settings.AutoLogin);
		}

		[Fact]
		public void ClosedConnectionReconnectsWithANewHandshake()
		{
			using var rig = Connect();
			rig.Send(MainScreen);
			rig.WaitFor("list");
			rig.CloseConnection();
			rig.WaitFor("label \"Connecting\"");
			rig.Handshake();
		}

		[Fact]
		public void SleepClosesTheConnectionAndResumeConnectsAgain()
		{
			using var rig = Connect();
			rig.Touch("home");
			// A null receive means the app closed the connection when it went to sleep.
			Assert.Null(rig.Receive());
			rig.Touch("open");
			rig.Handshake();
		}

		[Fact]
		public async Task CrashIsReportedWithoutAskingAndEndsTheApp()
		{
			using var rig = Connect();
			// No control here has tab index 2. Enter in entry 1 ends in a KeyNotFoundException,
			// which reaches the crash listener and ends the app.
			rig.Send("ScreenLayout|Main|TextBox~0~0~1~1~~~~~txtA~~1`Button~0~1~1~1~OK~~txtA~~btnOk~P1~3");
			rig.WaitFor("button \"OK\"");
			// The touch is not awaited; the test waits up to ten seconds for the phone to end.
			_ = rig.Phone.Touch("enter 1");
			await rig.Phone.Ended.WaitAsync(TimeSpan.FromSeconds(10));
			Assert.Contains("Crash report for YOUR_HOCKEYAPP_APP_ID sent: System.Collections.Generic.KeyNotFoundException", rig.Printed);
		}
	}
}
