// Stand-in for the viewer program (omniView) that starts OmniBuild: it makes the pump folders,
// sends the commands and image sets typed into it, and prints what OmniBuild pumps back.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using Cognex.OmniView;
using Cognex.OmniView.Utils;
using Cognex.VisionPro;

namespace OmniViewStandIn
{
	internal static class Program
	{
		private static readonly string[] pumpNames = { "OmniBuildCmdPump", "OmniBuildImagePump", "OmniBuildHeartBeatPump",
			"OmniBuildRespPump", "OmniBuildFeedbackPump", "OmniBuildGraphicsPump", "OmniBuildStatisticsPump" };
		private static readonly object sync = new object();
		private static string heartbeat = "none yet";
		private static List<string> statistics = new List<string>();

		private static int Main()
		{
			foreach (string name in pumpNames)
				PumpFolder.Create(name);
			CogDataPump cmdPump = new CogDataPump("OmniBuildCmdPump", true, 8) { TextMode = true };
			CogImagePump imagePump = new CogImagePump("OmniBuildImagePump", 4);
			bool running = true;
			Thread printer = new Thread(() => { while (running) Print(); }) { IsBackground = true };
			printer.Start();
			Console.WriteLine("omniView stand-in: send <command>, image <file>..., stats, heartbeat, quit");

			uint tag = 0;
			string line;
			while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
			{
				string word = line.Trim().Split(' ')[0];
				string rest = line.Trim().Substring(word.Length).Trim();
				try
				{
					if (word == "send")
					{
						cmdPump.PumpData(++tag, rest);
						Console.WriteLine("tag " + tag);
					}
					else if (word == "image")
					{
						List<CogImage8Grey> images = new List<CogImage8Grey>();
						foreach (string file in rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
							images.Add(ReadGrey(file));
						imagePump.PumpImages(++tag, images);
						Console.WriteLine("tag " + tag);
					}
					else if (word == "stats")
					{
						lock (sync)
							statistics.ForEach(Console.WriteLine);
					}
					else if (word == "heartbeat")
					{
						lock (sync)
							Console.WriteLine("heartbeat " + heartbeat);
					}
					else if (word.Length > 0)
					{
						Console.WriteLine("unknown command: " + word);
					}
				}
				catch (Exception e)
				{
					Console.WriteLine("error: " + e.Message);
				}
			}
			running = false;
			printer.Join();
			foreach (string name in pumpNames)
				PumpFolder.Remove(name);
			return 0;
		}

		private static readonly CogDataPump respPump = new CogDataPump("OmniBuildRespPump", false, 8) { TextMode = true };
		private static readonly CogDataPump heartBeatPump = new CogDataPump("OmniBuildHeartBeatPump", false, 8) { TextMode = true };
		private static readonly CogDataPump feedbackPump = new CogDataPump("OmniBuildFeedbackPump", false, 32);
		private static readonly CogDataPump graphicsPump = new CogDataPump("OmniBuildGraphicsPump", false, 32);
		private static readonly CogDataPump statisticsPump = new CogDataPump("OmniBuildStatisticsPump", false, 32);

		/// <summary>Prints each message that has arrived; keeps the newest heartbeat and statistics.</summary>
		private static void Print()
		{
			uint tag = 0;
			string text = null;
			byte[] payload;
			while (respPump.GetData(0, ref tag, ref text))
				Console.WriteLine("resp " + tag + " " + text);
			while (feedbackPump.GetBytes(0, ref tag, out payload))
				Console.WriteLine("result " + tag + " " + CogCompactToolsInspectionResult.Decode(payload));
			while (graphicsPump.GetBytes(0, ref tag, out payload))
			{
				Console.WriteLine("graphics " + tag);
				foreach (string entry in CogCompactShapeVect.Decode(payload))
					Console.WriteLine((entry.StartsWith("camera") ? "  " : "    ") + entry);
			}
			lock (sync)
			{
				while (heartBeatPump.GetData(0, ref tag, ref text))
					heartbeat = tag + " " + text;
				while (statisticsPump.GetBytes(0, ref tag, out payload))
					statistics = CogCompactStatisticVect.Decode(payload);
			}
			Thread.Sleep(20);
		}

		private static CogImage8Grey ReadGrey(string file)
		{
			using (Bitmap bitmap = new Bitmap(file))
			{
				byte[] pixels = new byte[bitmap.Width * bitmap.Height];
				for (int y = 0; y < bitmap.Height; y++)
				{
					for (int x = 0; x < bitmap.Width; x++)
					{
						Color c = bitmap.GetPixel(x, y);
						pixels[y * bitmap.Width + x] = (byte) ((c.R + c.G + c.B) / 3);
					}
				}
				return new CogImage8Grey(bitmap.Width, bitmap.Height, pixels);
			}
		}
	}
}
