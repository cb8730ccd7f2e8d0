/*
 * Runs three built programs under mono and checks their exit codes, console text and the folders
 * they leave. Terminal.Run builds the command, starts it either in a pseudo-terminal or with piped
 * output, and collects the output. If given a marker, it writes Ctrl-C once the marker has
 * appeared. Each test makes its own temporary folders with NewFolder and asserts on what Run
 * returns and on the file system afterwards.
 */
using System.Diagnostics;
using System.Text;
using Xunit;

static class Terminal
{
    /// <summary>
    /// Four levels above the test binaries' folder, so the relative Exe paths of the test classes
    /// resolve against it.
    /// </summary>
    static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));

    // Starts a built program with mono inside a pseudo-terminal of 40 rows and 100 columns, as its
    // progress line needs; sends Ctrl-C once the output shows interruptAt. -1 exits as 255. exec makes
    // mono the terminal's only process, so Ctrl-C reaches it alone and not also the shell (dash dies of it).
    // redirected runs it with its output to a pipe instead, as a scheduled job does.
    public static (int Code, string Output) Run(string exe, string[] args, string interruptAt = null, bool redirected = false)
    {
        var words = new[] { Path.Combine(Root, exe) }.Concat(args).Select(a => "'" + a + "'");
        var command = "exec mono " + string.Join(" ", words);
        // script's -q drops its banner, -e passes on the child's exit code, -c runs the command,
        // and /dev/null throws away the typescript file.
        var start = redirected ? new ProcessStartInfo("sh", ["-c", command])
            : new ProcessStartInfo("script", ["-qec", "stty rows 40 cols 100; " + command, "/dev/null"]);
        // Standard input is redirected so the Ctrl-C byte can be written; inside the
        // pseudo-terminal the terminal driver turns 0x03 into an interrupt.
        start.RedirectStandardInput = true;
        start.RedirectStandardOutput = true;
        // Makes mono write UTF-8, so the Polish letters the assertions look for come through
        // intact.
        start.Environment["LANG"] = "C.UTF-8";
        start.Environment["TERM"] = "xterm";
        using var process = Process.Start(start);
        var output = new StringBuilder();
        var buffer = new char[4096];
        int read;
        // Read returns 0 only when the output pipe closes, which ends the loop once the program
        // has finished.
        while ((read = process.StandardOutput.Read(buffer, 0, buffer.Length)) > 0)
        {
            output.Append(buffer, 0, read);
            // Searches all the text so far, so a marker split across two reads is still found;
            // clearing interruptAt afterwards sends Ctrl-C only once.
            if (interruptAt != null && output.ToString().Contains(interruptAt))
            {
                process.StandardInput.Write('\x03');
                process.StandardInput.Flush();
                interruptAt = null;
            }
        }
        // Called after end of output, so ExitCode is available.
        process.WaitForExit();
        return (process.ExitCode, output.ToString());
    }

    public static string NewFolder()
    {
        return Directory.CreateTempSubdirectory("programs-").FullName;
    }
}

public class DayOfWeekTests
{
    const string Exe = "001_dayOfWeek/bin/Debug/net48/dayOfWeek.exe";

    [Theory]
    [InlineData("", true, false)]
    [InlineData("/Q", false, false)]
    [InlineData("/n /q", false, true)]
    public void ExitsWithTodaysWeekday(string args, bool prints, bool sundayFirst)
    {
        var today = DateTime.Now.DayOfWeek;
        // With sundayFirst, Sunday (0) maps to 1 and Saturday (6) to 7; otherwise Monday to
        // Saturday keep 1 to 6 and Sunday becomes 7. On a Wednesday (3) this gives 4 and 3.
        var expected = sundayFirst ? (int)today + 1 : today == DayOfWeek.Sunday ? 7 : (int)today;

        // RemoveEmptyEntries turns "" into no arguments and "/n /q" into two.
        var (code, output) = Terminal.Run(Exe, args.Split(' ', StringSplitOptions.RemoveEmptyEntries));

        Assert.Equal(expected, code);
        // The printing case expects the enum name, " ->" and the number, e.g. "Wednesday ->3"; the
        // quiet cases expect no output.
        Assert.Equal(prints ? today + " ->" + expected : "", output.Trim());
    }

    [Fact]
    public void UnknownFirstArgumentPrintsHelp()
    {
        var (code, output) = Terminal.Run(Exe, ["/X", "/Q"]);

        Assert.Equal(0, code);
        Assert.Contains("Program zwraca errorlevel jako dzien tygodnia", output);
    }
}

public class DeleteOldBackupsTests
{
    const string Exe = "002_DeleteOldBackups/bin/Debug/net48/DeleteOldBackups.exe";

    /// <summary>
    /// Makes one BACKUP_&lt;date&gt; folder per date, each holding the given number of files
    /// containing the date, plus OTHER, which does not match the pattern and must survive.
    /// </summary>
    static string Backups(int files, params string[] dates)
    {
        var folder = Terminal.NewFolder();
        foreach (var date in dates)
        {
            var backup = Directory.CreateDirectory(Path.Combine(folder, "BACKUP_" + date)).FullName;
            for (var i = 0; i < files; i++)
                File.WriteAllText(Path.Combine(backup, "file" + i), date);
        }
        Directory.CreateDirectory(Path.Combine(folder, "OTHER"));
        return folder;
    }

    static string[] Left(string folder)
    {
        // Sorted, so the assertions can compare against an exact list.
        return Directory.GetDirectories(folder).Select(Path.GetFileName).Order().ToArray();
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void KeepsTheNewestCopies(bool redirected)
    {
        // Four copies with 2 kept: the 2015 and 2016-01 folders go and the 2016-10 and 2017
        // folders stay. The dates are listed out of order, so only sorting by date can give this
        // result.
        var folder = Backups(1, "2016-10-16_13-28-12", "2015-01-01_00-00-00", "2017-05-05_05-05-05", "2016-01-01_00-00-00");

        var (code, output) = Terminal.Run(Exe, ["2", folder], redirected: redirected);

        Assert.Equal(0, code);
        // The program prints the path upper-cased, so the expected text is upper-cased too.
        Assert.Contains("Usuwam folder: " + Path.Combine(folder, "BACKUP_2015-01-01_00-00-00").ToUpper(), output);
        Assert.Contains("===== Koniec !!! =====", output);
        Assert.Equal(["BACKUP_2016-10-16_13-28-12", "BACKUP_2017-05-05_05-05-05", "OTHER"], Left(folder));
    }

    [Fact]
    public void DeletesNothingWhenThereAreNoMoreCopiesThanKept()
    {
        // Two copies with 3 kept, so nothing goes; the 3 remaining folders are both backups plus
        // OTHER.
        var folder = Backups(1, "2016-10-16_13-28-12", "2015-01-01_00-00-00");

        var (code, output) = Terminal.Run(Exe, ["3", folder]);

        Assert.Equal(0, code);
        Assert.Contains("Nic nie usuwam", output);
        Assert.Equal(3, Left(folder).Length);
    }

    [Fact]
    public void RefusesACountThatIsNotANumber()
    {
        var (code, output) = Terminal.Run(Exe, ["dwa", Terminal.NewFolder()]);

        // 255 is how the -1 exit code shows up.
        Assert.Equal(255, code);
        Assert.Contains("1 parametr jest nieprawidłowy", output);
        Assert.Contains("Wymagane parametry programu:", output);
    }

    [Fact]
    public void CtrlCStopsAfterTheCurrentFolder()
    {
        // With 1000 files per folder, deletion is slow enough for Ctrl-C to arrive while the
        // oldest folder is being removed. Keeping 0 would otherwise remove all three.
        var folder = Backups(1000, "2015-01-01_00-00-00", "2016-01-01_00-00-00", "2017-01-01_00-00-00");

        var (code, _) = Terminal.Run(Exe, ["0", folder], "Usuwam folder:");

        Assert.Equal(156, code);
        var left = Left(folder);
        Assert.DoesNotContain("BACKUP_2015-01-01_00-00-00", left);
        Assert.Contains("BACKUP_2017-01-01_00-00-00", left);
        // Every surviving backup still has all 1000 files, so no folder was left half deleted.
        Assert.All(left.Where(f => f != "OTHER"), f => Assert.Equal(1000, Directory.GetFiles(Path.Combine(folder, f)).Length));
    }
}

public class PrilaRioTests
{
    const string Exe = "003_PrilaRio/bin/Debug/net48/PrilaRio.exe";

    [Fact]
    public void CopiesTheTree()
    {
        var src = Terminal.NewFolder();
        var dst = Path.Combine(Terminal.NewFolder(), "copy");
        // Three folder names of 100 characters push the destination path past 260 characters, as
        // checked below.
        var deep = Path.Combine("sub", new string('a', 100), new string('b', 100), new string('c', 100));
        Directory.CreateDirectory(Path.Combine(src, deep));
        File.WriteAllText(Path.Combine(src, "top.txt"), "top");
        File.WriteAllText(Path.Combine(src, deep, "deep.txt"), "deep");
        // 3 << 20 is 3,145,728 bytes of the pattern i*7 cut to a byte, so a copy that drops or
        // reorders a chunk fails the byte comparison.
        File.WriteAllBytes(Path.Combine(src, "sub", "big.bin"), Enumerable.Range(0, 3 << 20).Select(i => (byte)(i * 7)).ToArray());
        File.WriteAllText(Path.Combine(src, "sub", "readonly.txt"), "ro");
        // The source file is read-only, yet the check at the end expects its copy to be writable
        // by the user.
        File.SetAttributes(Path.Combine(src, "sub", "readonly.txt"), FileAttributes.ReadOnly);
        var folders = Directory.GetDirectories(src, "*", SearchOption.AllDirectories);
        // Set after all files exist, because adding a file to a folder changes that folder's write
        // time; the copies must carry these times.
        foreach (var folder in folders)
            Directory.SetLastWriteTime(folder, new DateTime(2016, 10, 16, 13, 28, 12));

        var (code, output) = Terminal.Run(Exe, [src, dst]);

        Assert.Equal(0, code);
        // Shows that the test really goes beyond 260 characters.
        Assert.True(Path.Combine(dst, deep, "deep.txt").Length > 260);
        Assert.Contains("Skopiowano: ", output);
        Assert.Contains("===== Koniec !!! =====", output);
        var files = Directory.GetFiles(src, "*", SearchOption.AllDirectories);
        Assert.Equal(files.Length, Directory.GetFiles(dst, "*", SearchOption.AllDirectories).Length);
        foreach (var file in files)
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Join(dst, Path.GetRelativePath(src, file))));
        foreach (var folder in folders)
            Assert.Equal(Directory.GetLastWriteTime(folder), Directory.GetLastWriteTime(Path.Join(dst, Path.GetRelativePath(src, folder))));
        Assert.True(File.GetUnixFileMode(Path.Combine(dst, "sub", "readonly.txt")).HasFlag(UnixFileMode.UserWrite));
    }

    [Fact]
    public void AFailedCopyInASubfolderIsReported()
    {
        var src = Terminal.NewFolder();
        var dst = Path.Combine(Terminal.NewFolder(), "copy");
        Directory.CreateDirectory(Path.Combine(src, "a"));
        Directory.CreateDirectory(Path.Combine(src, "b"));
        File.WriteAllText(Path.Combine(src, "a", "file.txt"), "a");
        File.WriteAllText(Path.Combine(src, "b", "file.txt"), "b");
        // A file where the destination needs folder a makes the copy of that subfolder fail.
        Directory.CreateDirectory(dst);
        File.WriteAllText(Path.Combine(dst, "a"), "");

        var (code, output) = Terminal.Run(Exe, [src, dst]);

        Assert.Equal(255, code);
        Assert.Contains("Błąd kopiowania: ", output);
        Assert.Contains("Występowały błędy !!!!", output);
        // Folder b is still copied after folder a fails.
        Assert.Equal("b", File.ReadAllText(Path.Combine(dst, "b", "file.txt")));
    }

    [Fact]
    public void MissingSourceIsReportedAfterTheDestinationIsMade()
    {
        var dst = Path.Combine(Terminal.NewFolder(), "copy");

        // The source sits beside the destination in the same temporary folder and is never
        // created.
        var (code, output) = Terminal.Run(Exe, [Path.Combine(dst, "..", "missing"), dst]);

        Assert.Equal(255, code);
        Assert.Contains("Katalog źródłowy nie istnieje", output);
        Assert.True(Directory.Exists(dst));
    }

    [Fact]
    public void OneArgumentPrintsTheInfo()
    {
        var (code, output) = Terminal.Run(Exe, [Terminal.NewFolder()]);

        // A single argument gives 254 together with the usage text.
        Assert.Equal(254, code);
        Assert.Contains("Wprowadź poprawie parametry:", output);
    }

    [Fact]
    public void CtrlCStopsTheCopy()
    {
        var src = Terminal.NewFolder();
        var dst = Path.Combine(Terminal.NewFolder(), "copy");
        // 2000 files keep the copy running when Ctrl-C arrives.
        for (var i = 0; i < 2000; i++)
            File.WriteAllText(Path.Combine(src, "file" + i), "x");

        var (code, output) = Terminal.Run(Exe, [src, dst], "Skopiowano:");

        Assert.Equal(156, code);
        Assert.Contains("===== Przerwano przez użytkownika (Ctrl-c) =====", output);
        // At least one file was copied before the marker appeared, but not all of them.
        Assert.InRange(Directory.GetFiles(dst).Length, 1, 1999);
    }
}
