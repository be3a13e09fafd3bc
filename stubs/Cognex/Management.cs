// Stand-in for System.Management (WMI), which Mono does not implement: only the processor count.
using System;

namespace System.Management
{
	public class ManagementClass
	{
		private readonly string path;

		public ManagementClass(string path)
		{
			this.path = path;
		}

		public ManagementObjectCollection GetInstances()
		{
			if (path != "Win32_Processor")
				throw new NotSupportedException(path);
			return new ManagementObjectCollection(Environment.ProcessorCount);
		}
	}

	public class ManagementObjectCollection
	{
		internal ManagementObjectCollection(int count)
		{
			Count = count;
		}

		public int Count { get; private set; }
	}
}
