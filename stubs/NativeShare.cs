// Stand-in for the NativeShare plug-in. There is no share sheet here, so Share prints what it
// would share: the subject, the text and each attached file's path.
using System;
using System.Collections.Generic;

public class NativeShare
{
	private string									subject;
	private string									text;
	private List<string>							files = new List<string>();

	public NativeShare								SetSubject(string subject)
	{
		this.subject = subject;
		return this;
	}

	public NativeShare								SetText(string text)
	{
		this.text = text;
		return this;
	}

	public NativeShare								AddFile(string filePath)
	{
		files.Add(filePath);
		return this;
	}

	public void										Share()
	{
		Console.WriteLine("Share subject: " + subject);
		Console.WriteLine("Share text: " + text);
		foreach (string file in files)
		{
			Console.WriteLine("Share file: " + file);
		}
	}
}
