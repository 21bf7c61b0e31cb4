/*
 * Runs a thin client over a TCP socket: it connects to the host in the subscription information,
 * performs a fixed handshake, then renders each screen layout the server sends and answers a
 * button press with the values of the requested fields. Control runs Initialize, then
 * SetupConnection, then RunProcess, whose loop reads framed messages until one fails or is of a
 * handshake type; Restart then tears down the socket and timer and calls the App's Restart.
 * Messages in both directions are framed as a 0x01 byte, UTF-8 text and a 0x02 byte. The on-screen
 * controls are tracked in three dictionaries that each new layout clears and refills, and a timer
 * sends a heartbeat when nothing has arrived for too long.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using FenriZa.Controls;
using FenriZa.Messages;
using FenriZa.Models;
using Sockets.Plugin;
using Xamarin.Forms;

namespace FenriZa.Services
{
    public class FenriZaService : IFenriZaService, IDisposable
    {
        /// <summary>
        /// Guards against a second connection: Initialize only proceeds while this is zero or less,
        /// and it goes up there and down again in Restart and Disconnect.
        /// </summary>
        private int connectioncount = 0;
        /// <summary>
        /// Set only by Dispose; once true, Initialize and Restart do nothing.
        /// </summary>
        private bool disposed = false;

        public RootPage RootPage { get; set; }

        public SubscriptionInformation SubscriptionInformation { get; set; }

        public DeviceInformation DeviceInformation { get; set; }

        /// <summary>
        /// Starts non-null with an empty item list, so the style lookup in ProcessControl finds no
        /// match instead of failing when no skin was received.
        /// </summary>
        public SkinInformation SkinInformation { get; set; } = new SkinInformation { Items = new List<SkinInfoItem>() };

        public System.Threading.Timer Timer { get; set; }

        /// <summary>
        /// Time of the last received message or sent heartbeat; TimerTick compares it against a 65
        /// second limit.
        /// </summary>
        public System.DateTime LastMessage { get; set; }

        private TcpSocketClient client = new TcpSocketClient();

        /// <summary>
        /// Input controls of the current layout by control name; ProcessAction reads their values
        /// for the button's ReturnFields.
        /// </summary>
        private Dictionary<string, IBBVariable> ActiveFields = new Dictionary<string, IBBVariable>();

        /// <summary>
        /// Focusable controls of the current layout by TabIndex; the Completed handler moves to the
        /// entry at the next index.
        /// </summary>
        private Dictionary<int, View> TabControls = new Dictionary<int, View>();

        private Dictionary<string, Button> ActiveButtons = new Dictionary<string, Button>();

        /// <summary>
        /// Initial and maximum count of 1, so it acts as a lock around each write in SendMessage.
        /// </summary>
        private System.Threading.SemaphoreSlim Sending = new System.Threading.SemaphoreSlim(1, 1);

        public FenriZaService (RootPage page)
        {
            RootPage = page;
        }

        /// <summary>
        /// In this step we connect to the servers
        /// When connected we try to login
        /// </summary>
        public async void Initialize (SubscriptionInformation info = null)
        {
            // Not awaited by callers (async void), so a failure anywhere in the try reaches the
            // catch below and starts a restart rather than reaching the caller.
            if (connectioncount <= 0 && disposed == false)
            {
                connectioncount++;
                try
                {
                    ShowConnectionScreen();

                    // A fresh client each time, because Restart and Dispose dispose the old one
                    // and set it to null.
                    client = new TcpSocketClient();

                    // A null argument keeps the SubscriptionInformation already set, so a restart
                    // can reconnect with the same settings.
                    if (info != null)
                    {
                        SubscriptionInformation = info;
                    }

                    var host = SubscriptionInformation.HostName;
                    var port = SubscriptionInformation.Port;

                    await client.ConnectAsync(host, port, false);

                    await SetupConnection();
                } 
                catch
                {
                    Restart(true);
                }
            }
        }

        private async void ShowConnectionScreen()
        {
            var content = new FenriZaContentPage
            {
                Content = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    Children = 
                    {
                        new ActivityIndicator { IsEnabled = true, IsVisible = true, IsRunning = true },
                        new Label { Text = "Connecting", FontSize = 20, XAlign = TextAlignment.Center }
                    }
                }
            };
            await RootPage.ShowPage(content);
        }

        /// <summary>
        /// Decrements the connection guard so a later Initialize can connect again, shows the
        /// connecting page, closes the socket and stops the heartbeat timer, then waits 2.5 seconds
        /// before calling the App's Restart with the auto flag.
        /// </summary>
        public async Task Restart(bool auto = true)
        {
            if (disposed == false)
            {
                try
                {
                    connectioncount--;
                    ShowConnectionScreen();
                    if (client != null)
                    {
                        // Errors from disconnecting an already broken socket are ignored so the
                        // client still gets disposed.
                        try
                        {
                            await client.DisconnectAsync();
                        }
                        catch
                        {
                        }
                        client.Dispose();
                        client = null;
                    }
                    if (Timer != null)
                    {
                        Timer.Dispose();
                        Timer = null;
                    }
                    await Task.Delay(2500);
                    (Application.Current as App).Restart(auto);
                }
                catch
                {
                    // Any failure during teardown starts the same restart again.
                    this.Restart(true);
                }
            }
        }

        /// <summary>
        /// Lowers the guard, shows the connecting page and disposes the service, after which
        /// Initialize and Restart no longer act.
        /// </summary>
        public async void Disconnect()
        {
            connectioncount--;
            ShowConnectionScreen();
            this.Dispose();
        }

        /// <summary>
        /// The handshake must run in this order: the server asks for subscription information and
        /// gets it, then sends device information, then, only without a locally stored skin, the
        /// skin is requested; the StartProcess message comes last. Returning early after a restart
        /// keeps the heartbeat timer and read loop from starting.
        /// </summary>
        private async Task SetupConnection()
        {
            // now we have the connection information, send this to the server and login
            var message = await AwaitMessage();
            switch (message.Type)
            {
                case FenriZaClientMessageType.RequestSubscriptionInformation:
                    // send the subscription information
                    var subscription = new SubscriptionInformationMessage
                    {
                        SubscriptionInformation = SubscriptionInformation
                    };
                    await SendMessage(subscription);
                    break;
                default:
                    // something weird happened here, just try again
                    await this.Restart(true);
                    return;
            }

            IFenriZaClientMessage m = await AwaitMessage();
            switch (m.Type)
            {
                // DeviceInformation supplies the grid size and skin id used when layouts are
                // rendered.
                case FenriZaClientMessageType.DeviceInformation:
                    // this is the normal message, this is what we want
                    DeviceInformation = (m as DeviceInformationMessage).DeviceInformation;
                    break;
                default:
                    // something weird happened here, just try again
                    await this.RootPage.DisplayAlert("Error", "Invalid subscriptioninfo", "OK");
                    // Passes false, unlike the other restarts, so the App's Restart gets auto set
                    // to false after a rejected subscription.
                    this.Restart(false);
                    return;
            }

            // now here we have to check if we need skininformation
            if (Settings.SkinInformation == string.Empty)
            {
                var skinRequest = new RequestSkinInformationMessage
                {
                    DeviceId = this.SubscriptionInformation.DeviceId
                };
                await SendMessage(skinRequest);

                var skinReply = await AwaitMessage();
                // A reply of any other type is dropped and setup goes on with the current
                // SkinInformation.
                switch (skinReply.Type)
                {
                    case FenriZaClientMessageType.SkinInformation:
                        SkinInformation = (skinReply as SkinInformationMessage).SkinInformation;
                        SkinInformation.Id = DeviceInformation.SkinId;
                        break;
                }
            }

            // tell the host the clients is ready, this starts the process
            await SendMessage(new StartProcessMessage { DeviceId = SubscriptionInformation.DeviceId });
            // Fires first after 5 seconds and then every 5 seconds; it is started only after the
            // handshake so heartbeats never interleave with it.
            Timer = new System.Threading.Timer(TimerTick, null, 5000, 5000);
            LastMessage = DateTime.Now;
            
            // start processing
            await RunProcess();
        }

        /// <summary>
        /// Sends a heartbeat only after more than 65 seconds without traffic, checked every 5
        /// seconds; resetting LastMessage afterwards spaces later heartbeats at least 65 seconds
        /// apart even if the send failed.
        /// </summary>
        private async void TimerTick (object state)
        {
            if (DateTime.Now - LastMessage > TimeSpan.FromSeconds(65))
            {
                var heartBeat = new HeartbeatMessage { DeviceId = SubscriptionInformation.DeviceId };
                try
                {
                    await SendMessage(heartBeat);
                }
                catch
                {
                    // Left to RunProcess: its read fails on the same lost connection and restarts,
                    // or a restart is already disposing it.
                }
                LastMessage = DateTime.Now;
            }
        }

        /// <summary>
        /// Reads messages until one throws; every received message refreshes LastMessage.
        /// Handshake-type messages are not valid at this stage and throw to force a restart,
        /// layouts are rendered, heartbeats are answered, and any other type falls through and the
        /// loop reads the next message.
        /// </summary>
        private async Task RunProcess()
        {
            bool error = false;
            while (error == false)
            {
                try
                {
                    var m = await AwaitMessage();
                    LastMessage = DateTime.Now;
                    switch (m.Type)
                    {
                        case FenriZaClientMessageType.RequestSubscriptionInformation:
                            throw new Exception();
                        case FenriZaClientMessageType.InvalidSubscriptionInformation:
                            throw new Exception();
                        case FenriZaClientMessageType.DeviceInformation:
                            throw new Exception();
                        case FenriZaClientMessageType.SkinInformation:
                            // this is because we didn't have a local stored skin.
                            throw new Exception();
                        case FenriZaClientMessageType.ScreenLayout:
                            await ProcessScreenlayout(m as ScreenLayoutMessage);
                            continue;
                        case FenriZaClientMessageType.Heartbeat:
                            await SendMessage(new HeartbeatMessage { DeviceId = SubscriptionInformation.DeviceId });
                            continue;
                    }
                }
                catch
                {
                    // Ends the loop so this connection stops reading; the restart is not awaited.
                    error = true;
                    Restart(true);
                }
            }
        }

        /// <summary>
        /// In this part we process the screenlayout, render all controls and wait for one to pressed
        /// when the button pressed, continue on the loop
        /// </summary>
        private async Task ProcessScreenlayout (ScreenLayoutMessage message)
        {
            // Every column and row gets a star size of 1, so the space is split evenly: with
            // GridColumns 4 each column takes a quarter of the width.
            var grid = new Grid();
            grid.Padding = new Thickness(20);
            grid.ColumnDefinitions = new ColumnDefinitionCollection();
            grid.RowDefinitions = new RowDefinitionCollection();
            for (int i = 0 ; i < DeviceInformation.GridColumns ; i++)
            {
                grid.ColumnDefinitions.Add(
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            }
            for (int i = 0 ; i < DeviceInformation.GridRows; i++)
            {
                grid.RowDefinitions.Add(
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            }

            // render all controls from left to right, top to bottom
            ActiveButtons.Clear();
            ActiveFields.Clear();
            TabControls.Clear();
            foreach (ControlData control in message.Controls)
            {
                var newview = ProcessControl(control);
                // The ControlData is kept as binding context so the Completed handler can read the
                // entry's TabIndex back.
                newview.BindingContext = control;
                if (control.Type == FenriZaControlType.Button)
                {
                    var b = newview as Button;
                    b.Command = ButtonCommand;
                    // The control itself is the command parameter, which ProcessAction needs to
                    // build the reply.
                    b.CommandParameter = control;
                    ActiveButtons.Add(control.Name, b);
                }
                if (control.Type == FenriZaControlType.TextBox)
                {
                    ActiveFields.Add(control.Name, newview as IBBVariable);
                    (newview as BBEntry).Completed += FenriZaService_Completed;
                }
                if (control.Type == FenriZaControlType.Grid)
                {
                    ActiveFields.Add(control.Name, newview as IBBVariable);
                }
                // Labels and controls with TabIndex 999 stay out of the tab order.
                if (control.Type != FenriZaControlType.Label && control.TabIndex != 999)
                {
                    TabControls.Add(control.TabIndex, newview);
                }
                grid.Children.Add(newview);
            }

            var content = new FenriZaContentPage { Content = grid };
            await RootPage.ShowPage(content);

            // set focus on screen
            if (TabControls.Count > 0)
            {
                // Focuses whichever entry the dictionary yields first, after the page is shown.
                TabControls.First().Value.Focus();
            }
        }

        /// <summary>
        /// Runs when Enter is pressed in an entry and moves on to the control with the next
        /// TabIndex: with indexes 0, 1 and 2 (Count 3), completing index 1 passes 3 &gt; 1 and
        /// looks up index 2. An entry gets focus and a button has its command run, so finishing the
        /// last field can submit the screen.
        /// </summary>
        void FenriZaService_Completed(object sender, EventArgs e)
        {
            if (sender != null)
            {
                int tabindex = (((sender as Entry).BindingContext) as ControlData).TabIndex;
                if (TabControls.Count > tabindex)
                {
                    // this works only if we have a consecutive tabindex count
                    var next = this.TabControls[tabindex + 1];
                    if (next is Entry)
                    {
                        next.Focus();
                    }
                    else if (next is Button)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            // there is a reason you see this, 
                            // this is a workaround for a bug in xamarin forms
                            await Task.Run(() => Task.Delay(1));
                            (next as Button).Command.Execute((next as Button).CommandParameter);
                        });
                    }
                }
                else
                {
                    (sender as Entry).Focus();
                }
            }
        }

        /// <summary>
        /// Each read builds a new Command that forwards the command parameter to ProcessAction.
        /// </summary>
        private System.Windows.Input.ICommand ButtonCommand
        {
            get
            {
                return new Command(x =>
                    {
                        ProcessAction(x);
                    });
            }
        }

        /// <summary>
        /// Builds the reply to the server: the pressed control and, for each name in its
        /// ReturnFields, the current value of the field with that name; names not on the current
        /// screen are skipped.
        /// </summary>
        private async void ProcessAction(object x)
        {
            if (x is ControlData)
            {
                ControlData control = x as ControlData;
                var message = new Messages.ScreenLayoutConfirmMessage();
                message.DeviceId = SubscriptionInformation.DeviceId;
                message.ButtonPressed = control;
                message.Variables = new Dictionary<string, string>();
                foreach (string s in control.ReturnFields)
                {
                    if (ActiveFields.ContainsKey(s))
                    {
                        message.Variables.Add(s, ActiveFields[s].Value);
                    }
                }

                // this method handles the actions this button outputs
                await ClearScreen();
                // Waits 20 ms after the page swap before the reply goes out.
                await Task.Delay(20);
                await SendMessage(message);
            }
        }

        /// <summary>
        /// Replaces the screen with a "processing..." page, detaches the Completed handler from
        /// every entry so the old controls no longer call back, and empties the field and tab maps;
        /// ActiveButtons is cleared by the next layout instead.
        /// </summary>
        private async Task ClearScreen()
        {
            var newpage = new FenriZaContentPage
            {
                Content = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    Children = 
                    {
                        new Label { Text = "processing...", FontSize = 20, XAlign = TextAlignment.Center }
                    }
                }
            };
            await this.RootPage.ShowPage(newpage);

            foreach (IBBVariable view in ActiveFields.Values)
            {
                if (view is BBEntry)
                {
                    (view as BBEntry).Completed -= this.FenriZaService_Completed;
                }
            }

            ActiveFields.Clear();
            TabControls.Clear();
        }

        /// <summary>
        /// Creates the view for one control, applies the skin style whose Id equals the control's
        /// StyleId and places it in the grid cell and span given by the control.
        /// </summary>
        private View ProcessControl (ControlData control)
        {
            IBBControl ctrl = null;
            switch (control.Type)
            {
                case FenriZaControlType.Label:
                    ctrl = new BBLabel { Text = control.Text, HorizontalOptions = LayoutOptions.Start };
                    break;
                case FenriZaControlType.TextBox:
                    ctrl = new BBEntry { Keyboard = null, Text = control.Text };
                    break;
                case FenriZaControlType.Button:
                    ctrl = new BBButton { Text = control.Text, BorderRadius = 0, BorderWidth = 0 };
                    break;
                case FenriZaControlType.Grid:
                    // The header is bound to the whole control plus skin, and the items are every
                    // row after the first: five rows in Rows give four list items.
                    ctrl = new BBListView { SeparatorVisibility = SeparatorVisibility.Default, SeparatorColor = Color.Gray };
                    (ctrl as ListView).ItemTemplate = new DataTemplate(typeof(BBListViewCell));
                    (ctrl as BBListView).HeaderTemplate = new DataTemplate(typeof(BBListViewHeaderGrid));
                    (ctrl as BBListView).Header = new Tuple<ControlData, SkinInformation>(control, this.SkinInformation);
                    (ctrl as BBListView).ItemsSource = control.Rows.Skip(1).Select(x =>
                        new Tuple<ControlData, List<string>, SkinInformation>(control, x, this.SkinInformation));
                    break;
            }
            // Single throws if two skin items share the Id, which ends the read loop with a
            // restart.
            if (control.StyleId != string.Empty && this.SkinInformation.Items.Any(x => x.Id == control.StyleId))
            {
                var styles = this.SkinInformation.Items.Single(x => x.Id == control.StyleId).Values;

                FontAttributes attributes = FontAttributes.None;
                double fs = 0;

                foreach (var kvp in styles)
                {
                    switch (kvp.Key)
                    {
                        case "Foreground":
                            ctrl.TextColor = Color.FromHex(ReplaceColor(kvp.Value));
                            break;
                        case "Background":
                            ctrl.BackgroundColor = Color.FromHex(ReplaceColor(kvp.Value));
                            break;
                        case "FontSize":
                            // Sizes scale by device: a value of 10 becomes 15 on a button and 20
                            // on other font controls on a tablet, and 12 on any other device.
                            if (ctrl is IBBFont)
                            {
                                if (ctrl is BBButton)
                                {
                                    (ctrl as IBBFont).FontSize = double.Parse(kvp.Value) * (Device.Idiom == TargetIdiom.Tablet ? 1.5 : 1.2);
                                }
                                else
                                {
                                    (ctrl as IBBFont).FontSize = double.Parse(kvp.Value) * (Device.Idiom == TargetIdiom.Tablet ? 2 : 1.2);
                                }
                            }
                            else
                            {
                                // Controls without IBBFont keep the size and weight in locals;
                                // only a BBEntry uses them after the loop.
                                fs = double.Parse(kvp.Value) * (Device.Idiom == TargetIdiom.Tablet ? 2 : 1.2);
                            }
                            break;
                        case "FontWeight":
                            if (ctrl is IBBFont && kvp.Value == "Bold")
                            {
                                (ctrl as IBBFont).FontAttributes = FontAttributes.Bold;
                            }
                            else if (kvp.Value == "Bold")
                            {
                                attributes = FontAttributes.Bold;
                            }
                            break;
                        // Parsed as an int, so a value with a decimal part throws.
                        case "RowHeight":
                            if (ctrl is BBListView)
                            {
                                (ctrl as BBListView).RowHeight = int.Parse(kvp.Value);
                            }
                            break;
                        case "AlternatingBackColor":
                            if (ctrl is BBListView)
                            {
                                (ctrl as BBListView).AlternatingRowBackgroundColor = Color.FromHex(ReplaceColor(kvp.Value));
                            }
                            break;
                    }
                }
                // A size above zero builds a new system font with the gathered weight; otherwise
                // the entry's current font only gets the weight, so a style with just FontWeight
                // Bold keeps the default size.
                if (ctrl is BBEntry)
                {
                    var entry = ctrl as BBEntry;
                    if (fs > 0)
                    {
                        entry.Font = Font.SystemFontOfSize(fs, attributes);
                    }
                    else
                    {
                        entry.Font = entry.Font.WithAttributes(attributes);
                    }
                }
            }
            // The Grid attached properties take effect when the view is added to the layout grid.
            var element = ctrl as View;
            Grid.SetColumn(element, control.Column);
            Grid.SetRow(element, control.Row);
            Grid.SetColumnSpan(element, control.ColumnSpan);
            Grid.SetRowSpan(element, control.RowSpan);

            return element;
        }

        /// <summary>
        /// Returns every value unchanged, so skin colours reach Color.FromHex as sent.
        /// </summary>
        private string ReplaceColor (string col)
        {
            switch (col)
            {
                default:
                    return col;
            }
        }

        /// <summary>
        /// Reads one byte at a time until the 0x02 end byte, then drops the first byte (the 0x01
        /// start byte) and the last: bytes 1, 'h', 'i', 2 give "hi", which is trimmed and parsed.
        /// The buffer starts at 0, so the loop always reads at least once, and a read of 0 bytes
        /// means the peer closed the socket.
        /// </summary>
        private async Task<IFenriZaClientMessage> AwaitMessage()
        {
            var currentByte = new byte[1];
            var result = new List<byte>();
            while (currentByte[0] != (byte)2)
            {
                var read = await client.ReadStream.ReadAsync(currentByte, 0, 1);
                if (read == 0)
                {
                    throw new System.IO.IOException("Connection closed");
                }
                result.Add(currentByte[0]);
            }
            result.RemoveAt(0);
            result.RemoveAt(result.Count - 1);
            return ClientMessageParser.Parse(Encoding.UTF8.GetString(result.ToArray()).Trim());
        }

        private async Task SendMessage (IFenriZaServerMessage message)
        {
            // The text is sent as UTF-8, as incoming frames are decoded.
            var result = Encoding.UTF8.GetBytes(message.GetMessage()).ToList();
            // Frames the text the way AwaitMessage expects: "A" is sent as bytes 1, 65, 2.
            result.Insert(0, Convert.ToByte(1));
            result.Add(Convert.ToByte(2));

            // One frame at a time: the heartbeat timer sends from another thread.
            await Sending.WaitAsync();
            try
            {
                await client.WriteStream.WriteAsync(result.ToArray(), 0, result.Count);
            }
            finally
            {
                Sending.Release();
            }
        }

        /// <summary>
        /// Sets the flag first so a restart already in progress stops acting; the disconnect is not
        /// awaited before the client is disposed and the timer stopped.
        /// </summary>
        public void Dispose()
        {
            disposed = true;
            ShowConnectionScreen();
            if (client != null)
            {
                try
                {
                    client.DisconnectAsync();
                }
                catch
                {
                }
                client.Dispose();
                client = null;
            }
            if (Timer != null)
            {
                Timer.Dispose();
                Timer = null;
            }
        }
    }
}
