using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Cognex.OmniView;
using Cognex.OmniView.Utils;
using Xunit;

// The tests share the pump-folder variable and the program's transfer file.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cognex.OmniBuild.Tests
{
	/// <summary>
	/// The viewer's side of the pumps, in a pump folder of its own, and the program's form started
	/// as Main starts it; the form's timer runs while the test waits.
	/// </summary>
	internal sealed class Viewer : IDisposable
	{
		private static readonly string[] pumpNames = { "OmniBuildCmdPump", "OmniBuildImagePump", "OmniBuildHeartBeatPump",
			"OmniBuildRespPump", "OmniBuildFeedbackPump", "OmniBuildGraphicsPump", "OmniBuildStatisticsPump" };
		private uint tag = 100;

		public readonly CogDataPump Cmd = new CogDataPump("OmniBuildCmdPump", true, 8) { TextMode = true };
		public readonly CogImagePump Images = new CogImagePump("OmniBuildImagePump", 4);
		public readonly CogDataPump Resp = new CogDataPump("OmniBuildRespPump", false, 8) { TextMode = true };
		public readonly CogDataPump HeartBeat = new CogDataPump("OmniBuildHeartBeatPump", false, 8) { TextMode = true };
		public readonly CogDataPump Feedback = new CogDataPump("OmniBuildFeedbackPump", false, 32);
		public readonly CogDataPump Graphics = new CogDataPump("OmniBuildGraphicsPump", false, 32);
		public readonly CogDataPump Statistics = new CogDataPump("OmniBuildStatisticsPump", false, 32);
		public readonly string Folder = Path.Combine(Path.GetTempPath(), "omnibuild-test-" + Guid.NewGuid().ToString("N"));
		public OmniBuild Form;

		public Viewer(int numThreads = 2)
		{
			Environment.SetEnvironmentVariable("OMNIVIEW_PUMPS", Folder);
			foreach (string name in pumpNames)
				PumpFolder.Create(name);
			Form = new OmniBuild(numThreads);
			Form.Show();
			Run(200);
		}

		/// <summary>Lets the form's timer run for a while.</summary>
		public void Run(int milliseconds)
		{
			DateTime end = DateTime.UtcNow.AddMilliseconds(milliseconds);
			while (DateTime.UtcNow < end)
			{
				Application.DoEvents();
				Thread.Sleep(5);
			}
		}

		public uint Send(string command)
		{
			Cmd.PumpData(++tag, command);
			return tag;
		}

		public uint SendImages(int count, byte grey = 128)
		{
			List<Cognex.VisionPro.CogImage8Grey> images = new List<Cognex.VisionPro.CogImage8Grey>();
			for (int i = 0; i < count; i++)
				images.Add(new Cognex.VisionPro.CogImage8Grey(8, 6, new byte[48]));
			Images.PumpImages(++tag, images);
			return tag;
		}

		/// <summary>The responses to a command, "Ack" first, up to its "Done" or "Not Done".</summary>
		public List<string> Command(string command)
		{
			uint sent = Send(command);
			List<string> answers = new List<string>();
			DateTime end = DateTime.UtcNow.AddSeconds(10);
			while (DateTime.UtcNow < end)
			{
				uint t = 0;
				string text = null;
				Application.DoEvents();
				if (Resp.GetData(5, ref t, ref text))
				{
					answers.Add(t == sent ? text : t + " " + text);
					if (text == "Done" || text == "Not Done" || text == "BadCmd")
						break;
				}
			}
			return answers;
		}

		/// <summary>The next message of a binary pump, decoded: "tag status-in-hex message".</summary>
		public string Result()
		{
			byte[] payload;
			uint t = 0;
			DateTime end = DateTime.UtcNow.AddSeconds(10);
			while (DateTime.UtcNow < end)
			{
				Application.DoEvents();
				if (Feedback.GetBytes(5, ref t, out payload))
					return t + " " + CogCompactToolsInspectionResult.Decode(payload).Trim();
			}
			return null;
		}

		public List<string> GraphicsMessage(out uint messageTag)
		{
			byte[] payload;
			messageTag = 0;
			DateTime end = DateTime.UtcNow.AddSeconds(10);
			while (DateTime.UtcNow < end)
			{
				Application.DoEvents();
				if (Graphics.GetBytes(5, ref messageTag, out payload))
					return CogCompactShapeVect.Decode(payload);
			}
			return null;
		}

		/// <summary>The newest statistics message, one "name passed failed critical" a tool.</summary>
		public List<string> Stats()
		{
			List<string> newest = null;
			byte[] payload;
			uint t = 0;
			Run(700);
			while (Statistics.GetBytes(0, ref t, out payload))
				newest = CogCompactStatisticVect.Decode(payload);
			return newest;
		}

		public void Dispose()
		{
			if (!Form.IsDisposed)
			{
				Send("Exit");
				for (int i = 0; i < 400 && !Form.IsDisposed; i++)
					Run(10);
			}
			foreach (string name in pumpNames)
				PumpFolder.Remove(name);
			Directory.Delete(Folder, true);
		}
	}
}
