// Stand-in for the viewer SDK's utilities (Cognex.OmniView.Utils): the compact classes that pack
// results, statistics and graphics into one pump message each, and how the viewer reads them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Cognex.VisionPro;

namespace Cognex.OmniView.Utils
{
	/// <summary>Made once by the program before it uses the SDK; it holds nothing.</summary>
	public class CogNULLClass
	{
	}

	/// <summary>Packs entries written with a BinaryWriter; the viewer reads them back.</summary>
	public abstract class CogCompactVect
	{
		private readonly MemoryStream stream = new MemoryStream();
		protected readonly BinaryWriter writer;

		protected CogCompactVect()
		{
			writer = new BinaryWriter(stream, Encoding.UTF8);
		}

		public void Pump(CogDataPump pump, uint tag)
		{
			writer.Flush();
			pump.PumpBytes(tag, stream.ToArray());
		}
	}

	public class CogCompactToolsInspectionResult : CogCompactVect
	{
		public void Compact(string message, uint status)
		{
			writer.Write(status);
			writer.Write(Encoding.UTF8.GetBytes(message));
		}

		/// <summary>"status-in-hex message"; also reads CogDataPump.Run's messages.</summary>
		internal static string Decode(byte[] payload)
		{
			return BitConverter.ToUInt32(payload, 0).ToString("x") + " " + Encoding.UTF8.GetString(payload, 4, payload.Length - 4);
		}
	}

	public class CogCompactStatisticVect : CogCompactVect
	{
		public void Compact(string name, int passed, int failed, int critical)
		{
			writer.Write(name);
			writer.Write(passed);
			writer.Write(failed);
			writer.Write(critical);
		}

		/// <summary>One line a tool: name, passed, failed, critical.</summary>
		internal static List<string> Decode(byte[] payload)
		{
			List<string> lines = new List<string>();
			BinaryReader reader = new BinaryReader(new MemoryStream(payload), Encoding.UTF8);
			while (reader.BaseStream.Position < payload.Length)
				lines.Add(reader.ReadString() + " " + reader.ReadInt32() + " " + reader.ReadInt32() + " " + reader.ReadInt32());
			return lines;
		}
	}
}
