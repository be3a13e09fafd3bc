// Stand-in for the viewer SDK's pumps (Cognex.OmniView.CogDataPump, CogImagePump): named one-way
// channels between the program and the viewer, carried as files in one folder per pump name.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Cognex.VisionPro;

namespace Cognex.OmniView
{
	/// <summary>
	/// The pump folders: each message is one file (its tag, then its payload), written under a
	/// temporary name and renamed; a reader claims the oldest with a claim file beside it.
	/// </summary>
	internal static class PumpFolder
	{
		private static long counter;

		internal static string Base
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("OMNIVIEW_PUMPS");
				return string.IsNullOrEmpty(dir) ? Path.Combine(Path.GetTempPath(), "omniview-pumps") : dir;
			}
		}

		internal static string Of(string name)
		{
			return Path.Combine(Base, name);
		}

		internal static void Create(string name)
		{
			Directory.CreateDirectory(Of(name));
		}

		internal static void Remove(string name)
		{
			if (Directory.Exists(Of(name)))
				Directory.Delete(Of(name), true);
		}

		private static string[] Pending(string dir)
		{
			string[] files = Directory.GetFiles(dir, "*.msg");
			Array.Sort(files, StringComparer.Ordinal);
			return files;
		}

		internal static void Write(string name, int queueSize, uint tag, byte[] payload)
		{
			string dir = Of(name);
			try
			{
				string[] pending = Pending(dir);
				for (int i = 0; i <= pending.Length - queueSize; i++)
					File.Delete(pending[i]);
				byte[] data = new byte[payload.Length + 4];
				BitConverter.GetBytes(tag).CopyTo(data, 0);
				payload.CopyTo(data, 4);
				string tmp = Path.Combine(dir, Guid.NewGuid().ToString("N") + ".tmp");
				File.WriteAllBytes(tmp, data);
				File.Move(tmp, Path.Combine(dir, string.Format("{0:D19}-{1:D10}-{2}.msg",
					DateTime.UtcNow.Ticks, Interlocked.Increment(ref counter), Process.GetCurrentProcess().Id)));
			}
			catch (IOException)
			{
				// The pump folder is gone: the viewer has quit.
			}
		}

		internal static bool Read(string name, double timeOutSeconds, ref uint tag, out byte[] payload)
		{
			DateTime end = DateTime.UtcNow.AddSeconds(timeOutSeconds);
			do
			{
				try
				{
					foreach (string file in Pending(Of(name)))
					{
						// Creating the claim file is atomic; the message is gone before the claim is.
						string claim = Path.ChangeExtension(file, "claim");
						try
						{
							using (new FileStream(claim, FileMode.CreateNew))
							{
							}
						}
						catch (IOException)
						{
							continue;
						}
						try
						{
							byte[] data = File.ReadAllBytes(file);
							File.Delete(file);
							tag = BitConverter.ToUInt32(data, 0);
							payload = new byte[data.Length - 4];
							Array.Copy(data, 4, payload, 0, payload.Length);
							return true;
						}
						catch (IOException)
						{
						}
						finally
						{
							File.Delete(claim);
						}
					}
				}
				catch (IOException)
				{
				}
				if (DateTime.UtcNow < end)
					Thread.Sleep(10);
			} while (DateTime.UtcNow < end);
			payload = null;
			return false;
		}

		internal static void Flush(string name)
		{
			uint tag = 0;
			byte[] payload;
			while (Read(name, 0, ref tag, out payload))
			{
			}
		}
	}

	public class CogDataPump : IDisposable
	{
		private readonly string name;
		private readonly bool output;
		private readonly int queueSize;
		private bool disposed;

		public CogDataPump(string name, bool output, int queueSize)
		{
			this.name = name;
			this.output = output;
			this.queueSize = queueSize;
		}

		/// <summary>Another handle on the same pump.</summary>
		public CogDataPump(CogDataPump pump) : this(pump.name, pump.output, pump.queueSize)
		{
			TextMode = pump.TextMode;
		}

		public bool TextMode { get; set; }

		public uint Tag { get; set; }

		public CogToolResultConstants Result { get; set; }

		public bool IsPumpReady
		{
			get { return !disposed && Directory.Exists(PumpFolder.Of(name)); }
		}

		public void PumpData(uint tag, string text)
		{
			PumpBytes(tag, Encoding.UTF8.GetBytes(text));
		}

		/// <summary>Takes the oldest text message, waiting up to timeOut milliseconds.</summary>
		public bool GetData(int timeOut, ref uint tag, ref string text)
		{
			byte[] payload;
			if (!GetBytes(timeOut, ref tag, out payload))
				return false;
			text = Encoding.UTF8.GetString(payload);
			return true;
		}

		/// <summary>Pumps the pump's Tag and Result, packed as an inspection result without text.</summary>
		public void Run()
		{
			PumpBytes(Tag, BitConverter.GetBytes((int) Result));
		}

		internal void PumpBytes(uint tag, byte[] payload)
		{
			if (!disposed)
				PumpFolder.Write(name, queueSize, tag, payload);
		}

		internal bool GetBytes(int timeOut, ref uint tag, out byte[] payload)
		{
			payload = null;
			return !disposed && PumpFolder.Read(name, timeOut / 1000.0, ref tag, out payload);
		}

		public void Dispose()
		{
			disposed = true;
		}
	}

	public class CogImagePump : IDisposable
	{
		private readonly string name;
		private readonly int maxImages;
		private bool disposed;
		private readonly ICogImage[] rawImages = new ICogImage[5];

		public CogImagePump(string name, int maxImages)
		{
			this.name = name;
			this.maxImages = maxImages;
			TimeOut = 1;
			RunStatus = new CogRunStatus();
		}

		/// <summary>Another handle on the same pump.</summary>
		public CogImagePump(CogImagePump pump) : this(pump.name, pump.maxImages)
		{
		}

		public bool IsPumpReady
		{
			get { return !disposed && Directory.Exists(PumpFolder.Of(name)); }
		}

		/// <summary>Seconds that Run waits for the next image set.</summary>
		public double TimeOut { get; set; }

		public CogRunStatus RunStatus { get; private set; }

		public uint Tag { get; private set; }

		public ICogImage OutputRawImage0 { get { return rawImages[0]; } }
		public ICogImage OutputRawImage1 { get { return rawImages[1]; } }
		public ICogImage OutputRawImage2 { get { return rawImages[2]; } }
		public ICogImage OutputRawImage3 { get { return rawImages[3]; } }
		public ICogImage OutputRawImage4 { get { return rawImages[4]; } }
		public ICogImage OutputUnwrapImage { get; private set; }

		public double Pose3DRotX { get; private set; }
		public double Pose3DRotY { get; private set; }
		public double Pose3DRotZ { get; private set; }
		public double Pose3DTransX { get; private set; }
		public double Pose3DTransY { get; private set; }
		public double Pose3DTransZ { get; private set; }

		public int GetMaxImagesInImagePump()
		{
			return maxImages;
		}

		public void Run()
		{
			uint tag = 0;
			byte[] payload;
			if (disposed || !PumpFolder.Read(name, TimeOut, ref tag, out payload))
			{
				RunStatus = new CogRunStatus(CogToolResultConstants.Error, "No image set arrived");
				return;
			}
			Tag = tag;
			using (BinaryReader reader = new BinaryReader(new MemoryStream(payload)))
			{
				int count = reader.ReadInt32();
				for (int i = 0; i < rawImages.Length; i++)
				{
					rawImages[i] = null;
					if (i < count)
					{
						int width = reader.ReadInt32();
						int height = reader.ReadInt32();
						rawImages[i] = new CogImage8Grey(width, height, reader.ReadBytes(width * height));
					}
				}
			}
			RunStatus = new CogRunStatus(CogToolResultConstants.Accept, null);
		}

		/// <summary>The viewer's side: sends one image set.</summary>
		internal void PumpImages(uint tag, IList<CogImage8Grey> images)
		{
			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream);
			writer.Write(images.Count);
			foreach (CogImage8Grey image in images)
			{
				writer.Write(image.Width);
				writer.Write(image.Height);
				writer.Write(image.Pixels);
			}
			PumpFolder.Write(name, 32, tag, stream.ToArray());
		}

		public void Flush()
		{
			PumpFolder.Flush(name);
		}

		public void Dispose()
		{
			disposed = true;
		}
	}
}
