using System;
using System.IO;
using System.Linq;
using com.torvinex.bugreport;
using UnityEngine;
using Xunit;

// One class, so the tests that set Unity's statics and the console never run side by side.
public class BugReportTests : IDisposable
{
	private readonly string							cache;

	public BugReportTests()
	{
		// A fresh unique folder per test lets the subject test demand exactly one report folder
		// under it.
		cache = Directory.CreateTempSubdirectory().FullName;
		Application.temporaryCachePath = cache;
		// Platform is reset because the device-info theory sets IPhonePlayer; Screen and
		// SystemInfo values stay as the last test left them.
		Application.platform = RuntimePlatform.LinuxPlayer;
	}

	public void										Dispose()
	{
		Directory.Delete(cache, true);
	}

	private static string							Capture(Action action)
	{
		TextWriter console = Console.Out;
		var output = new StringWriter();
		Console.SetOut(output);
		try
		{
			action();
		}
		finally
		{
			// Restoring in finally keeps a throwing action from leaving later tests writing into
			// an abandoned StringWriter.
			Console.SetOut(console);
		}
		return output.ToString();
	}

	// Prepares and shares at once, driven as the example drives it.
	private static string							Prepare(Report report)
	{
		// Passing true shares as soon as preparing ends, so the returned output already holds the
		// share lines.
		return Capture(() => Program.Run(BugReport.Prepare(report, true)));
	}

	private static string[]							Files(string output)
	{
		// Console.WriteLine ends lines with Environment.NewLine, so splitting on it yields whole
		// lines.
		return output.Split(Environment.NewLine)
			.Where(line => line.StartsWith("Share file: "))
			.Select(line => line.Substring("Share file: ".Length)).ToArray();
	}

	[Theory]
	[InlineData(null, null, "Bug Report for: Space Game", "See attachments for bug report!")]
	[InlineData("Crash", "Steps", "Crash", "Steps")]
	public void										PrepareMakesFolderAndPicksSubjectAndBody(
		string subject, string body, string sharedSubject, string sharedBody)
	{
		Application.productName = "Space Game";
		string output = Prepare(new Report() { subject = subject, body = body });

		string folder = Directory.GetDirectories(Path.Combine(cache, "BugReport")).Single();
		// The report folder's name must parse as a long, so it is a whole number.
		Assert.True(long.TryParse(Path.GetFileName(folder), out _));
		// Appending the line ending pins the match to the full line, so a longer subject that
		// merely begins with the expected one fails.
		Assert.Contains("Share subject: " + sharedSubject + Environment.NewLine, output);
		Assert.Contains("Share text: " + sharedBody + Environment.NewLine, output);
		Assert.Empty(Files(output));
	}

	[Fact]
	public void										ScreenshotIsAPngOfTheScreenAttachedFirst()
	{
		// An odd 5 by 3 size makes the width and height in the PNG header distinct and easy to
		// check.
		Screen.width = 5;
		Screen.height = 3;
		SystemInfo.graphicsUVStartsAtTop = true;
		string[] files = Files(Prepare(new Report() { takeScreenshot = true, includeAppInfo = true }));

		Assert.Equal(new[] { "screenshot.png", "AppInfo.txt" }, files.Select(Path.GetFileName));
		byte[] png = File.ReadAllBytes(files[0]);
		Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
		// IHDR: width then height, big-endian, from byte 16
		Assert.Equal(new byte[] { 0, 0, 0, 5, 0, 0, 0, 3 }, png.Skip(16).Take(8));
	}

	[Fact]
	public void										AppInfoDumpsApplication()
	{
		string[] files = Files(Prepare(new Report() { includeAppInfo = true }));

		Assert.Equal("AppInfo.txt", Path.GetFileName(files.Single()));
		string[] lines = File.ReadAllLines(files[0]);
		// The dump starts with the heading "AppInfo" followed by a blank line.
		Assert.Equal(new[] { "AppInfo", "" }, lines.Take(2));
		Assert.Contains("temporaryCachePath : " + cache, lines);
	}

	[Theory]
	[InlineData(RuntimePlatform.LinuxPlayer, "SystemInfo ScreenInfo", "graphicsUVStartsAtTop : ")]
	[InlineData(RuntimePlatform.IPhonePlayer, "IosInfo SystemInfo ScreenInfo", "systemVersion : ")]
	public void										DeviceInfoDumpsSystemScreenAndIosOnAnIPhone(
		RuntimePlatform platform, string names, string firstFileLine)
	{
		Application.platform = platform;
		Screen.width = 5;
		string[] files = Files(Prepare(new Report() { includeDeviceInfo = true }));

		Assert.Equal(names.Split(' '), files.Select(Path.GetFileNameWithoutExtension));
		Assert.Contains(firstFileLine, File.ReadAllText(files[0]));
		Assert.Contains("width : 5", File.ReadAllLines(files.Last()));
	}

	[Fact]
	public void										FileDataBecomeTextFilesInOrderSkippingEmptyOnes()
	{
		var report = new Report()
		{
			fileData = new[]
			{
				new FileData() { dataId = "log", data = "first line" },
				new FileData() { dataId = "", data = "no id" },
				new FileData() { dataId = "empty", data = "" },
				new FileData() { dataId = "notes", data = "abc" }
			}
		};
		string output = Prepare(report);
		string[] files = Files(output);

		Assert.Equal(new[] { "log.txt", "notes.txt" }, files.Select(Path.GetFileName));
		Assert.Equal("first line", File.ReadAllText(files[0]));
		Assert.Equal("abc", File.ReadAllText(files[1]));
		// The entry with an empty id yields no file; only the file list checks that, while empty
		// data is expected to log a warning.
		Assert.Contains("Warning: BugReport couldn't write data id: empty, continuing", output);
	}

	[Fact]
	public void										ShareWaitsForPrepareWhenNotSharedAtOnce()
	{
		var report = new Report();
		var prepare = BugReport.Prepare(report, false);

		// Sharing before the coroutine has run prints nothing, and running it with false prints no
		// share; only a later Share does.
		Assert.Empty(Capture(report.Share));
		Assert.DoesNotContain("Share subject", Capture(() => Program.Run(prepare)));
		Assert.Contains("Share subject", Capture(report.Share));
	}

	[Fact]
	public void										CacheFolderThatCannotBeMadeLogsAndSharesNothing()
	{
		string file = Path.Combine(cache, "file");
		File.WriteAllText(file, "");
		// A directory can't be created beneath a regular file, which forces the cache folder
		// creation to fail.
		Application.temporaryCachePath = Path.Combine(file, "cache");
		var report = new Report() { includeAppInfo = true };

		string output = Prepare(report);

		Assert.Contains("Error: BugReport couldn't create path: ", output);
		// Not even the subject line may appear, and a later Share still prints nothing.
		Assert.DoesNotContain("Share", output);
		Assert.Empty(Capture(report.Share));
	}
}
