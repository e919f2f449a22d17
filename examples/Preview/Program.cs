/*
 * Plays the Stream Deck application's part: reads a JSON array of steps and shows each on the
 * display object kept for its id, with a stand-in connection that prints every message as one
 * JSON line. Usage: Preview <steps.json>
 */
using BarRaider.SdTools;
using DisplayController.Button;
using DisplayController.Dial;
using DisplayController.Dial.LayoutItems;
using Newtonsoft.Json.Linq;
using Throttler;

// Each step id keeps one display object and its two throttlers for the whole run. A later step
// with the same id reuses them, so anything they keep between calls carries over from step to
// step.
var displays = new Dictionary<string, (object Display, ImageThrottler Images, TitleThrottler Titles)>();
foreach (JObject step in JArray.Parse(File.ReadAllText(args[0])))
{
    var id = (string)step["id"];
    var display = (string)step["display"];
    // A missing or null "force" or "resetLayout" counts as false.
    var force = (bool?)step["force"] ?? false;
    var resetLayout = (bool?)step["resetLayout"] ?? false;
    var customLayout = (string)step["customLayout"];
    // A step without "configuration" or "state" deserializes an empty object, so T keeps its
    // property initializers, for example a TextSize of 20.
    T Configuration<T>() => (step["configuration"] ?? new JObject()).ToObject<T>();
    T State<T>() => (step["state"] ?? new JObject()).ToObject<T>();
    // A blank customLayout reads the named file from the plugin's Layouts folder. Any other value
    // is resolved against the current directory. The file is read again on every dial step.
    List<LayoutObject> Layout(string file) => LayoutTools.ReadLayout(string.IsNullOrWhiteSpace(customLayout) ? Path.Combine(Tools.PluginPath, "Layouts", file) : Path.GetFullPath(customLayout));

    // The kind of display is fixed by the first step of an id. A later step with another "display"
    // still reaches the object created first.
    if (!displays.TryGetValue(id, out var shown))
    {
        var connection = new ConsoleConnection(id);
        // The key displays take no connection; they send only through the throttlers. Any other
        // name, such as "DialVUForBar", creates a Dial_VU.
        object created = display switch
        {
            "ButtonFader" => new Button_Fader(id, id),
            "ButtonVPot" => new Button_VPot(id, id),
            "DialBar" => new Dial_Bar(connection, id),
            "DialFader" => new Dial_Fader(connection, id),
            "DialVPot" => new Dial_VPot(connection, id),
            _ => new Dial_VU(connection, id),
        };
        displays[id] = shown = (created, new ImageThrottler(connection), new TitleThrottler(connection));
    }

    // The object's type picks the branch, not the step's "display".
    switch (shown.Display)
    {
        case Button_Fader fader:
            fader.Show(Configuration<Button_Fader_ConfigurationItem>(), State<Button_Fader_StateItem>(), shown.Images, force);
            break;
        case Button_VPot vpot:
            vpot.Show(Configuration<Button_VPot_ConfigurationItem>(), State<Button_VPot_StateItem>(), shown.Images, shown.Titles, force);
            break;
        case Dial_Bar bar:
            bar.Show(Configuration<Dial_BarConfigurationItem>(), State<Dial_BarStateItem>(), force, resetLayout, customLayout, Layout("ts_bar.json"));
            break;
        case Dial_Fader dialFader:
            dialFader.Show(Configuration<Dial_FaderConfigurationItem>(), State<Dial_FaderStateItem>(), force, resetLayout, customLayout, Layout("ts_fader.json"));
            // The thumbnail deserializes configuration and state again and is built apart from
            // Show.
            if ((bool?)step["thumbnail"] == true) PrintThumbnail(id, Dial_Fader.GetThumbnail(id, id, Configuration<Dial_FaderConfigurationItem>(), State<Dial_FaderStateItem>()));
            break;
        case Dial_VPot dialVPot:
            dialVPot.Show(Configuration<Dial_VPotConfigurationItem>(), State<Dial_VPotStateItem>(), force, resetLayout, customLayout, Layout("ts_vpot.json"));
            if ((bool?)step["thumbnail"] == true) PrintThumbnail(id, Dial_VPot.GetThumbnail(id, id, Configuration<Dial_VPotConfigurationItem>(), State<Dial_VPotStateItem>()));
            break;
        // The guarded Dial_VU cases must come before the plain one. "DialVUForBar", for example,
        // calls ShowForBar with the bar items, while any other name falls through to Show.
        case Dial_VU vu when display == "DialVUForFader":
            vu.ShowForFader(Configuration<Dial_FaderConfigurationItem>(), State<Dial_FaderStateItem>(), force, resetLayout);
            break;
        case Dial_VU vu when display == "DialVUForVPot":
            vu.ShowForVPot(Configuration<Dial_VPotConfigurationItem>(), State<Dial_VPotStateItem>(), force, resetLayout);
            break;
        case Dial_VU vu when display == "DialVUForBar":
            vu.ShowForBar(Configuration<Dial_BarConfigurationItem>(), State<Dial_BarStateItem>(), force, resetLayout);
            break;
        case Dial_VU vu:
            vu.Show(Configuration<Dial_VUConfigurationItem>(), State<Dial_VUStateItem>(), force, resetLayout);
            break;
    }
    // Throttled key images and titles arrive before the next step.
    if (display.StartsWith("Button")) Thread.Sleep(2 * shown.Images.Interval);
}

// Each thumbnail is printed as one compact JSON line.
static void PrintThumbnail(string id, string thumbnail) => Console.WriteLine(new JObject { ["event"] = "thumbnail", ["context"] = id, ["payload"] = thumbnail }.ToString(Newtonsoft.Json.Formatting.None));
