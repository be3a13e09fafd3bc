/*
 * Runs a tool group on a background thread against image sets taken from an image pump, sending a
 * result per run to a data pump and graphics to a graphics pump. start builds its own pumps,
 * carries pass and fail counts over from the previous tool group by group and tool name, and
 * builds a critical-failure flag list laid out like ToolStatistics. stop ends the loop and
 * disposes what start set up. Other threads read statistics under toolStatisticsLock and queue
 * tool parameter changes, which the loop applies itself at the end of each pass, so the tool group
 * is changed only on its own thread.
 */
using System.Collections.Generic;
using System.Collections;
using System;
using Cognex.VisionPro;
using Cognex.VisionPro.ResultsAnalysis;
using Cognex.VisionPro.ToolGroup;
using Cognex.OmniView;
using Cognex.OmniView.Utils;
using Cognex.VisionPro.Implementation;
using System.Threading;

namespace Cognex.OmniBuild
{
	internal sealed class OmniBuildInspectionThread
	{
		/// <summary>
		/// Stops a running loop; stop returns at once when no thread is set.
		/// </summary>
		~OmniBuildInspectionThread()
		{
			stop();
		}

		public bool HasTerminateRequest()
		{
			// Polls the event with a zero timeout, so the check never blocks.
			return terminateEvent.WaitOne(0, true);
		}

		public void Terminate()
		{
			// The event is manual-reset, so it stays set until the next start resets it; the loop
			// sees it at the top of its next pass.
			terminateEvent.Set();
		}

		/// <summary>
		/// Reads the thread reference under threadLock, so this is true from a successful start
		/// until stop clears it.
		/// </summary>
		public bool IsStarted
		{
			get
			{
				lock (threadLock)
				{
					return (thread != null);
				}
			}
		}

		/// <summary>
		/// Returns without starting, and without any notice, when an argument is null, a pump is
		/// not ready or a thread is already running.
		/// </summary>
		public void start(CogImagePump sourceImagePump, CogDataPump sourceDataPump, CogDataPump sourceGraphicsPump, CogToolGroup newToolGroup, List<ToolPropertySettings> toolsThatFlagCriticalFailureWhenFailing)
		{
			if ((sourceImagePump == null) || (sourceDataPump == null) || (sourceGraphicsPump == null) || (newToolGroup == null) ||
				(toolsThatFlagCriticalFailureWhenFailing == null))
			{
				return;
			}

			if ((!sourceImagePump.IsPumpReady) || (!sourceDataPump.IsPumpReady) || (!sourceGraphicsPump.IsPumpReady))
			{
				return;
			}

			lock (threadLock)
			{
				if (thread != null)
				{
					return;
				}
			}

			// The thread works on pumps built from the source ones, and stop disposes these, not
			// the sources.
			imagePump = new CogImagePump(sourceImagePump);
			dataPump = new CogDataPump(sourceDataPump);
			graphicsPump = new CogDataPump(sourceGraphicsPump);
			// The tool group is used as passed, and stop disposes it.
			toolGroup = newToolGroup;

			// Only the first CogMultiImageInput among the top-level tools receives the images;
			// tools inside nested groups are not searched.
			for (int i = 0; i < toolGroup.Tools.Count; ++i)
			{
				CogMultiImageInput tool = toolGroup.Tools[i] as CogMultiImageInput;

				if (tool != null)
				{
					multiImageInputTool = tool;
					break;
				}
			}

			ToolStatistics newToolStatistics = new ToolStatistics(toolGroup);

			// An entry keeps its old counts when an entry from the previous tool group has the
			// same tool name and the same group name, with both null counting as equal. For
			// example, B inside group G matches only an old G/B, not a top-level B. New tools
			// start at zero.
			foreach (ToolStatistics.Statistics newStatisticInfo in newToolStatistics.statisticInfo)
			{
				foreach (ToolStatistics.Statistics oldStatisticInfo in toolStatistics.statisticInfo)
				{
					// These first two tests exclude the case where only one of the two group names
					// is null.
					if ((newStatisticInfo.groupName != null) || (oldStatisticInfo.groupName == null))
					{
						if ((newStatisticInfo.groupName == null) || (oldStatisticInfo.groupName != null))
						{
							if ((newStatisticInfo.groupName == null) && (oldStatisticInfo.groupName == null) ||
								(oldStatisticInfo.groupName == newStatisticInfo.groupName))
							{
								if (newStatisticInfo.toolName == oldStatisticInfo.toolName)
								{
									newStatisticInfo.passed = oldStatisticInfo.passed;
									newStatisticInfo.failed = oldStatisticInfo.failed;
									newStatisticInfo.criticalFailure = oldStatisticInfo.criticalFailure;
									break;
								}
							}
						}
					}
				}
			}

			// The old statistics are replaced only after the carry-over, and a reader holding a
			// list from before keeps the old entries.
			toolStatistics = newToolStatistics;

			// Holds one flag per statistics entry, in the order ToolStatistics uses: each
			// top-level tool, followed directly by its members if it is a group. For tools A and
			// G, where G holds B and C, entries 0 to 3 are A, G, G/B and G/C.
			shouldToolFlagCriticalFailure = new List<bool>(toolGroup.Tools.Count);

			for (int i = 0; i < toolGroup.Tools.Count; ++i)
			{
				CogToolGroup group = toolGroup.Tools[i] as CogToolGroup;

				shouldToolFlagCriticalFailure.Add(false);

				if (group != null)
				{
					for (int j = 0; j < group.Tools.Count; ++j)
					{
						shouldToolFlagCriticalFailure.Add(false);
					}
				}
			}

			int toolIndex = 0;
			CogToolCollection tools = null;
			CogToolCollection singleCollection = new CogToolCollection();

			singleCollection.Add(toolGroup);

			foreach (CogToolBase tool in toolGroup.Tools)
			{
				CogToolGroup group = tool as CogToolGroup;

				// Pass 0 visits the top-level tool alone, through a one-item collection, and pass
				// 1 visits a group's members and is skipped for a plain tool. This order must
				// match ToolStatistics and the inspection loop, since all three share the index.
				for (int j = 0; j < 2; ++j)
				{
					if (j == 0)
					{
						singleCollection[0] = tool;
						tools = singleCollection;
					}
					else
					{
						if (group == null)
						{
							break;
						}

						tools = group.Tools;
					}

					// The top-level tool itself, even a group, has no parent group.
					CogToolGroup parent = (j == 0) ? null : group;

					foreach (CogToolBase subTool in tools)
					{
						foreach (ToolPropertySettings toolPropSet in toolsThatFlagCriticalFailureWhenFailing)
						{
							// The outer tests rule out a settings entry and a tool that disagree
							// on having a group, so parent.Name is read only when parent is set.
							if ((toolPropSet.groupName != null) || (parent == null))
							{
								if ((toolPropSet.groupName == null) || (parent != null))
								{
									if ((toolPropSet.groupName == null) && (parent == null) ||
										(toolPropSet.groupName == parent.Name))
									{
										if (toolPropSet.toolName == subTool.Name)
										{
											// The first matching settings entry wins; later ones
											// for the same tool are not consulted.
											shouldToolFlagCriticalFailure[toolIndex] = toolPropSet.flagCriticalFailure;
											break;
										}
									}
								}
							}
						}

						// Advances for every visited tool, matched or not, which keeps the index
						// in step with the statistics entries.
						++toolIndex;
					}
				}
			}

			// Updates queued while stopped are already in the copied tool group, or belong to a
			// tool group that has since been replaced.
			resultsAnalysisToolParameterUpdateInfo.Clear();
			dataAnalysisToolParameterUpdateInfo.Clear();
			// Resetting before the thread starts keeps a Terminate from the previous run from
			// ending this one at once.
			terminateEvent.Reset();
			thread = new Thread(inspThread);
			thread.Start();
		}

		public void stop()
		{
			lock (threadLock)
			{
				if (thread == null)
				{
					return;
				}

				Terminate();
				// Waits for the loop to end, so that no run still uses the pumps and tools
				// disposed below.
				thread.Join();
				thread = null;
			}

			// Disposal happens after the lock is released and the thread has ended.
			imagePump.Dispose();
			imagePump = null;

			dataPump.Dispose();
			dataPump = null;

			graphicsPump.Dispose();
			graphicsPump = null;

			toolGroup.Dispose();
			toolGroup = null;

			if (multiImageInputTool != null)
			{
				multiImageInputTool.Dispose();
				multiImageInputTool = null;
			}
		}

		public void resetStatistics()
		{
			// Takes the same lock the inspection loop holds around each count update.
			lock (toolStatisticsLock)
			{
				toolStatistics.resetStatistics();
			}
		}

		/// <summary>
		/// The Statistics objects in the returned list are the live ones, so their counts keep
		/// changing as inspections run.
		/// </summary>
		public List<ToolStatistics.Statistics> statisticInfo
		{
			get
			{
				lock (toolStatisticsLock)
				{
					return toolStatistics.statisticInfo;
				}
			}
		}

		/// <summary>
		/// Queues the change, and the inspection loop applies it at the end of its next pass.
		/// Changes queued while stopped are dropped by start.
		/// </summary>
		public void setResultsAnalysisToolParameter(string toolName, string expressionName, string parameterValue)
		{
			ResultsAnalysisToolParameterUpdateInfo   info;

			info.toolName       = toolName;
			info.expressionName = expressionName;
			info.parameterValue = parameterValue;

			lock (resultsAnalysisToolParameterUpdateLock)
			{
				resultsAnalysisToolParameterUpdateInfo.Enqueue(info);
			}
		}

		/// <summary>
		/// Works like the results analysis update, but for a data analysis tool; the integer and
		/// the value are passed unchanged to OmniBuild.setParameter.
		/// </summary>
		public void setCogDataAnalysisToolParameter(string toolName, string statisticsName, int parameterTypeToModify, double parameter)
		{
			DataAnalysisToolParameterUpdateInfo    info;

			info.toolName            = toolName;
			info.statisticsName      = statisticsName;
			info.parameterTypeToModify  = parameterTypeToModify;
			info.parameter              = parameter;

			lock (dataAnalysisToolParameterUpdateLock)
			{
				dataAnalysisToolParameterUpdateInfo.Enqueue(info);
			}
		}

		/// <summary>
		/// Set by Terminate and reset by start, and the loop polls it once per pass.
		/// </summary>
		private ManualResetEvent terminateEvent = new ManualResetEvent(false);
		/// <summary>
		/// Guards only the thread reference; the pumps and tools are set by start and cleared by
		/// stop outside it.
		/// </summary>
		private object threadLock = new object();
		private Thread thread;
		private CogDataPump dataPump;
		private CogImagePump imagePump;
		private CogDataPump graphicsPump;
		private object toolStatisticsLock = new object();
		private ToolStatistics toolStatistics = new ToolStatistics();
		private CogMultiImageInput multiImageInputTool;
		private CogToolGroup toolGroup;
		private object resultsAnalysisToolParameterUpdateLock = new object();
		private Queue<ResultsAnalysisToolParameterUpdateInfo> resultsAnalysisToolParameterUpdateInfo = new Queue<ResultsAnalysisToolParameterUpdateInfo>();
		private object dataAnalysisToolParameterUpdateLock = new object();
		private Queue<DataAnalysisToolParameterUpdateInfo> dataAnalysisToolParameterUpdateInfo = new Queue<DataAnalysisToolParameterUpdateInfo>();
		/// <summary>
		/// Indexed like the statistics entries and built by start.
		/// </summary>
		private List<bool> shouldToolFlagCriticalFailure;

		private struct ResultsAnalysisToolParameterUpdateInfo
		{
			public string                  toolName;
			public string                  expressionName;
			public string                  parameterValue;
		}

		private struct DataAnalysisToolParameterUpdateInfo
		{
			public string          toolName;
			public string          statisticsName;
			public int             parameterTypeToModify;
			public double          parameter;
		}

		private void inspThread()
		{
			// These are the status codes sent with each result. The high bit is combined with
			// another code for a critical failure, so caution 2 becomes 0x80000002.
			const uint statusPassed = 0;
			const uint statusNotRun = 1;
			const uint statusCaution = 2;
			const uint statusFailed = 4;
			const uint statusCriticalFailure = 0x80000000;

			// This reused one-item collection lets a top-level tool be visited with the same loop
			// as a group's members.
			CogToolCollection singleTool = new CogToolCollection();
			singleTool.Add(toolGroup);

			imagePump.TimeOut = .1;

			while (!HasTerminateRequest())
			{
				try
				{
					imagePump.Run();

					// Any pump result other than Accept skips the inspection, and continue still
					// runs the finally block, so queued parameter changes are applied on that pass
					// too.
					if (imagePump.RunStatus.Result != CogToolResultConstants.Accept)
					{
						continue;
					}

					uint status;
					// The pump's tag goes to the input tool and to the result, tying the result to
					// its image set.
					uint tag = imagePump.Tag;

					if (multiImageInputTool != null)
					{
						multiImageInputTool.InputTag               = tag;
						multiImageInputTool.InputRawImage0         = imagePump.OutputRawImage0;
						multiImageInputTool.InputRawImage1         = imagePump.OutputRawImage1;
						multiImageInputTool.InputRawImage2         = imagePump.OutputRawImage2;
						multiImageInputTool.InputRawImage3         = imagePump.OutputRawImage3;
						multiImageInputTool.InputRawImage4         = imagePump.OutputRawImage4;
						multiImageInputTool.InputUnwrapImage       = imagePump.OutputUnwrapImage;
						multiImageInputTool.InputPose3DEulerX      = imagePump.Pose3DRotX;
						multiImageInputTool.InputPose3DEulerY      = imagePump.Pose3DRotY;
						multiImageInputTool.InputPose3DEulerZ      = imagePump.Pose3DRotZ;
						multiImageInputTool.InputPose3DTransX      = imagePump.Pose3DTransX;
						multiImageInputTool.InputPose3DTransY      = imagePump.Pose3DTransY;
						multiImageInputTool.InputPose3DTransZ      = imagePump.Pose3DTransZ;

						toolGroup.Run();

						// statisticsIndex walks the entries in the layout start built, so counts
						// and critical-failure flags line up with the tools.
						int statisticsIndex = 0;
						bool skipRemainingTools = false;
						bool criticalFailure = false;

						foreach (CogToolBase tool in toolGroup.Tools)
						{
							CogToolCollection toolCollection = null;
							CogToolGroup group = tool as CogToolGroup;

							for (int j = 0; j < 2; ++j)
							{
								if (j == 0)
								{
									singleTool[0] = tool;
									toolCollection = singleTool;
								}
								else
								{
									if (group == null)
									{
										break;
									}

									toolCollection = group.Tools;
								}

								foreach (CogToolBase subTool in toolCollection)
								{
									lock (toolStatisticsLock)
									{
										// Once a tool reports Error, it and every tool visited
										// after it are counted as failed, and no critical failure
										// is checked for the later ones. For example, tools A
										// (Accept), B (Error) and C (Accept) give A passed, B
										// failed and C failed.
										if (!skipRemainingTools)
										{
											// Reject, Warning and Error all count as a failure;
											// any other result counts as a pass.
											if ((subTool.RunStatus.Result == CogToolResultConstants.Reject) ||
												(subTool.RunStatus.Result == CogToolResultConstants.Warning) ||
												(subTool.RunStatus.Result == CogToolResultConstants.Error))
											{
												toolStatistics.incrementFailed(statisticsIndex);

												if (shouldToolFlagCriticalFailure[statisticsIndex])
												{
													toolStatistics.incrementCriticalFailure(statisticsIndex);
													criticalFailure = true;
												}

												if (subTool.RunStatus.Result == CogToolResultConstants.Error)
												{
													skipRemainingTools = true;
												}
											}
											else
											{
												toolStatistics.incrementPassed(statisticsIndex);
											}
										}
										else
										{
											toolStatistics.incrementFailed(statisticsIndex);
										}
									
										++statisticsIndex;
									}
								}
							}
						}

						// The list gets one slot per image the pump can hold, each set to null, so
						// it has that many entries for getCollectionOfGraphicsFromToolGroup to
						// fill.
						List<CogGraphicCollection> collections = new List<CogGraphicCollection>(imagePump.GetMaxImagesInImagePump());

						for (uint i = 0; i < collections.Capacity; ++i)
						{
							collections.Add(null);
						}

						OmniBuild.getCollectionOfGraphicsFromToolGroup(toolGroup, multiImageInputTool, collections);
						OmniBuild.pumpGraphicsCollection(multiImageInputTool.OutputTag, collections, graphicsPump);

						CogCompactToolsInspectionResult result = new CogCompactToolsInspectionResult();

						status = statusFailed;

						switch (toolGroup.RunStatus.Result)
						{
							// Error means the tool group did not run.
							case CogToolResultConstants.Error:
								status = statusNotRun;
								break;
							case CogToolResultConstants.Accept:
								status = statusPassed;
								break;
							case CogToolResultConstants.Warning:
							case CogToolResultConstants.Reject:
								status = statusCaution;
								break;
							default:
								status = statusFailed;
								break;
						}

						// A flagged tool's failure adds the high bit whatever the group result, so
						// Accept with a critical failure is sent as 0x80000000.
						if (criticalFailure)
						{
							status = status | statusCriticalFailure;
						}

						// A null message is replaced by a single space before the result is
						// compacted.
						if (toolGroup.RunStatus.Message == null)
							result.Compact(" ", status);
						else
							result.Compact(toolGroup.RunStatus.Message, status);

						result.Pump(dataPump, tag);
					}
					else
					{
						// Without an input tool no inspection runs, but an Error result is still
						// pumped under the same tag, so each accepted image set gets a data
						// result.
						dataPump.Tag = tag;
						dataPump.Result = CogToolResultConstants.Error;
						dataPump.Run();
					}
				}
				catch (ThreadAbortException)
				{
					// Records the abort as a termination request. Any other exception is
					// swallowed, and the loop goes on to the next pass.
					Terminate();
				}
				catch
				{
				}
				finally
				{
					Queue<ResultsAnalysisToolParameterUpdateInfo> resultsInfoToUpdate;

					lock (resultsAnalysisToolParameterUpdateLock)
					{
						// The queue is copied and emptied under the lock, then applied outside it, on
						// every loop, whether or not an image set arrived.
						resultsInfoToUpdate = new Queue<ResultsAnalysisToolParameterUpdateInfo>(resultsAnalysisToolParameterUpdateInfo);
						resultsAnalysisToolParameterUpdateInfo.Clear();
					}

					while (resultsInfoToUpdate.Count != 0)
					{
						ResultsAnalysisToolParameterUpdateInfo info = resultsInfoToUpdate.Dequeue();

						// The tool is looked up by name among the top-level tools only, and the
						// cast gives null for a tool of another type.
						OmniBuild.setParameter((toolGroup.Tools[info.toolName] as CogResultsAnalysisTool), info.expressionName, info.parameterValue);
					}

					Queue<DataAnalysisToolParameterUpdateInfo> dataInfoToUpdate;

					lock (dataAnalysisToolParameterUpdateLock)
					{
						dataInfoToUpdate = new Queue<DataAnalysisToolParameterUpdateInfo>(dataAnalysisToolParameterUpdateInfo);
						dataAnalysisToolParameterUpdateInfo.Clear();
					}

					while (dataInfoToUpdate.Count != 0)
					{
						DataAnalysisToolParameterUpdateInfo info = dataInfoToUpdate.Dequeue();

						OmniBuild.setParameter((toolGroup.Tools[info.toolName] as CogDataAnalysisTool), info.statisticsName, info.parameterTypeToModify, info.parameter);
					}
				}
			}  // end while loop
		}  // end inspThread
	}
}
