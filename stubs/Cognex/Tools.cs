// Stand-in for the vision library's tool framework (Cognex.VisionPro…): tools, tool groups, run
// records, images with their coordinate spaces, serialization, and the viewer SDK's image input tool.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Cognex.VisionPro.Implementation;

namespace Cognex.VisionPro
{
	/// <summary>Worst first: Error, Reject, Warning, Accept.</summary>
	public enum CogToolResultConstants
	{
		Error = -1,
		Accept = 0,
		Warning = 1,
		Reject = 2
	}

	[Serializable]
	public class CogRunStatus
	{
		public CogRunStatus() : this(CogToolResultConstants.Error, "Not run")
		{
		}

		public CogRunStatus(CogToolResultConstants result, string message)
		{
			Result = result;
			Message = message;
		}

		public CogToolResultConstants Result { get; private set; }

		public string Message { get; private set; }

		internal static int Severity(CogToolResultConstants result)
		{
			return result == CogToolResultConstants.Error ? 3 : (int) result;
		}
	}

	public interface ICogTool
	{
		string Name { get; set; }
		CogRunStatus RunStatus { get; }
		void Run();
		ICogRecord CreateLastRunRecord();
	}

	[Serializable]
	public class CogToolCollection : IEnumerable
	{
		private readonly List<CogToolBase> tools = new List<CogToolBase>();

		public int Count
		{
			get { return tools.Count; }
		}

		public CogToolBase this[int index]
		{
			get { return tools[index]; }
			set { tools[index] = value; }
		}

		/// <summary>The tool of that name, or null.</summary>
		public CogToolBase this[string name]
		{
			get { return tools.Find(t => t.Name == name); }
		}

		public void Add(CogToolBase tool)
		{
			tools.Add(tool);
		}

		public IEnumerator GetEnumerator()
		{
			return tools.GetEnumerator();
		}
	}

	public interface ICogRecord
	{
		object Content { get; }
		Type ContentType { get; }
		string Annotation { get; set; }
		string RecordKey { get; set; }
		CogRecords SubRecords { get; }
	}

	public class CogRecords : List<ICogRecord>
	{
	}

	public class CogRecord : ICogRecord
	{
		public CogRecord(string recordKey, Type contentType, object content, string annotation)
		{
			RecordKey = recordKey;
			ContentType = contentType;
			Content = content;
			Annotation = annotation;
			SubRecords = new CogRecords();
		}

		public object Content { get; private set; }
		public Type ContentType { get; private set; }
		public string Annotation { get; set; }
		public string RecordKey { get; set; }
		public CogRecords SubRecords { get; private set; }
	}

	public interface ICogTransform2D
	{
		void MapPoint(double x, double y, out double mappedX, out double mappedY);
	}

	public interface ICogImage
	{
		int Width { get; }
		int Height { get; }
		CogCoordinateSpaceTree CoordinateSpaceTree { get; }
		string SelectedSpaceName { get; set; }
		ICogTransform2D GetTransform(string outputSpaceName, string inputSpaceName);
	}

	/// <summary>Named spaces, each known by the transform that maps it into the root space "@".</summary>
	[Serializable]
	public class CogCoordinateSpaceTree
	{
		private readonly Dictionary<string, CogTransform2DLinear> rootFromSpace = new Dictionary<string, CogTransform2DLinear>();

		public CogCoordinateSpaceTree()
		{
			rootFromSpace["@"] = new CogTransform2DLinear();
		}

		public void AddSpace(string name, CogTransform2DLinear rootFromNewSpace)
		{
			rootFromSpace[name] = rootFromNewSpace;
		}

		public CogTransform2DLinear GetTransform(string outputSpaceName, string inputSpaceName)
		{
			return rootFromSpace[outputSpaceName].Invert().Compose(rootFromSpace[inputSpaceName]);
		}
	}

	/// <summary>A grey 8-bit image: one byte a pixel, row by row.</summary>
	[Serializable]
	public class CogImage8Grey : ICogImage
	{
		public CogImage8Grey(int width, int height, byte[] pixels)
		{
			Width = width;
			Height = height;
			Pixels = pixels;
			CoordinateSpaceTree = new CogCoordinateSpaceTree();
			SelectedSpaceName = "@";
		}

		public int Width { get; private set; }
		public int Height { get; private set; }
		public byte[] Pixels { get; private set; }
		public CogCoordinateSpaceTree CoordinateSpaceTree { get; private set; }
		public string SelectedSpaceName { get; set; }

		public ICogTransform2D GetTransform(string outputSpaceName, string inputSpaceName)
		{
			return CoordinateSpaceTree.GetTransform(outputSpaceName, inputSpaceName);
		}
	}

	/// <summary>.NET binary serialization; several objects may follow each other on one stream.</summary>
	public static class CogSerializer
	{
		public static void SaveObjectToStream(object obj, Stream stream)
		{
			new BinaryFormatter().Serialize(stream, obj);
		}

		public static object LoadObjectFromStream(Stream stream)
		{
			return new BinaryFormatter().Deserialize(stream);
		}
	}
}

namespace Cognex.VisionPro.Implementation
{
	[Serializable]
	public abstract class CogObjectBase
	{
	}

	[Serializable]
	public abstract class CogToolBase : CogObjectBase, ICogTool, IDisposable
	{
		protected CogToolBase()
		{
			RunStatus = new CogRunStatus();
		}

		public string Name { get; set; }

		public CogRunStatus RunStatus { get; protected set; }

		public virtual void Run()
		{
			RunStatus = new CogRunStatus(CogToolResultConstants.Accept, null);
		}

		/// <summary>The tool's own records: none unless the tool has some.</summary>
		public virtual ICogRecord CreateLastRunRecord()
		{
			return new CogRecord(Name, GetType(), this, Name);
		}

		public virtual void Dispose()
		{
		}
	}
}

namespace Cognex.VisionPro.Implementation.Internal
{
	public static class CogToolTerminals
	{
		/// <summary>Full paths "tool name|terminal path" of the tool's output terminals.</summary>
		public static string[] GetToolOutputTerminals(CogToolBase tool)
		{
			Cognex.OmniView.CogMultiImageInput input = tool as Cognex.OmniView.CogMultiImageInput;
			List<string> paths = new List<string>();
			if (input != null)
			{
				foreach (string path in input.OutputImagePaths())
					paths.Add(tool.Name + "|" + path);
			}
			return paths.ToArray();
		}

		public static string GetTerminalPath(string fullPath)
		{
			return fullPath.Substring(fullPath.LastIndexOf('|') + 1);
		}
	}
}

namespace Cognex.VisionPro.ToolGroup
{
	[Serializable]
	public class CogToolGroup : CogToolBase
	{
		public CogToolGroup()
		{
			Tools = new CogToolCollection();
		}

		public CogToolCollection Tools { get; private set; }

		public bool GarbageCollectionEnabled { get; set; }

		/// <summary>Runs the tools in order, stopping after one that ends in Error; the worst result wins.</summary>
		public override void Run()
		{
			CogRunStatus worst = new CogRunStatus(CogToolResultConstants.Accept, null);
			foreach (CogToolBase tool in Tools)
			{
				tool.Run();
				if (CogRunStatus.Severity(tool.RunStatus.Result) > CogRunStatus.Severity(worst.Result))
					worst = tool.RunStatus;
				if (tool.RunStatus.Result == CogToolResultConstants.Error)
					break;
			}
			RunStatus = worst;
		}

		/// <summary>The tools' sub-records, those with the same content (the same image) merged into one.</summary>
		public override ICogRecord CreateLastRunRecord()
		{
			ICogRecord record = new CogRecord(Name, GetType(), this, Name);
			Dictionary<object, ICogRecord> byContent = new Dictionary<object, ICogRecord>();
			foreach (CogToolBase tool in Tools)
			{
				foreach (ICogRecord sub in tool.CreateLastRunRecord().SubRecords)
				{
					ICogRecord same;
					if (sub.Content != null && byContent.TryGetValue(sub.Content, out same))
					{
						same.SubRecords.AddRange(sub.SubRecords);
						continue;
					}
					record.SubRecords.Add(sub);
					if (sub.Content != null)
						byContent[sub.Content] = sub;
				}
			}
			return record;
		}
	}
}

namespace Cognex.OmniView
{
	using Cognex.VisionPro;

	/// <summary>
	/// The image input tool: its outputs are the images of one set, from its inputs, or from the
	/// image pump while one is attached.
	/// </summary>
	[Serializable]
	public class CogMultiImageInput : CogToolBase
	{
		private const string RawImagePath = "OutputRawImage";
		[NonSerialized]
		private CogImagePump pump;
		private ICogImage[] inputs = new ICogImage[5];
		private ICogImage[] outputs = new ICogImage[5];

		public int TypeMask { get; set; }

		public uint InputTag { get; set; }
		public ICogImage InputRawImage0 { get { return inputs[0]; } set { inputs[0] = value; } }
		public ICogImage InputRawImage1 { get { return inputs[1]; } set { inputs[1] = value; } }
		public ICogImage InputRawImage2 { get { return inputs[2]; } set { inputs[2] = value; } }
		public ICogImage InputRawImage3 { get { return inputs[3]; } set { inputs[3] = value; } }
		public ICogImage InputRawImage4 { get { return inputs[4]; } set { inputs[4] = value; } }
		public ICogImage InputUnwrapImage { get; set; }
		public double InputPose3DEulerX { get; set; }
		public double InputPose3DEulerY { get; set; }
		public double InputPose3DEulerZ { get; set; }
		public double InputPose3DTransX { get; set; }
		public double InputPose3DTransY { get; set; }
		public double InputPose3DTransZ { get; set; }

		public uint OutputTag { get; private set; }

		/// <summary>While a pump is attached, Run takes the pump's next image set; null detaches.</summary>
		public void AttachPump(CogImagePump imagePump)
		{
			pump = imagePump;
		}

		public override void Run()
		{
			if (pump != null)
			{
				pump.Run();
				InputTag = pump.Tag;
				inputs = new ICogImage[] { pump.OutputRawImage0, pump.OutputRawImage1, pump.OutputRawImage2, pump.OutputRawImage3, pump.OutputRawImage4 };
				InputUnwrapImage = pump.OutputUnwrapImage;
				if (pump.RunStatus.Result != CogToolResultConstants.Accept)
				{
					outputs = new ICogImage[5];
					RunStatus = pump.RunStatus;
					return;
				}
			}
			OutputTag = InputTag;
			outputs = (ICogImage[]) inputs.Clone();
			RunStatus = Array.Exists(outputs, image => image != null)
				? new CogRunStatus(CogToolResultConstants.Accept, null)
				: new CogRunStatus(CogToolResultConstants.Error, "No input image");
		}

		public void ResetTool()
		{
			inputs = new ICogImage[5];
			outputs = new ICogImage[5];
			InputUnwrapImage = null;
			InputTag = 0;
			OutputTag = 0;
			RunStatus = new CogRunStatus();
		}

		internal IEnumerable<string> OutputImagePaths()
		{
			for (int i = 0; i < outputs.Length; i++)
			{
				if (outputs[i] != null)
					yield return RawImagePath + i;
			}
		}

		/// <summary>The image's slot in the image set, or -1.</summary>
		public int GetImageIndexInImagePumpDataUsingOutputTerminalPath(string path)
		{
			int index;
			if (!path.StartsWith(RawImagePath) || !int.TryParse(path.Substring(RawImagePath.Length), out index) || index >= outputs.Length)
				return -1;
			return index;
		}

		public ICogImage GetImageInImagePumpDataUsingOutputTerminalPath(string path)
		{
			int index = GetImageIndexInImagePumpDataUsingOutputTerminalPath(path);
			return index < 0 ? null : outputs[index];
		}

		/// <summary>One sub-record per output image.</summary>
		public override ICogRecord CreateLastRunRecord()
		{
			ICogRecord record = base.CreateLastRunRecord();
			for (int i = 0; i < outputs.Length; i++)
			{
				if (outputs[i] != null)
					record.SubRecords.Add(new CogRecord(RawImagePath + i, outputs[i].GetType(), outputs[i], Name + "." + RawImagePath + i));
			}
			return record;
		}
	}
}
