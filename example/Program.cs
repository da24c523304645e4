// The example start, doing Unity's part for a game:
// dotnet run --project example -- "<subject>" "<body>" id=text ...
// An empty subject or body leaves the default.
using System.Collections;
using System.Collections.Generic;
using com.torvinex.bugreport;

var fileData = new List<FileData>();
for (int i = 2; i < args.Length; i++)
{
	string[] pair = args[i].Split('=', 2);
	fileData.Add(new FileData() { dataId = pair[0], data = pair.Length > 1 ? pair[1] : "" });
}

var report = new Report()
{
	subject = args.Length > 0 ? args[0] : null,
	body = args.Length > 1 ? args[1] : null,
	takeScreenshot = true,
	includeAppInfo = true,
	includeDeviceInfo = true,
	fileData = fileData.ToArray()
};
Program.Run(BugReport.Prepare(report, false));
report.Share();

public partial class Program
{
	// Runs a coroutine as Unity does: a yielded IEnumerator runs inline to its end, any other
	// yielded value only waits a step.
	public static void								Run(IEnumerator coroutine)
	{
		while (coroutine.MoveNext())
		{
			if (coroutine.Current is IEnumerator inner)
			{
				Run(inner);
			}
		}
	}
}
