/*
 * Runs the whole program once against the example's command file and checks the text it printed.
 * PlayCommandFile swaps the console's input and output for that run and splits the captured output
 * into one screen per prompt. The test then picks a screen by the command that begins it, and by
 * how many earlier screens began with the same command.
 */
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
        // Walks up from the test's base directory until it reaches a folder holding
        // example/run.txt. At the file system root GetDirectoryName returns null, so if the file
        // is never found, Path.Combine throws instead of looping forever.
        string dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "example", "run.txt"))) dir = Path.GetDirectoryName(dir);
        // The real console streams are saved so the finally block can restore them even if Main
        // throws. Without that, later tests in the same process would read from and write into
        // this run's streams.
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
        // Splitting on a newline followed by "> " gives one chunk per prompt. The first chunk is
        // the output printed before any prompt. Each later chunk should begin with the command
        // line that followed its prompt, which is what After matches on.
        return screen.ToString().Split("\n> ");
    }

    [Fact]
    public void TheCommandFilePlaysTheMenuARunAndTheTutorial()
    {
        string[] screens = PlayCommandFile();
        // The trailing newline makes "wait 2.1" match only that command, not "wait 2.15". The nth
        // argument counts from zero among matching screens, so ("click ShopTab", 2) picks the
        // third screen begun by that command. ElementAt throws, failing the test, when fewer
        // matches exist.
        string After(string command, int nth = 0) => screens.Where(s => s.StartsWith(command + "\n")).ElementAt(nth);

        Assert.Contains("ProfileScreenTitle", After("click ProfileTab"));
        Assert.Contains("SettingsScreenTitle", After("click SettingsTab"));
        Assert.Contains("ShopScreenTitle", After("click SettingsTab", 1));
        Assert.Contains("MainMenuScreenTitle", After("click ShopTab", 2));
        Assert.Contains("MainMenuScreenTitle", After("click ShopTab", 3));
        Assert.Contains("[LevelGen]", After("wait 4.2"));

        Assert.Contains("player: JumpDash at (30.7, 0.7)", After("press"));
        Assert.Contains("player: ZipZap", After("wait 2.51"));
        Assert.Contains("player: Gravity", After("wait 19.91"));
        Assert.Contains("timeScale=0.00", After("key Escape"));
        Assert.Contains("PauseMenuStats:", After("key Escape"));
        Assert.DoesNotContain("timeScale", After("wait 2.1"));
        Assert.Contains("camera: (1632.4, 3.5) size 7.0", After("wait 175"));
        Assert.Contains("DeathStats: 1711 | 0 | 0", After("wait 12.49"));
        Assert.Contains("Score: 5 | 1711", After("wait 0.8"));
        Assert.Contains("player: Scripted", After("press", 5));
        Assert.Contains("player: Dead at (110.8, 0.5)", After("wait 5"));

        Assert.Contains("[Tutorial]", After("wait 1.1"));
        Assert.Contains("PauseMenuStats:", After("key Escape", 2));
        Assert.Contains("(33.2, 0.5)", After("wait 1", 3));
        Assert.Contains("(54.9, 0.5)", After("wait 3.5"));
        Assert.Contains("FinishMenuTitle: Tutorial complete", After("wait 3", 1));
        Assert.DoesNotContain("timeScale", After("key Escape", 4));
        Assert.Contains("[Main Menu]", After("click FinishMenuMainMenuButton"));
    }
}
