/*
 * Tests of the SetParameter command and of the tool-block terminal commands, sent as text through
 * a Viewer that returns each command's answer lines. Every test loads a job built by
 * Jobs.Parameters and written by Jobs.Save. Successful commands answer Ack then Done, and refused
 * ones answer Ack then Not Done. Inspection results come back as "tag status message", where the
 * tag is the one SendImages returned for the image set.
 */
using Xunit;

namespace Cognex.OmniBuild.Tests
{
	public class ParameterTests
	{
		/// <summary>
		/// Command returns the answer lines in order, so these are compared element by element with
		/// what it returns.
		/// </summary>
		private static readonly string[] done = { "Ack", "Done" };
		private static readonly string[] notDone = { "Ack", "Not Done" };

		[Fact]
		public void SetParameterChangesAnExpressionForTheNextTest()
		{
			using (Viewer viewer = new Viewer())
			{
				Assert.Equal(done, viewer.Command("Load " + Jobs.Save(viewer, Jobs.Parameters())));
				Assert.Equal(done, viewer.Command("Offline"));
				// Tool and parameter names go in angle brackets and match regardless of case, so
				// "rules" and "SMALL" reach Rules' Small. With 15 the expression 15 < 10 is false,
				// and the next Test reports status 2.
				Assert.Equal(done, viewer.Command("SetParameter <rules> <SMALL> <15>"));
				uint set = viewer.SendImages(1);
				Assert.Equal(done, viewer.Command("Test"));
				Assert.Equal(set + " 2 Small is false", viewer.Result());

				// An unknown tool, an unknown name, a value that is not a number and arguments
				// without angle brackets are each refused.
				Assert.Equal(notDone, viewer.Command("SetParameter <Nope> <Small> <1>"));
				Assert.Equal(notDone, viewer.Command("SetParameter <Rules> <Nope> <1>"));
				Assert.Equal(notDone, viewer.Command("SetParameter <Rules> <Small> <abc>"));
				Assert.Equal(notDone, viewer.Command("SetParameter Rules Small 1"));
			}
		}

		[Fact]
		public void SetParameterChangesALimitInEveryThreadAndNotInTheNextJob()
		{
			using (Viewer viewer = new Viewer(2))
			{
				string job = Jobs.Save(viewer, Jobs.Parameters());
				Assert.Equal(done, viewer.Command("Load " + job));
				// The lower-case "width" still matches. Of the pairs tried, only 3 5 is accepted.
				// After it, Width (still 10) is reported beyond its reject limits.
				Assert.Equal(done, viewer.Command("SetParameter <Data> <width> <3> <5>"));
				Assert.Equal(notDone, viewer.Command("SetParameter <Data> <Width> <1> <5>"));
				Assert.Equal(notDone, viewer.Command("SetParameter <Data> <Width> <4> <5>"));
				viewer.Run(500);
				// Four sets spread over two threads all show the change, so it reached each thread
				// and not only the one that took the command.
				for (int i = 0; i < 4; i++)
				{
					uint set = viewer.SendImages(1);
					Assert.Equal(set + " 2 Width beyond its reject limits", viewer.Result());
				}

				// Reloading the same file brings back the saved limits: status 0 and no message.
				Assert.Equal(done, viewer.Command("Load " + job));
				for (int i = 0; i < 4; i++)
				{
					uint set = viewer.SendImages(1);
					Assert.Equal(set + " 0", viewer.Result());
				}
			}
		}

		[Fact]
		public void ToolBlockTerminalsAreSetReadAndListed()
		{
			using (Viewer viewer = new Viewer())
			{
				Assert.Equal(done, viewer.Command("Load " + Jobs.Save(viewer, Jobs.Parameters())));
				// Each value is read back as the same text. The read names "block" in lower case,
				// so block names also match regardless of case.
				foreach (string[] terminal in new[] { new[] { "Gain", "2.5" }, new[] { "Count", "7" }, new[] { "Enabled", "True" } })
				{
					Assert.Equal(done, viewer.Command("SetToolBlockInputTerminalValue \"Block\" \"" + terminal[0] + "\" \"" + terminal[1] + "\""));
					Assert.Equal(new[] { "Ack", terminal[1], "Done" }, viewer.Command("GetToolBlockInputTerminalValue \"block\" \"" + terminal[0] + "\""));
				}
				// A backslash escapes a quote inside a quoted argument, and the stored string
				// holds the bare quotes.
				Assert.Equal(done, viewer.Command("SetToolBlockInputTerminalValue \"Block\" \"Label\" \"say \\\"hi\\\"\""));
				Assert.Equal(new[] { "Ack", "say \"hi\"", "Done" }, viewer.Command("GetToolBlockInputTerminalValue \"Block\" \"Label\""));

				// A value that does not parse as the terminal's type (2.5 for an int), a missing
				// value and an unknown block are refused.
				Assert.Equal(notDone, viewer.Command("SetToolBlockInputTerminalValue \"Block\" \"Count\" \"2.5\""));
				Assert.Equal(notDone, viewer.Command("SetToolBlockInputTerminalValue \"Block\" \"Count\""));
				Assert.Equal(notDone, viewer.Command("GetToolBlockInputTerminalValue \"Other\" \"Count\""));
				// There is one line per terminal: its name, then the full name of its .NET type,
				// in the order the job added them.
				Assert.Equal(new[] { "Ack", "Gain System.Double", "Count System.Int32", "Label System.String", "Enabled System.Boolean", "Done" },
					viewer.Command("GetToolBlockInputTerminalNames \"Block\""));
				Assert.Equal(new[] { "Ack", "Score System.Double", "Done" }, viewer.Command("GetToolBlockOutputTerminalNames \"Block\""));
				// Output terminals accept a value, but reading one is not a command: BadCmd comes
				// alone, with no Ack.
				Assert.Equal(done, viewer.Command("SetToolBlockOutputTerminalValue \"Block\" \"Score\" \"0.5\""));
				Assert.Equal(new[] { "BadCmd" }, viewer.Command("GetToolBlockOutputTerminalValue \"Block\" \"Score\""));
			}
		}
	}
}
