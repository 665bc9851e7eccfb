/*
 * Launches ShellExec.exe under mono from a fresh temporary directory, with TOOL and V set in its
 * environment, and checks only outside effects: a window title found by xdotool, files created,
 * the arguments a shell script records, or mono's debug log. Every launched process is tracked and
 * killed in Dispose. Checks that read the script's output need MakeTool first.
 */
using System.Diagnostics;
using Xunit;

// Runs the built ShellExec.exe under mono, as a user would, from a fresh working directory.
public class ShellExecTests : IDisposable
{
    /// <summary>
    /// Climbs four levels from the test output folder to the project's net48 Debug build.
    /// </summary>
    static readonly string Exe = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../src/bin/Debug/net48/ShellExec.exe"));
    readonly string dir = Directory.CreateTempSubdirectory().FullName;
    readonly List<Process> started = new();

    // A script in a folder whose name holds a space; it writes the arguments it gets to the file out.
    string Tool => Path.Combine(dir, "my dir", "tool");

    Process ShellExec(string args, bool log = false)
    {
        // Standard output is redirected only when logging, so that caller must read it.
        var start = new ProcessStartInfo("mono", $"{Exe} {args}") { WorkingDirectory = dir, RedirectStandardOutput = log };
        start.Environment["TOOL"] = Tool;
        start.Environment["V"] = "val";
        // The io-layer debug log is where the about test sees the page handed to the shell.
        if (log) { start.Environment["MONO_LOG_LEVEL"] = "debug"; start.Environment["MONO_LOG_MASK"] = "io-layer"; }
        var process = Process.Start(start);
        started.Add(process);
        return process;
    }

    int Sh(string command)
    {
        using var sh = Process.Start(new ProcessStartInfo("sh") { ArgumentList = { "-c", command }, WorkingDirectory = dir });
        sh.WaitForExit();
        return sh.ExitCode;
    }

    static void Poll(Func<bool> done)
    {
        // Tries up to 100 times, 200 ms apart (about 20 seconds), then asserts one final check.
        for (int i = 0; i < 100 && !done(); i++) Thread.Sleep(200);
        Assert.True(done());
    }

    void MakeTool()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Tool));
        File.WriteAllText(Tool, "#!/bin/sh\nprintf '%s|' \"$@\" > out\n");
        Sh("chmod +x 'my dir/tool'");
    }

    string ToolOutput()
    {
        string output = "", path = Path.Combine(dir, "out");
        // Waits for non-empty content, because the script's redirect creates the file before
        // printf writes to it.
        Poll(() => File.Exists(path) && (output = File.ReadAllText(path)) != "");
        return output;
    }

    public void Dispose()
    {
        foreach (var process in started) { process.Kill(); process.WaitForExit(); }
    }

    [Theory]
    [InlineData("", "ShellExec Syntax")]
    [InlineData("/?", "ShellExec Syntax")]
    [InlineData("nosuchfile", "ShellExec")]
    [InlineData("/ec", "ShellExec")]
    public void ShowsDialog(string args, string title)
    {
        ShellExec(args);
        // The --sync option waits for a window whose title matches exactly, and timeout makes the
        // exit code non-zero after 60 seconds.
        Assert.Equal(0, Sh($"timeout 60 xdotool search --sync --name '^{title}$'"));
    }

    [Fact]
    public void StartsFileWithArgumentsAsTypedInCurrentDirectory()
    {
        ShellExec("touch \"a b\" c");
        Poll(() => File.Exists(Path.Combine(dir, "a b")) && File.Exists(Path.Combine(dir, "c")));
    }

    [Theory]
    [InlineData("/ec", "one|%V%|")]
    [InlineData("/ea", "one|val|")]
    public void ExpandsVariables(string option, string expected)
    {
        MakeTool();
        ShellExec($"{option} %TOOL% one %V%");
        Assert.Equal(expected, ToolOutput());
    }

    [Fact]
    public void StartsFileNameOnClipboard()
    {
        MakeTool();
        Assert.Equal(0, Sh($"printf %s '{Tool}' | xclip -selection clipboard"));
        ShellExec("/c");
        // A lone "|" means the script got no arguments, since printf '%s|' with nothing to print
        // still prints one "|".
        Assert.Equal("|", ToolOutput());
    }

    [Fact]
    public void AboutHandsPageToShell()
    {
        string log = "";
        var shellExec = ShellExec("/about", log: true);
        shellExec.OutputDataReceived += (_, line) => log += line.Data + "\n";
        shellExec.BeginOutputReadLine();
        Poll(() => log.Contains("http://blogs.example/archive/shellexec-a-tiny-tool.aspx"));
    }
}
