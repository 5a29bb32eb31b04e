/*
 * Checks that the example, run under mono, produces a proxy DLL compiled from a template file and
 * sends each of the host's four calls through it. The constructor copies the example's build
 * output into a temporary folder, which Dispose deletes. Run starts the executable there and
 * returns its exit code and both output streams. The cases check the printed lines, reuse of the
 * DLL until the template is newer, and failure on a template that does not compile.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// Each case runs the built example under mono in a fresh folder, since the static constructor
// runs once a process.
public class ProxyTests : IDisposable {
    /// <summary>
    /// Text that follows the call name on each output line.
    /// </summary>
    private const string Values = " RStO12_Tafel_6_Zeile_1_V2019_1 277a756b7e674c5ca87104c70cf5ca93 13.0.613.0";
    private readonly string _dir = Directory.CreateTempSubdirectory().FullName;

    public ProxyTests() {
        // Walks up from the test's bin folder to the example's net48 build output.
        string built = Path.Combine(AppContext.BaseDirectory, "../../../../example/bin/Debug/net48");
        foreach (string file in Directory.GetFiles(built))
            File.Copy(file, Path.Combine(_dir, Path.GetFileName(file)));
    }

    public void Dispose() {
        Directory.Delete(_dir, true);
    }

    private string Dll => Path.Combine(_dir, "277a756b7e674c5ca87104c70cf5ca93_Proxy.dll");
    private string Template => Path.Combine(_dir, "ProxyDllTemplate.tpl");

    private (int Code, string Out, string Err) Run() {
        using Process process = Process.Start(new ProcessStartInfo("mono", Path.Combine(_dir, "Example.exe")) {
            WorkingDirectory = _dir, RedirectStandardOutput = true, RedirectStandardError = true
        })!;
        // Stderr is read asynchronously while stdout is read, so neither pipe can fill up and
        // stall the child process.
        string err = process.StandardError.ReadToEndAsync().Result;
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output, err);
    }

    // Writes the template with a write time later than the proxy DLL's.
    private void WriteTemplateLater(string text) {
        File.WriteAllText(Template, text);
        File.SetLastWriteTime(Template, File.GetLastWriteTime(Dll).AddSeconds(2));
    }

    [Fact]
    public void CallsReachTheCompiledTemplate() {
        var run = Run();
        Assert.True(run.Code == 0, run.Err);
        Assert.True(File.Exists(Dll));
        // One line per call, in the order Program makes them.
        Assert.Equal("GetLogicalNames" + Values + "\nGetInputParameters" + Values + "\nGetOutputParameters" + Values
            + "\nDraw" + Values + "\n", run.Out);
    }

    [Fact]
    public void DllIsReusedUntilTheTemplateIsNewer() {
        Assert.Equal(0, Run().Code);
        DateTime compiled = File.GetLastWriteTimeUtc(Dll);
        Assert.Contains("Draw" + Values, Run().Out);
        // An unchanged write time shows that the second run reused the DLL instead of recompiling.
        Assert.Equal(compiled, File.GetLastWriteTimeUtc(Dll));

        WriteTemplateLater(File.ReadAllText(Template).Replace("\"Draw\"", "\"Redraw\""));
        Assert.Contains("Redraw" + Values, Run().Out);

        // With the template gone, the last compiled DLL still serves the calls.
        File.Delete(Template);
        Assert.Contains("Redraw" + Values, Run().Out);
    }

    [Fact]
    public void TemplateThatDoesNotCompileFailsWithTheErrorsAndLeavesNoDll() {
        Assert.Equal(0, Run().Code);
        WriteTemplateLater("class {");
        var run = Run();
        Assert.NotEqual(0, run.Code);
        Assert.Contains("Failed to compile assembly from source!", run.Err);
        Assert.Contains("error CS1001", run.Err);
        // A failed compile leaves no stale DLL behind.
        Assert.False(File.Exists(Dll));
    }
}
