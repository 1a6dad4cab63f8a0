/*
 * Checks that write_debug creates the log and then appends to it, and that Disposable.Create runs
 * its action once.
 */
using System;
using System.IO;

using Squirrel;
using telmeria;
using Xunit;

public class debug_outputTests
{
    // The same expression as debug_output.write_debug, written for Windows.
    public static readonly string log_path = AppDomain.CurrentDomain.BaseDirectory + "\\jalmetec_debug.txt";

    [Fact]
    public void Write_debug_creates_then_appends()
    {
        // Deleting first makes "first" the file's only line.
        File.Delete(log_path);

        DebugContainer.debug.write_debug("first");
        Assert.Equal(new[] { "first" }, File.ReadAllLines(log_path));

        DebugContainer.debug.write_debug("second");
        Assert.Equal(new[] { "first", "second" }, File.ReadAllLines(log_path));
    }

    [Fact]
    public void Disposable_runs_its_action_once()
    {
        int runs = 0;
        IDisposable disposable = Disposable.Create(() => runs++);

        disposable.Dispose();
        // The second Dispose must not run the action again.
        disposable.Dispose();

        Assert.Equal(1, runs);
    }
}
