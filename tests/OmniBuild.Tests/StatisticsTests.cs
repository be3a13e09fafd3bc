/*
 * Tests of per-tool statistics counting. Tools are chosen either through the Statistics dialog
 * opened from the toolbar, or through ToolPropertySettings that Jobs.Save writes into the job
 * file. Viewer.Stats reads the newest counts as "name passed failed critical". Choose answers the
 * dialog from a Timer tick that fires while the toolbar click is still in progress, and it returns
 * the row labels it found.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Cognex.OmniView;
using Cognex.OmniView.LogSelector;
using Xunit;

namespace Cognex.OmniBuild.Tests
{
	public class StatisticsTests
	{
		private static readonly string[] done = { "Ack", "Done" };

		/// <summary>Opens the dialog with the toolbar's Statistics button and answers it.</summary>
		private static List<string> Choose(Viewer viewer, bool ok, params int[] boxesToCheck)
		{
			List<string> rows = new List<string>();
			// Ticks every 50 ms until a visible StatisticsLoggingSelector is open. The timer stops
			// before answering, so the dialog is answered once.
			Timer timer = new Timer { Interval = 50 };
			timer.Tick += (sender, e) =>
			{
				foreach (Form form in Application.OpenForms)
				{
					StatisticsLoggingSelector dialog = form as StatisticsLoggingSelector;
					if (dialog == null || !dialog.Visible)
						continue;
					timer.Stop();
					List<CheckBox> boxes = new List<CheckBox>();
					// The first child control holds the row labels and the check boxes in order.
					// boxesToCheck indexes the check boxes, not the rows.
					foreach (Control c in dialog.Controls[0].Controls)
					{
						if (c is Label)
							rows.Add(c.Text.Trim());
						if (c is CheckBox)
							boxes.Add((CheckBox) c);
					}
					foreach (int box in boxesToCheck)
						boxes[box].Checked = true;
					((Button) (ok ? dialog.AcceptButton : dialog.CancelButton)).PerformClick();
					return;
				}
			};
			timer.Start();
			((ToolStrip) viewer.Form.Controls["toolStrip"]).Items["toolStripButtonLogStatistics"].PerformClick();
			timer.Dispose();
			return rows;
		}

		[Fact]
		public void ChosenToolsCountPassedAndFailedSetsOverTheThreads()
		{
			using (Viewer viewer = new Viewer(2))
			{
				string saved = System.IO.Path.Combine(viewer.Folder, "saved.job");
				Assert.Equal(done, viewer.Command("Load " + Jobs.Save(viewer, Jobs.Standard(10))));
				// Statistics for Data, Checks and its Rules; Checks' failure is critical.
				Assert.Equal(new[] { "OmniView Images", "Data", "Checks", "Rules" }, Choose(viewer, true, 2, 4, 5, 6));
				// Cancelling with boxes 0 and 1 checked changes nothing: the input tool never
				// shows in the counts below.
				Choose(viewer, false, 0, 1);
				// Saving and reloading shows that the choice is kept in the job file.
				Assert.Equal(done, viewer.Command("Save " + saved));
				Assert.Equal(done, viewer.Command("Load " + saved));
				for (int i = 0; i < 3; i++)
				{
					viewer.SendImages(1);
					Assert.EndsWith(" 0", viewer.Result());
				}
				Assert.Equal(done, viewer.Command("SetParameter <Data> <Width> <3> <5>"));
				viewer.Run(300);
				viewer.SendImages(1);
				Assert.EndsWith(" 2 Width beyond its reject limits", viewer.Result());
				// Counts are summed over both threads. Data passed 3 and failed 1, and Data is not
				// critical, so its critical count stays 0. Checks and its Rules passed all 4 sets.
				// A tool inside a group is named "[group].tool".
				Assert.Equal(new[] { "Data 3 1 0", "Checks 4 0 0", "[Checks].Rules 4 0 0" }, viewer.Stats());

				// ResetStats zeroes each count but keeps the chosen tools.
				Assert.Equal(done, viewer.Command("ResetStats"));
				Assert.Equal(new[] { "Data 0 0 0", "Checks 0 0 0", "[Checks].Rules 0 0 0" }, viewer.Stats());
			}
		}

		[Fact]
		public void FailureOfACriticalGroupSetsTheTopBit()
		{
			using (Viewer viewer = new Viewer(2))
			{
				// Checks gathers statistics and is critical. Rules, named by its group and tool,
				// only gathers statistics.
				ToolPropertySettings checks = new ToolPropertySettings { toolName = "Checks", gatherStatistics = true, flagCriticalFailure = true };
				ToolPropertySettings rules = new ToolPropertySettings { groupName = "Checks", toolName = "Rules", gatherStatistics = true };
				string job = Jobs.Save(viewer, Jobs.Standard(10, 15), checks, rules);
				Assert.Equal(done, viewer.Command("Load " + job));
				viewer.SendImages(1);
				// With small 15, Checks fails, and because Checks is critical the status 2 gains
				// the top bit: 0x80000000 + 2 shows as 80000002.
				Assert.EndsWith(" 80000002 Small is false", viewer.Result());
				// One failure each, and only Checks counts it as critical.
				Assert.Equal(new[] { "Checks 0 1 1", "[Checks].Rules 0 1 0" }, viewer.Stats());

				Assert.Equal(done, viewer.Command("Offline"));
				uint set = viewer.SendImages(1);
				Assert.Equal(done, viewer.Command("Test"));
				Assert.Equal(set + " 80000002 Small is false", viewer.Result());

				// Without Checks' setting, the same failure gives status 2 alone.
				Assert.Equal(done, viewer.Command("Load " + Jobs.Save(viewer, Jobs.Standard(10, 15), rules)));
				set = viewer.SendImages(1);
				Assert.Equal(done, viewer.Command("Test"));
				Assert.Equal(set + " 2 Small is false", viewer.Result());
			}
		}
	}
}
