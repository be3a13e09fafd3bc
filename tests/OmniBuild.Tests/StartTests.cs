/*
 * Checks the form started as Main starts it: it stays hidden, beats "TickTock" on the heartbeat
 * pump, answers unknown commands with BadCmd, and on Exit disposes itself after sending Ack and a
 * final message tagged 0.
 */
using System.Collections.Generic;
using Cognex.OmniView;
using Xunit;

namespace Cognex.OmniBuild.Tests
{
	public class StartTests
	{
		[Fact]
		public void StartedProgramHidesBeatsAndAnswersUntilExit()
		{
			using (Viewer viewer = new Viewer())
			{
				Assert.False(viewer.Form.Visible);
				List<uint> tags = new List<uint>();
				uint tag = 0;
				string text = null;
				viewer.Run(500);
				while (viewer.HeartBeat.GetData(0, ref tag, ref text))
				{
					Assert.Equal("TickTock", text);
					tags.Add(tag);
				}
				Assert.True(tags.Count >= 2);
				// Each tag is the previous one plus one, modulo 2, so beats alternate 0, 1, 0.
				for (int i = 1; i < tags.Count; i++)
					Assert.Equal((tags[i - 1] + 1) % 2, tags[i]);

				Assert.Equal(new[] { "BadCmd" }, viewer.Command("Foo"));

				viewer.Send("Exit");
				viewer.Run(1000);
				Assert.True(viewer.Form.IsDisposed);
				// Starting from 99 shows that GetData replaced the tag with 0.
				tag = 99;
				Assert.True(viewer.Resp.GetData(0, ref tag, ref text));
				Assert.Equal("Ack", text);
				Assert.True(viewer.Resp.GetData(0, ref tag, ref text));
				Assert.Equal("0 Exit", tag + " " + text);
			}
		}
	}
}
