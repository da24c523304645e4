/*
 * Builds a bug report as a coroutine and stores it as a ready-to-send NativeShare on the Report.
 * Prepare creates a fresh folder under the temporary cache and picks the subject and body. It can
 * add a screenshot taken at end of frame, then text dumps of Application, iOS Device, SystemInfo
 * and Screen properties, and finally the caller's FileData entries. Each dump goes through
 * DumpProperties and the single-entry WriteFileData to become a .txt attachment. Report.Share does
 * nothing until Prepare has finished and set reportShare.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using System.Reflection;

namespace com.torvinex.bugreport
{
	/// <summary>
	/// Flags and extra files the caller fills in before Prepare. Prepare sets reportShare once the
	/// attachments are written.
	/// </summary>
	public class Report
	{
		public bool									takeScreenshot;
		public bool									includeAppInfo;
		public bool									includeDeviceInfo;
		public FileData[]							fileData;
		public NativeShare							reportShare;
		public string								subject;
		public string								body;

		public void									Share()
		{
			if (reportShare == null)
			{
				return;
			}
			reportShare.Share();
		}
	}

	public static class BugReport
	{
		/// <summary>
		/// Must be run as a coroutine, because the screenshot step waits for the end of a frame. If
		/// the folder can't be created, it stops early and leaves reportShare unchanged.
		/// </summary>
		public static IEnumerator					Prepare(
			Report report,
			bool shareWhenReady
		)
		{
			Debug.Log("BugReport starting.");

			// create folder
			string folderPath = Path.Combine("BugReport",
				DateTime.UtcNow.Ticks.ToString());
			// The UTC tick count gives each run its own folder, for example
			// temporaryCachePath/BugReport/<ticks>, so earlier reports aren't overwritten.
			string cachePath = Path.Combine(Application.temporaryCachePath, folderPath);

			if (!EnsureDirectoryExists(cachePath))
			{
				yield break;
			}
			
			// subject and body
			string subject = String.IsNullOrEmpty(report.subject) ? GetSubject() : report.subject;
			string body = String.IsNullOrEmpty(report.body) ? GetBody() : report.body;

			NativeShare share = new NativeShare()
				.SetSubject(subject)
				.SetText(body);

			// screenshot
			if (report.takeScreenshot)
			{
				string screenshotPath = Path.Combine(cachePath, "screenshot.png");
				// The file is only attached after TakeScreenshot has written it.
				yield return TakeScreenshot(screenshotPath);
				share.AddFile(screenshotPath);
			}

			// system info
			AddAppInfo(report, share, cachePath);
			AddDeviceInfo(report, share, cachePath);

			// file data
			List<string> fileDataPaths = WriteFileData(cachePath, report.fileData);
			foreach (string path in fileDataPaths)
			{
				share.AddFile(path);
			}

			report.reportShare = share;

			if (shareWhenReady)
			{
				share.Share();
			}

			Debug.Log("BugReport prepared.");
		}

		private static void							AddDeviceInfo(Report report,
			NativeShare share, string cachePath)
		{
			if (!report.includeDeviceInfo)
			{
				return;
			}

			// The iOS dump is written only on iPhone players. System and screen info are always
			// included when device info is requested.
			AddIosInfo(share, cachePath);
			AddSystemInfo(share, cachePath);
			AddScreenInfo(share, cachePath);
		}

		private static void							AddScreenInfo(
			NativeShare share,
			string cachePath
		)
		{
			string infoName = "ScreenInfo";
			Type screenType = typeof(Screen);
			DumpProperties(share, cachePath, infoName, screenType);
		}

		private static void							AddAppInfo(Report report,
			NativeShare share, string cachePath)
		{
			if (!report.includeAppInfo)
			{
				return;
			}

			string infoName = "AppInfo";
			Type appType = typeof(Application);
			DumpProperties(share, cachePath, infoName, appType);
		}

		private static void							AddSystemInfo(NativeShare share,
			string cachePath)
		{
			string infoName = "SystemInfo";
			Type systemType = typeof(SystemInfo);
			DumpProperties(share, cachePath, infoName, systemType);
		}

		private static void							AddIosInfo(
			NativeShare share,
			string cachePath
		)
		{
			if (Application.platform != RuntimePlatform.IPhonePlayer)
			{
				return;
			}

			string infoName = "IosInfo";
			Type iosType = typeof(UnityEngine.iOS.Device);
			DumpProperties(share, cachePath, infoName, iosType);
		}

		/// <summary>
		/// Writes one "name : value" line per readable property, passing null as the target, so
		/// only static properties yield values. The result is saved as infoName.txt and attached.
		/// </summary>
		private static void							DumpProperties(NativeShare share,
			string cachePath, string infoName, Type type)
		{
			var data = new StringBuilder();
			data.AppendLine(infoName);
			data.AppendLine();

			var props = type.GetProperties();
			foreach (var prop in props)
			{
				if(!prop.CanRead)
				{
					continue;
				}
				AddData(data, prop.Name, prop.GetValue(null, null));
			}

			FileData infoFileData = new FileData()
			{
				dataId = infoName,
				data = data.ToString()
			};

			// If writing fails, the path is empty and that empty path is still added to the share.
			string infoPath = WriteFileData(cachePath, infoFileData);
			share.AddFile(infoPath);
		}

		/// <summary>
		/// Append takes the value as an object, so a null value leaves a bare "key : " line.
		/// </summary>
		private static void							AddData<T>(
			StringBuilder sb,
			string key,
			T value
		)
		{
			sb.Append(key);
			sb.Append(" : ");
			sb.Append(value);
			sb.AppendLine();
		}

		private static string						GetBody()
		{
			return "See attachments for bug report!";
		}

		private static string						GetSubject()
		{
			return "Bug Report for: " + Application.productName;
		}

		/// <summary>
		/// CreateDirectory also creates missing parents and succeeds if the folder already exists.
		/// Any exception is logged and turned into false.
		/// </summary>
		private static bool							EnsureDirectoryExists(string cachePath)
		{
			// ensure directories
			try
			{
				Directory.CreateDirectory(cachePath);
			}
			catch (Exception ex)
			{
				Debug.LogError("BugReport couldn't create path: "
					+ cachePath + " due to exception: " + ex.Message);
				return false;
			}
			return true;
		}

		/// <summary>
		/// A null array gives an empty list. Entries that can't be written are logged and skipped,
		/// so the result may be shorter than the input. Two entries with the same dataId write to
		/// the same file, the later text replacing the earlier, and that path is listed twice.
		/// </summary>
		private static List<string>					WriteFileData(string path, FileData[] data)
		{
			List<string> outPaths = new List<string>();
			if (data == null)
			{
				return outPaths;
			}

			int len = data.Length;
			for (int i = 0; i < len; i++)
			{
				string filePath = WriteFileData(path, data[i]);
				if (!String.IsNullOrEmpty(filePath))
				{
					outPaths.Add(filePath);
					Debug.Log("BugReport wrote file data to path: " + filePath);
				}
				else
				{
					Debug.LogWarning("BugReport couldn't write data id: "
						+ data[i].dataId + ", continuing without it");
				}
			}

			return outPaths;
		}

		private static string						WriteFileData(
			string path,
			FileData fileData
		)
		{
			// An entry with no id or no text produces no file and returns an empty string, which
			// callers treat as a failure.
			if (String.IsNullOrEmpty(fileData.dataId) ||
				String.IsNullOrEmpty(fileData.data))
			{
				return String.Empty;
			}

			string fullPath = Path.Combine(path, fileData.dataId + ".txt");
			try
			{
				File.WriteAllText(fullPath, fileData.data);
			}
			catch (Exception ex)
			{
				Debug.LogWarning("Couldn't write file: " + fullPath +
					", exception: " + ex.Message);
				return String.Empty;
			}

			return fullPath;
		}

		private static IEnumerator					TakeScreenshot(string filename)
		{
			// Waiting for the end of the frame means the whole frame is rendered before the pixels
			// are read.
			yield return new WaitForEndOfFrame();

			var rt = RenderTexture.GetTemporary(Screen.width, Screen.height, 0);
			var screenshot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);

			Graphics.Blit(null, rt);
			RenderTexture previousRT = RenderTexture.active;
			// ReadPixels reads from the active render texture. The previous one is restored
			// afterwards.
			RenderTexture.active = rt;
			screenshot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);

			// reflect y, from: 
			// https://docs.unity3d.com/540/Documentation/Manual/SL-PlatformDifferences.html
			if (SystemInfo.graphicsUVStartsAtTop) {
				for (int x = 0; x < Screen.width; x++)
				{
					//Y 0 is at the top
					for (int y = 0; y < Screen.height / 2; y++)
					{
						var tmp = screenshot.GetPixel(x, y);
						var otherPixel = screenshot.GetPixel(x, Screen.height - 1 - y);
						screenshot.SetPixel(x, y, otherPixel);
						screenshot.SetPixel(x, Screen.height - 1 - y, tmp);
					}
				}
			}

			// Commits the SetPixel changes to the texture.
			screenshot.Apply();
			RenderTexture.active = previousRT;
			RenderTexture.ReleaseTemporary(rt);

			File.WriteAllBytes(filename, screenshot.EncodeToPNG());
			// The texture exists only for this encode, so it is destroyed after its PNG bytes are
			// written.
			GameObject.Destroy(screenshot);

			Debug.Log("BugReport screenshot: " + filename);
		}
	}

	/// <summary>
	/// dataId becomes the file name (dataId.txt) and data becomes its text. Both must be non-empty
	/// for the entry to be written.
	/// </summary>
	public struct FileData
	{
		public string									dataId;
		public string									data;
	}
}
