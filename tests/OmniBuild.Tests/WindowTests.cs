/*
 * Tests of the form's tool-editing window and of starting the program as a separate process.
 * Editor, Tree and Greyed reach the tool-group editor by its control name, take its first
 * TreeView, and list the context-menu items disabled for a tree node. Start runs an assembly under
 * a chosen process name, and HeartBeatWithin waits for one beat. Together they show that a second
 * copy of the program on the same pumps sends no heartbeat.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Cognex.OmniView;
using Cognex.VisionPro.Implementation.Internal;
using Cognex.VisionPro.ToolGroup;
using Xunit;

namespace Cognex.OmniBuild.Tests
{
	public class WindowTests
	{
		private static CogToolGroupEditV2 Editor(Viewer viewer)
		{
			return (CogToolGroupEditV2) viewer.Form.Controls["cogToolGroupEdit"];
		}

		private static TreeNodeCollection Tree(Viewer viewer)
		{
			// The first TreeView among the editor's controls supplies the tool tree; null if there
			// is none.
			foreach (Control c in Editor(viewer).Controls)
			{
				if (c is TreeView)
					return ((TreeView) c).Nodes;
			}
			return null;
		}

		private static List<string> Greyed(Viewer viewer, TreeNode node)
		{
			List<string> greyed = new List<string>();
			// BuildContextMenu makes the menu for the given node, and only items whose Enabled is
			// false are collected.
			foreach (MenuItem item in Editor(viewer).BuildContextMenu(node).MenuItems)
			{
				if (!item.Enabled)
					greyed.Add(item.Text);
			}
			return greyed;
		}

		[Fact]
		public void EditModeShowsTheWindowAcksAndClosingHidesIt()
		{
			using (Viewer viewer = new Viewer())
			{
				Assert.Equal(new[] { "Ack", "Done" }, viewer.Command("Offline"));
				// Send is used instead of Command because Done only comes once the window closes,
				// so Command would wait its full 10 s.
				uint tag = viewer.Send("SetupTools");
				viewer.Run(1500);
				Assert.True(viewer.Form.Visible);
				List<string> answers = new List<string>();
				uint t = 0;
				string text = null;
				// While the window is open, only Ack lines arrive, at least two, all under
				// SetupTools' tag and with no Done.
				while (viewer.Resp.GetData(0, ref t, ref text))
					answers.Add(t + " " + text);
				Assert.True(answers.Count >= 2);
				Assert.True(answers.TrueForAll(a => a == tag + " Ack"));
				// The editor's third control is a toolbar, and none of its buttons is visible.
				foreach (ToolBarButton button in ((ToolBar) Editor(viewer).Controls[2]).Buttons)
					Assert.False(button.Visible);
				Assert.False(Editor(viewer).ToolboxVisible);

				// Closing hides the form without disposing it and ends SetupTools with Done under
				// the same tag.
				viewer.Form.Close();
				viewer.Run(100);
				Assert.False(viewer.Form.IsDisposed);
				Assert.False(viewer.Form.Visible);
				Assert.True(viewer.Resp.GetData(0, ref t, ref text));
				Assert.Equal(tag + " Done", t + " " + text);
			}
		}

		[Fact]
		public void TheInputToolAndItsTerminalsCannotBeRemovedOthersCan()
		{
			using (Viewer viewer = new Viewer())
			{
				Assert.Equal(new[] { "Ack", "Done" }, viewer.Command("Load " + Jobs.Save(viewer, Jobs.Standard(10))));
				Assert.Equal(new[] { "Ack", "Done" }, viewer.Command("Offline"));
				viewer.SendImages(1);
				Assert.Equal(new[] { "Ack", "Done" }, viewer.Command("Test"));
				viewer.Command("SetupTools");
				viewer.Run(200);
				TreeNodeCollection tools = Tree(viewer);

				// tools[0] is the input tool: it cannot be deleted, cut, copied, renamed, saved as
				// a template or given terminals.
				Assert.Equal(new[] { "Delete", "Cut", "Copy", "Rename", "Save Tool Template...", "Add Terminals..." }, Greyed(viewer, tools[0]));
				Assert.IsType<CogToolTerminalManagerNode.CogTerminalNode>(tools[0].Nodes[0]);
				// The input tool's terminals cannot be removed, while Data (tools[1]) and Rules
				// inside Checks have no disabled items.
				Assert.Equal(new[] { "Remove" }, Greyed(viewer, tools[0].Nodes[0]));
				Assert.Empty(Greyed(viewer, tools[1]));
				Assert.Equal("Rules", tools[2].Nodes[0].Text);
				Assert.Empty(Greyed(viewer, tools[2].Nodes[0]));

				((ToolStrip) viewer.Form.Controls["toolStrip"]).Items["toolStripButtonReset"].PerformClick();
				// The Reset button leaves only the input tool.
				Assert.Single(Tree(viewer));
				Assert.Equal("OmniView Images", Tree(viewer)[0].Text);
			}
		}

		/// <summary>Starts an assembly through a copy of the mono binary named after the process.</summary>
		private static Process Start(string processName, string assembly, string pumps)
		{
			// The copy sits next to the assembly and takes the process name. It is made once and
			// reused on later starts.
			string copy = Path.Combine(Path.GetDirectoryName(assembly), processName);
			if (!File.Exists(copy))
				File.Copy(Process.GetCurrentProcess().MainModule.FileName, copy);
			// The copied host binary gets the assembly path, quoted, as its argument.
			ProcessStartInfo info = new ProcessStartInfo(copy, "\"" + assembly + "\"") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
			info.EnvironmentVariables["OMNIVIEW_PUMPS"] = pumps;
			return Process.Start(info);
		}

		private static bool HeartBeatWithin(int milliseconds)
		{
			// GetData waits up to the given milliseconds and returns true only if a beat arrived.
			CogDataPump heartBeat = new CogDataPump("OmniBuildHeartBeatPump", false, 8) { TextMode = true };
			uint tag = 0;
			string text = null;
			return heartBeat.GetData(milliseconds, ref tag, ref text);
		}

		[Fact]
		public void ASecondCopyOfTheProgramRefusesToRun()
		{
			string bin = Path.GetDirectoryName(new Uri(typeof(Viewer).Assembly.CodeBase).LocalPath);
			string pumps = Path.Combine(Path.GetTempPath(), "omnibuild-test-" + Guid.NewGuid().ToString("N"));
			Environment.SetEnvironmentVariable("OMNIVIEW_PUMPS", pumps);
			List<Process> started = new List<Process>();
			try
			{
				// The first process is named omniView on the same pumps. The second is named
				// OmniBuild but runs omniView.exe on another pump folder. The third is
				// OmniBuild.exe on the same pumps.
				started.Add(Start("omniView", Path.Combine(bin, "omniView.exe"), pumps));
				started.Add(Start("OmniBuild", Path.Combine(bin, "omniView.exe"), pumps + "-other"));
				started.Add(Start("OmniBuild", Path.Combine(bin, "OmniBuild.exe"), pumps));
				// The third process sends no beat within 6 s, yet it has not exited.
				Assert.False(HeartBeatWithin(6000));
				Assert.False(started[2].HasExited);

				// Without the other copy, and the refused one that still shows its message.
				started[1].Kill();
				started[2].Kill();
				// With both OmniBuild-named processes gone, a new one beats within 15 s, although
				// the omniView process still shares its pumps.
				started.Add(Start("OmniBuild", Path.Combine(bin, "OmniBuild.exe"), pumps));
				Assert.True(HeartBeatWithin(15000));
			}
			finally
			{
				// Every started process still running is killed, and the pump folder is deleted,
				// even when an assertion failed.
				foreach (Process process in started)
				{
					if (!process.HasExited)
						process.Kill();
				}
				if (Directory.Exists(pumps))
					Directory.Delete(pumps, true);
			}
		}
	}
}
