using System;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// The game as a player starts it: the example fed the README's command file.
/// </summary>
public class ExampleTests : Play
{
    /// <summary>The screen printed after each command, keyed by its place in the file.</summary>
    private static string[] PlayCommandFile()
    {
        string dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "example", "run.txt"))) dir = Path.GetDirectoryName(dir);
        TextReader stdin = Console.In;
        TextWriter stdout = Console.Out;
        var screen = new StringWriter();
        try
        {
            Console.SetIn(new StringReader(File.ReadAllText(Path.Combine(dir, "example", "run.txt"))));
            Console.SetOut(screen);
            Program.Main(new string[0]);
        }
        finally
        {
            Console.SetIn(stdin);
            Console.SetOut(stdout);
        }
        return screen.ToString().Split("\n> ");
    }

    [Fact]
    public void TheCommandFilePlaysTheMenuARunAndTheTutorial()
    {
        string[] screens = PlayCommandFile();
        string After(string command, int nth = 0) => screens.Where(s => s.StartsWith(command + "\n")).ElementAt(nth);

        Assert.Contains("ProfileScreenTitle", After("click ProfileTab"));
        Assert.Contains("SettingsScreenTitle", After("click SettingsTab"));
        Assert.Contains("ShopScreenTitle", After("click SettingsTab", 1));
        Assert.Contains("MainMenuScreenTitle", After("click ShopTab", 2));
        Assert.StartsWith("click PlayButton\n[Main Menu]", After("click PlayButton"));
        Assert.Contains("[LevelGen]", After("wait 4.2"));

        Assert.Contains("(50.4, 0.7)", After("press"));
        Assert.Contains("Pickups: 3", screens.First(s => s.Contains("Score: 1")));
        Assert.Contains("player: Gravity", After("wait 2", 8));
        Assert.Contains("timeScale=0.00", After("key Escape"));
        Assert.Contains("PauseMenuStats:", After("key Escape"));
        Assert.DoesNotContain("timeScale", After("wait 2.1"));
        Assert.Contains("DeathStats: 232 | 90 | 9", After("wait 1.5"));
        Assert.Contains("Score: 5 | 322", After("wait 0.8"));

        Assert.Contains("[Tutorial]", After("wait 1.1"));
        Assert.Contains("(32.4, 0.5)", After("wait 1", 2));
        Assert.Contains("(54.1, 0.5)", After("wait 3.5", 1));
        Assert.Contains("FinishMenuTitle: Tutorial complete", After("wait 3", 1));
        Assert.DoesNotContain("timeScale", After("key Escape", 2));
    }
}
