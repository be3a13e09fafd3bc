/*
 * Keeps pass, fail and critical-failure counts per tool of a tool group. They sit in a flat list
 * indexed the way the inspection loop walks the tools: each top-level tool, followed by its
 * members when it is a group. Every update, read and reset takes the instance lock.
 */
using System;
using System.Collections.Generic;
using Cognex.VisionPro.Implementation;
using Cognex.VisionPro.ToolGroup;

namespace Cognex.OmniBuild
{
	sealed internal class ToolStatistics
	{
		/// <summary>
		/// An entry's groupName is null for a top-level tool and holds the enclosing group's name
		/// for a member.
		/// </summary>
		internal class Statistics
		{
			public Statistics()
			{
				resetCounts();

				toolName = null;
				groupName = null;
			}

			public void resetCounts()
			
			{
				passed = 0;
				failed = 0;
				criticalFailure = 0;
			}

			public int passed;
			public int failed;
			public int criticalFailure;
			public String toolName;
			public String groupName;
		}

		public ToolStatistics()
		{
			statistics = new List<Statistics>();
		}

		/// <summary>
		/// Members of a group nested inside a group get no entries of their own; only the nested
		/// group itself is listed.
		/// </summary>
		public ToolStatistics(CogToolGroup toolGroup)
		{
			statistics = new List<Statistics>(toolGroup.Tools.Count);

			for (int i = 0; i < toolGroup.Tools.Count; ++i)
			{
				CogToolGroup group = toolGroup.Tools[i] as CogToolGroup;

				Statistics aStatisticInfo = new Statistics();
				aStatisticInfo.toolName = toolGroup.Tools[i].Name;

				statistics.Add(aStatisticInfo);

				if (group != null)
				{
					foreach (CogToolBase tool in group.Tools)
					{
						Statistics statisticInfo = new Statistics();

						statisticInfo.groupName = group.Name;
						statisticInfo.toolName = tool.Name;

						statistics.Add(statisticInfo);
					}
				}
			}

			resetStatistics();
		}

		public void incrementPassed(int index)
		{
			lock(interlock)
			{
				statistics[index].passed++;
			}
		}

		public void incrementFailed(int index)
		{
			lock(interlock)
			{
				statistics[index].failed++;
			}
		}

		public void incrementCriticalFailure(int index)
		{
			lock (interlock)
			{
				statistics[index].criticalFailure++;
			}
		}

		/// <summary>
		/// Copies the list under the lock but not the entries, so a caller sees their counts change
		/// later.
		/// </summary>
		public List<Statistics> statisticInfo
		{
			get
			{
				lock (interlock)
				{
					return new List<Statistics>(statistics);
				}
			}
		}

		public void resetStatistics()
		{
			lock (interlock)
			{
				foreach (Statistics aStatisticInfo in statistics)
				{
					aStatisticInfo.resetCounts();
				}
			}
		}

		private List<Statistics> statistics;
		private Object interlock = new object();
	}
}
