// Stand-in for System.Management (WMI), which Mono does not implement: the program asks it only
// for the instances of Win32_Processor, whose count is this machine's processor count.
namespace System.Management
{
	public class ManagementClass
	{
		public ManagementClass(string path)
		{
		}

		public ManagementObjectCollection GetInstances()
		{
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
