/*
 * Tests of how the job runs: Test on one image set when offline, online threads answering each
 * set, Save, Load and ResetTools, Offline during a running inspection, FlushImagePump and mode
 * changes. The statuses seen are 0 for a pass, 1 with "No image set arrived", and 2 with the
 * message of the failing tool. The Width given to Jobs.Standard decides the case: 10 passes, 19
 * lies between warn 18 and reject 20, and 30 is above reject 20.
 */
using System;
using System.Threading;
using Cognex.VisionPro.Implementation;
using Cognex.VisionPro.ToolGroup;
using Xunit;

namespace Cognex.OmniBuild.Tests
{
	/// <summary>Stands in for a vision tool whose run takes four seconds.</summary>
	[Serializable]
	public class SlowTool : CogToolBase
	{
		/// <summary>
		/// Sleeping four seconds keeps an inspection running while the test sends Offline. SlowTool
		/// is serializable, so Jobs.Save can write it into the job.
		/// </summary>
		public override void Run()
		{
			Thread.Sleep(4000);
			base.Run();
		}
	}

	public class ToolGroupTests
	{
		private static readonly string[] done = { "Ack", "Done" };
		private static readonly string[] notDone = { "Ack", "Not Done" };

		[Fact]
		public void TestRunsTheGroupOnceOnTheNextImageSet()
		{
			using (Viewer viewer = new Viewer())
			{
				Assert.Equal(done, viewer.Command("Load " + Jobs.Save(viewer, Jobs.Standard(10))));
				Assert.Equal(done, viewer.Command("Offline"));
				// A set of two images is still one set under one tag.
				uint set = viewer.SendImages(2);
				Assert.Equal(done, viewer.Command("Test"));
				Assert.Equal(set + " 0", viewer.Result());

				// A second Test without a new set reports status 1, still under the last set's
				// tag.
				Assert.Equal(done, viewer.Command("Test"));
				Assert.Equal(set + " 1 No image set arrived", viewer.Result());

				// Width 30 is above the reject high limit of 20.
				Assert.Equal(done, viewer.Command("Load " + Jobs.Save(viewer, Jobs.Standard(30))));
				set = viewer.SendImages(1);
				Assert.Equal(done, viewer.Command("Test"));
				Assert.Equal(set + " 2 Width beyond its reject limits", viewer.Result());
			}
		}

		[Fact]
		public void OnlineThreadsAnswerEachImageSetUnderItsTag()
		{
			using (Viewer viewer = new Viewer(2))
			{
				Assert.Equal(done, viewer.Command("Load " + Jobs.Save(viewer, Jobs.Standard(19))));
				uint first = viewer.SendImages(1);
				viewer.SendImages(2);
				viewer.SendImages(1);
				// Two threads can finish out of order, so the lines are sorted before comparing.
				// The tags are consecutive because SendImages takes the next tag each time.
				string[] results = { viewer.Result(), viewer.Result(), viewer.Result() };
				System.Array.Sort(results);
				Assert.Equal(new[] { first + " 2 Width beyond its warn limits", first + 1 + " 2 Width beyond its warn limits", first + 2 + " 2 Width beyond its warn limits" }, results);
				// No fourth result comes: Result gives null after waiting 10 s.
				Assert.Null(viewer.Result());
			}
		}

		[Fact]
		public void SaveResetAndLoadKeepTheTools()
		{
			using (Viewer viewer = new Viewer())
			{
				string saved = System.IO.Path.Combine(viewer.Folder, "saved.job");
				Assert.Equal(done, viewer.Command("Load " + Jobs.Save(viewer, Jobs.Standard(30))));
				Assert.Equal(done, viewer.Command("Offline"));
				Assert.Equal(done, viewer.Command("Save " + saved));
				// ResetTools drops the failing Data tool, so the next Test passes with 0.
				Assert.Equal(done, viewer.Command("ResetTools"));
				uint set = viewer.SendImages(1);
				Assert.Equal(done, viewer.Command("Test"));
				Assert.Equal(set + " 0", viewer.Result());

				// The saved file brings back Width 30 and its reject.
				Assert.Equal(done, viewer.Command("Load " + saved));
				set = viewer.SendImages(1);
				Assert.Equal(done, viewer.Command("Test"));
				Assert.Equal(set + " 2 Width beyond its reject limits", viewer.Result());

				// A file that cannot be written or read: Not Done alone, and the tools stay.
				Assert.Equal(notDone, viewer.Command("Save " + System.IO.Path.Combine(viewer.Folder, "none", "saved.job")));
				Assert.Equal(notDone, viewer.Command("Load " + System.IO.Path.Combine(viewer.Folder, "none.job")));
				set = viewer.SendImages(1);
				Assert.Equal(done, viewer.Command("Test"));
				Assert.Equal(set + " 2 Width beyond its reject limits", viewer.Result());
			}
		}

		[Fact]
		public void OfflineWaitsForTheInspectionStillRunning()
		{
			using (Viewer viewer = new Viewer(2))
			{
				CogToolGroup job = Jobs.Standard(10);
				job.Tools.Add(new SlowTool { Name = "Slow" });
				Assert.Equal(done, viewer.Command("Load " + Jobs.Save(viewer, job)));
				uint set = viewer.SendImages(1);
				viewer.Run(500);
				// Offline answers Done only once the slow inspection has sent its result, which is
				// already waiting.
				Assert.Equal(done, viewer.Command("Offline"));
				Assert.Equal(set + " 0", viewer.Result());
			}
		}

		[Fact]
		public void FlushDropsTheImageSetsWaiting()
		{
			using (Viewer viewer = new Viewer())
			{
				// Offline first, so both sets wait instead of being run. The flush drops both, and
				// Test then finds none.
				Assert.Equal(done, viewer.Command("Offline"));
				viewer.SendImages(1);
				viewer.SendImages(1);
				Assert.Equal(done, viewer.Command("FlushImagePump"));
				Assert.Equal(done, viewer.Command("Test"));
				Assert.EndsWith(" 1 No image set arrived", viewer.Result());
			}
		}

		[Fact]
		public void ModeChangesAnswerNotDoneWhenAlreadyInThatMode()
		{
			using (Viewer viewer = new Viewer())
			{
				// The program starts online, so Online is refused until Offline has been accepted.
				Assert.Equal(notDone, viewer.Command("Online"));
				Assert.Equal(done, viewer.Command("Offline"));
				Assert.Equal(notDone, viewer.Command("Offline"));
				Assert.Equal(done, viewer.Command("Online"));
				// Back online, a set is run without a Test command.
				uint set = viewer.SendImages(1);
				Assert.Equal(set + " 0", viewer.Result());
			}
		}
	}
}
