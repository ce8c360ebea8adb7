/*
 * Runs the built console program end to end and checks what it prints for each menu action. Each
 * test writes its bytes into its own temporary directory, then Run types a whole key script into
 * the exe under Mono inside a pseudo-terminal and returns the output split at each menu prompt.
 * Menu choices are single keys sent with no newline, while paths and typed numbers end with "\n".
 * So parts[i] is what the i-th menu key printed. xUnit creates a new instance per test, so dir and
 * its deletion in Dispose belong to one test.
 */
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace ReadingFileByBytes.Tests;

// Drives the built exe through Main as a user does: under Mono, in a 150x45 pseudo-terminal.
public class ProgramTests : IDisposable
{
    /// <summary>
    /// Run splits the output at MenuPrompt. The other two constants are matched inside the parts.
    /// </summary>
    const string MenuPrompt = "Введите число, чтобы выбрать, что необходимо сделать:";
    const string FilePrompt = "Введите ссылку на файл или введите 8 для выхода из программы:";
    const string Closed = "Файл закрыт, русерсы освобождены";

    /// <summary>
    /// Climbs five levels from the test output folder to the repository root, then enters src/bin.
    /// The parent folder name of the base directory, which is the build configuration folder, is
    /// reused so that both projects come from the same configuration.
    /// </summary>
    static readonly string Exe = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory,
        "../../../../../src/bin", Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd('/')))!,
        "net48/ReadingFileByBytes.exe"));

    /// <summary>
    /// Created once per test instance and deleted recursively with its files in Dispose.
    /// </summary>
    readonly string dir = Directory.CreateTempSubdirectory("rfbb").FullName;

    public void Dispose() => Directory.Delete(dir, true);

    /// <summary>
    /// Writes the exact bytes given, so a test's expected decimal output is just the same numbers
    /// joined by spaces.
    /// </summary>
    string DataFile(string name, params byte[] bytes)
    {
        string path = Path.Combine(dir, name);
        File.WriteAllBytes(path, bytes);
        return path;
    }

    // Types the keys at once and returns the exit code and the output, split at each menu prompt:
    // [0] is what came before the first prompt, [i] what the i-th menu key printed.
    static (int ExitCode, string[] Parts) Run(string keys)
    {
        // script runs the command in a pseudo-terminal, so the program sees a real console. -q
        // keeps script's own banner out of the output, -f flushes as it goes, -e passes the
        // child's exit code on, and /dev/null discards the typescript file.
        var start = new ProcessStartInfo("script")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            StandardInputEncoding = new UTF8Encoding(false),
            StandardOutputEncoding = Encoding.UTF8,
        };
        // The stty size is set before mono starts, so console size queries get fixed values. exec
        // makes mono the process whose exit code -e reports.
        foreach (string arg in new[] { "-qfec", $"stty cols 150 rows 45; exec mono '{Exe}'", "/dev/null" })
            start.ArgumentList.Add(arg);
        // A UTF-8 locale is needed for the Cyrillic prompts to reach the pipe intact.
        start.Environment["LANG"] = "C.UTF-8";

        using var process = Process.Start(start)!;
        // Reading starts before any keys are written, so a full output pipe cannot block the
        // program while the test is still writing.
        var output = process.StandardOutput.ReadToEndAsync();
        process.StandardInput.Write(keys);
        // Closing stdin ends the key script. A program still waiting for input then hits end of
        // input instead of hanging.
        process.StandardInput.Close();
        // A 30 s limit turns a hang into a failure that shows the output so far. Kill(true) also
        // ends mono under script.
        if (!process.WaitForExit(30000))
        {
            process.Kill(true);
            Assert.Fail("The program did not end; it printed:\n" + output.Result);
        }
        // Strips terminal escape codes, namely CSI sequences such as colour and cursor moves, plus
        // the ESC= and ESC> keypad modes, so the prompts can be matched as plain text.
        string text = Regex.Replace(output.Result, @"\x1b(\[[0-9;?]*[A-Za-z]|[=>])", "");
        // Every whitespace run, newlines included, becomes one space. That is why the expected
        // strings join the message lines with single spaces.
        var parts = text.Split(MenuPrompt).Select(p => Regex.Replace(p, @"\s+", " ").Trim()).ToArray();
        return (process.ExitCode, parts);
    }

    [Fact]
    public void Start_ForcesTheFilePrompt_AndEightThereEndsTheProgram()
    {
        // Typed at the first file prompt, 8 quits before any menu appears, so there is only one
        // part.
        var (exitCode, parts) = Run("8\n");

        Assert.Equal(0, exitCode);
        Assert.Single(parts);
        Assert.Contains("8.Закрыть программу " + FilePrompt, parts[0]);
        Assert.EndsWith(FilePrompt + " " + Closed, parts[0]);
    }

    [Fact]
    public void OpenFile_MissingOrEmptyPathIsReportedAndAskedAgain()
    {
        string missing = Path.Combine(dir, "missing.bin");
        string good = DataFile("a.bin", 7);

        var (_, parts) = Run($"{missing}\n\n{good}\n1" + "8");

        string start = parts[0];
        Assert.Contains($"Ошибка чтения. Could not find file \"{missing}\"", start);
        Assert.Contains("Path is empty", start);
        Assert.Equal(3, Regex.Matches(start, FilePrompt).Count);
        Assert.EndsWith(FilePrompt + " Файл открыт", start);
        Assert.Equal("7 Достигнут конец файла", parts[1]);
    }

    [Fact]
    public void OpenAnotherFile_TakesAGoodPath_AndKeepsTheOldFileAfterAFailedOne()
    {
        string first = DataFile("a.bin", 1);
        string second = DataFile("b.bin", 2);
        string missing = Path.Combine(dir, "missing.bin");

        var (_, parts) = Run($"{first}\n6{second}\n1" + $"6{missing}\n1" + "8");

        Assert.Equal(FilePrompt + " Файл открыт", parts[1]);
        Assert.Equal("2 Достигнут конец файла", parts[2]);
        Assert.Equal($"{FilePrompt} Ошибка чтения. Could not find file \"{missing}\" Файл для работы остался прежним!", parts[3]);
        Assert.Equal("2 Достигнут конец файла", parts[4]);
    }

    [Fact]
    public void ReadFromStart_PrintsAShortFileWholeInDecimal_AndRewinds()
    {
        string file = DataFile("a.bin", 0, 10, 255);

        var (_, parts) = Run($"{file}\n1" + "1" + "8");

        Assert.Equal("0 10 255 Достигнут конец файла", parts[1]);
        Assert.Equal("0 10 255 Достигнут конец файла", parts[2]);
    }

    [Fact]
    public void ReadNext_GoesOnChunkByChunk_AndRefusesAtTheEnd()
    {
        string file = DataFile("a.bin", 1, 2, 3, 4, 5);

        // With chunk size 2 over 5 bytes, the reads give 1 2, then 3 4, then the short chunk 5
        // with the end message. A fourth read is refused.
        var (_, parts) = Run($"{file}\n5" + "2\n" + "2" + "2" + "2" + "2" + "8");

        Assert.Equal("1 2", parts[2]);
        Assert.Equal("3 4", parts[3]);
        Assert.Equal("5 Достигнут конец файла", parts[4]);
        Assert.Equal("Достигнут конец файла Чтение невозможно", parts[5]);
    }

    [Fact]
    public void ReadPrevious_StepsBackAChunk_AlsoAfterTheShortLastOne_AndStopsAtTheStart()
    {
        string file = DataFile("a.bin", 1, 2, 3, 4, 5);

        // At position 4, after 3 4, going back shows 1 2. Going back again stays at 1 2. After the
        // short last chunk 5 (position 5), going back shows 3 4.
        var (_, parts) = Run($"{file}\n5" + "2\n" + "2" + "2" + "3" + "3" + "2" + "2" + "3" + "8");

        Assert.Equal("3 4", parts[3]);
        Assert.Equal("1 2", parts[4]);
        Assert.Equal("1 2", parts[5]);
        Assert.Equal("5 Достигнут конец файла", parts[7]);
        Assert.Equal("3 4", parts[8]);
    }

    [Fact]
    public void OutputSystem_SwitchesBetweenBinaryHexAndDecimal_AndAWrongKeyChangesNothing()
    {
        string file = DataFile("a.bin", 1, 10, 255);

        var (_, parts) = Run($"{file}\n" + "41" + "1" + "42" + "1" + "4x" + "1" + "43" + "1" + "8");

        Assert.EndsWith("- Изменено на Двоичная", parts[1]);
        Assert.Equal("1 1010 11111111 Достигнут конец файла", parts[2]);
        Assert.EndsWith("- Изменено на Шестнадцатиричная", parts[3]);
        Assert.Equal("1 a ff Достигнут конец файла", parts[4]);
        Assert.EndsWith("Введено неверное значение. Изменений в систму не внесено", parts[5]);
        Assert.Equal("1 a ff Достигнут конец файла", parts[6]);
        Assert.EndsWith("- Изменено на Десятичная", parts[7]);
        Assert.Equal("1 10 255 Достигнут конец файла", parts[8]);
    }

    [Fact]
    public void ChunkSize_TakesOneTo400_AndRefusesOthers()
    {
        // 401 bytes make the file longer than the largest chunk, so reading 400 prints no
        // end-of-file message. From 256 on, the casts wrap back to 0.
        byte[] bytes = Enumerable.Range(0, 401).Select(i => (byte)i).ToArray();
        string file = DataFile("a.bin", bytes);

        var (_, parts) = Run($"{file}\n" + "51\n" + "1" + "50\n" + "5401\n" + "5abc\n" + "1" + "5400\n" + "1" + "8");

        Assert.EndsWith("Введено новое значение: 1", parts[1]);
        Assert.Equal("0", parts[2]);
        // The keys 0, 401 and abc are each refused. Part 6 still prints only 0, which shows the
        // chunk size stayed 1.
        Assert.All(parts[3..6], part => Assert.EndsWith("400): Введено неверное значение", part));
        Assert.Equal("0", parts[6]);
        Assert.EndsWith("Введено новое значение: 400", parts[7]);
        Assert.Equal(string.Join(" ", bytes.Take(400)), parts[8]);
    }

    [Fact]
    public void Position_IsSetInside_ClampedPastTheEndAndBelowZero_AndAWordIsRefused()
    {
        string file = DataFile("a.bin", 1, 2, 3, 4, 5);

        // 99 is clamped to the file length 5 and -3 to 0. Reading after each shows where the
        // position really landed.
        var (_, parts) = Run($"{file}\n" + "72\n" + "2" + "799\n" + "2" + "7-3\n" + "2" + "7x\n" + "8");

        Assert.EndsWith("Установлена позиция 2", parts[1]);
        Assert.Equal("3 4 5 Достигнут конец файла", parts[2]);
        Assert.EndsWith("Установлена позиция 5 Достигнут конец файла", parts[3]);
        Assert.Equal("Достигнут конец файла Чтение невозможно", parts[4]);
        Assert.EndsWith("Установлена позиция 0", parts[5]);
        Assert.Equal("1 2 3 4 5 Достигнут конец файла", parts[6]);
        Assert.EndsWith("нулю): Введено неверное значение", parts[7]);
    }

    [Fact]
    public void Close_PrintsItsMessageAndExitsWithZero()
    {
        string file = DataFile("a.bin", 1);

        var (exitCode, parts) = Run($"{file}\n8");

        Assert.Equal(0, exitCode);
        Assert.Equal(2, parts.Length);
        Assert.Equal(Closed, parts[1]);
    }

    [Fact]
    public void AKeyThatIsNoOption_IsRefused()
    {
        string file = DataFile("a.bin", 1);

        var (_, parts) = Run($"{file}\n9" + "8");

        Assert.Equal("Введено неверное значение!", parts[1]);
    }
}
