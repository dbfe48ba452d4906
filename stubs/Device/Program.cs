// Stands in for the electronic abacus (a device that isn't here): its command line, the pupil's hands typed on standard input, and the optional registration with the backend stand-in's device lookup.
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;

namespace Device
{
    static class Program
    {
        const string Usage = "usage: Device [--port 8081] [--ip 127.0.0.1] [--mac AA-BB-CC-DD-EE-01] [--fw 3.120] [--digits N] [--battery N] [--lookup ws://127.0.0.1:5080/] [--lan 127.0.0.2] [--wifi SSID[:PASSWORD]]";

        const string Help = @"commands:
  digits N           the beads show N (0..999999)
  button [name]      a button is pressed (every button counts the same)
  battery N | rssi N battery level in %, Wi-Fi level in dBm
  owner TOKEN        another teacher's app holds the device; `free` releases it
  motohours on|off   off: moto-hours expired (assign EXPIRED, status MotoHoursExpired)
  busy on|off        on: assign is answered BUSY
  poweroff | poweron the power button
  reset              restart (assignment, clock and task are lost)
  badcrc             the next frame goes out with a wrong CRC
  unknownid          a status goes out under a data id the app doesn't know (126)
  wait SECONDS       pause reading commands
  state | help | quit";

        static readonly DateTime Started = DateTime.Now;

        static int Main(string[] args)
        {
            var abacus = new Abacus { Mac = "AA-BB-CC-DD-EE-01", Fw = 3, FwSub = 120 };
            var ip = "127.0.0.1";
            var port = 8081;
            string lookup = null;
            try
            {
                for (var i = 0; i < args.Length; i++)
                {
                    switch (args[i])
                    {
                        case "--port":
                            port = int.Parse(args[++i]);
                            break;
                        case "--ip":
                            ip = args[++i];
                            break;
                        case "--mac":
                            var hex = new string(args[++i].Where(Uri.IsHexDigit).ToArray()).ToUpperInvariant();
                            abacus.Mac = hex.Length == 12 ? string.Join("-", Enumerable.Range(0, 6).Select(k => hex.Substring(k * 2, 2))) : throw new FormatException("a MAC has 12 hex digits");
                            break;
                        case "--fw":
                            var fw = Version.Parse(args[++i]);
                            abacus.Fw = (byte)fw.Major;
                            abacus.FwSub = (byte)fw.Minor;
                            break;
                        case "--digits":
                            abacus.Digits = Number(args[++i], 0, 999999);
                            break;
                        case "--battery":
                            abacus.Battery = (byte)Number(args[++i], 0, 100);
                            break;
                        case "--lookup":
                            lookup = args[++i];
                            break;
                        case "--lan":
                            abacus.LanIp = args[++i];
                            break;
                        case "--wifi":
                            // A network saved at an earlier setup: with --lan the abacus is on it from the start.
                            var net = args[++i].Split(':', 2);
                            abacus.Slots.Add((net[0], net.Length > 1 ? net[1] : ""));
                            break;
                        default:
                            throw new FormatException(args[i]);
                    }
                }

                // Runs talk to this machine only.
                if (!IPAddress.IsLoopback(IPAddress.Parse(ip)) || lookup != null && !IPAddress.IsLoopback(IPAddress.Parse(new Uri(lookup).Host))
                    || abacus.LanIp != null && !IPAddress.IsLoopback(IPAddress.Parse(abacus.LanIp)))
                    throw new FormatException("--ip, --lookup and --lan must be loopback addresses (127.x.x.x)");
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException || e is OverflowException)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(Usage);
                return 2;
            }

            _ = Link.Listen(ip, port, abacus).ContinueWith(t =>
            {
                Log("listener stopped: " + t.Exception?.GetBaseException().Message);
                Environment.Exit(1);
            }, TaskContinuationOptions.OnlyOnFaulted);
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    try
                    {
                        lock (abacus.Gate)
                            abacus.Tick();
                    }
                    catch (Exception e)
                    {
                        Log("tick failed: " + e);
                    }

                    await Task.Delay(50);
                }
            });
            abacus.JoinLan();
            if (lookup != null)
                Register(lookup, abacus, abacus.LanIp != null && abacus.Slots.Count > 0 ? abacus.LanIp : ip).Wait();
            Log(abacus.Describe());

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0 || words[0].StartsWith("#"))
                    continue;
                if (words[0] == "quit")
                    return 0;
                if (words[0] == "wait" && words.Length > 1 && double.TryParse(words[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var seconds))
                {
                    Thread.Sleep(TimeSpan.FromSeconds(seconds));
                    continue;
                }

                try
                {
                    lock (abacus.Gate)
                        Command(abacus, words);
                }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is OverflowException)
                {
                    Console.WriteLine($"{line}: {e.Message} (`help` lists the commands)");
                }
            }

            // Without standard input the abacus keeps serving.
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        static void Command(Abacus a, string[] w)
        {
            switch (w[0])
            {
                case "digits":
                    a.SetDigits(Number(w[1], 0, 999999));
                    break;
                case "button":
                    a.Press();
                    break;
                case "battery":
                    a.Battery = (byte)Number(w[1], 0, 100);
                    break;
                case "rssi":
                    a.Rssi = (sbyte)Number(w[1], -127, 0);
                    break;
                case "owner":
                    a.Free();
                    a.Owner = uint.Parse(w[1]);
                    a.Assigned = a.OwnerHeld = a.Owner != 0;
                    break;
                case "free":
                    a.Free();
                    break;
                case "motohours":
                    a.MotoHours = OnOff(w[1]);
                    break;
                case "busy":
                    a.Busy = OnOff(w[1]);
                    break;
                case "poweroff":
                    a.PowerOff();
                    break;
                case "poweron":
                    a.Off = false;
                    Log("powered on");
                    break;
                case "reset":
                    a.Reset();
                    break;
                case "badcrc":
                    a.BadCrc = true;
                    break;
                case "unknownid":
                    a.SendUnknownId();
                    break;
                case "state":
                    break;
                case "help":
                    Console.WriteLine(Help);
                    return;
                default:
                    throw new FormatException("unknown command");
            }

            Log(a.Describe());
        }

        static int Number(string s, int min, int max)
        {
            var n = int.Parse(s);
            return n >= min && n <= max ? n : throw new FormatException($"{s} is not in {min}..{max}");
        }

        static bool OnOff(string s) => s == "on" ? true : s == "off" ? false : throw new FormatException("on or off");

        /// <summary>Tells the backend stand-in's lookup where this abacus is, as the real one reports itself to the backend.</summary>
        static async Task Register(string url, Abacus abacus, string ip)
        {
            try
            {
                using var ws = new ClientWebSocket();
                using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                await ws.ConnectAsync(new Uri(url), timeout.Token);
                var json = JsonSerializer.Serialize(new { cmd = "register", mac = abacus.Mac, lIP = ip, battery_level = (int)abacus.Battery });
                await ws.SendAsync(Encoding.UTF8.GetBytes(json), WebSocketMessageType.Text, true, timeout.Token);
                var buffer = new byte[4096];
                var r = await ws.ReceiveAsync(buffer, timeout.Token);
                Log($"registered with {url}: {Encoding.UTF8.GetString(buffer, 0, r.Count)}");
                await ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "", timeout.Token);
            }
            catch (Exception e) when (e is WebSocketException || e is OperationCanceledException || e is HttpRequestException)
            {
                Log($"could not register with {url}: {e.Message}");
            }
        }

        public static void Log(string message)
        {
            Console.WriteLine($"[{(DateTime.Now - Started).TotalSeconds,7:0.00}] {message}");
        }
    }
}
