using System;
using System.Collections.Generic;
using System.IO;
using Cognex.OmniView;
using Cognex.VisionPro;
using Cognex.VisionPro.Implementation;
using Cognex.VisionPro.ResultsAnalysis;
using Cognex.VisionPro.ToolBlock;
using Cognex.VisionPro.ToolGroup;

namespace Cognex.OmniBuild.Tests
{
	/// <summary>Jobs built with the library's own classes, saved as the program's Save writes them.</summary>
	internal static class Jobs
	{
		/// <summary>
		/// The input tool; "Data", a data-analysis tool whose channel "Width" holds the given value
		/// within enabled limits (reject below 0 or above 20, warn below 2 or above 18); "Checks", a
		/// group holding "Rules", a results-analysis tool whose "Small" is small &lt; 10.
		/// </summary>
		public static CogToolGroup Standard(double width, double small = 5)
		{
			CogToolGroup job = new CogToolGroup { Name = "Job" };
			job.Tools.Add(new CogMultiImageInput { Name = "OmniView Images" });
			CogDataAnalysisTool data = new CogDataAnalysisTool { Name = "Data" };
			data.RunParams.Add(new CogDataAnalysisChannel
			{
				Name = "Width", Value = width,
				RejectLowLimit = 0, RejectLowLimitEnabled = true, WarnLowLimit = 2, WarnLowLimitEnabled = true,
				WarnHighLimit = 18, WarnHighLimitEnabled = true, RejectHighLimit = 20, RejectHighLimitEnabled = true
			});
			job.Tools.Add(data);
			CogToolGroup checks = new CogToolGroup { Name = "Checks" };
			CogResultsAnalysisTool rules = new CogResultsAnalysisTool { Name = "Rules" };
			rules.RunParams.Add("Small", new CogResultsAnalysisRelationalBinaryExpression("<",
				new CogResultsAnalysisConstantExpression(small), new CogResultsAnalysisConstantExpression(10.0)));
			checks.Tools.Add(rules);
			job.Tools.Add(checks);
			return job;
		}

		/// <summary>
		/// The input tool; "Rules", a results-analysis tool whose "Small" is 5 &lt; 10; "Data", whose
		/// channel "Width" holds 10 within reject limits 0 and 20 (its warn limits off); "Block", a
		/// tool block with the inputs Gain (double), Count (int), Label (string), Enabled (bool)
		/// and the output Score (double).
		/// </summary>
		public static CogToolGroup Parameters()
		{
			CogToolGroup job = new CogToolGroup { Name = "Job" };
			job.Tools.Add(new CogMultiImageInput { Name = "OmniView Images" });
			CogResultsAnalysisTool rules = new CogResultsAnalysisTool { Name = "Rules" };
			rules.RunParams.Add("Small", new CogResultsAnalysisRelationalBinaryExpression("<",
				new CogResultsAnalysisConstantExpression(5.0), new CogResultsAnalysisConstantExpression(10.0)));
			job.Tools.Add(rules);
			CogDataAnalysisTool data = new CogDataAnalysisTool { Name = "Data" };
			data.RunParams.Add(new CogDataAnalysisChannel { Name = "Width", Value = 10, RejectLowLimit = 0, RejectLowLimitEnabled = true, RejectHighLimit = 20, RejectHighLimitEnabled = true });
			job.Tools.Add(data);
			CogToolBlock block = new CogToolBlock { Name = "Block" };
			block.Inputs.Add(new CogToolBlockTerminal("Gain", typeof(double)));
			block.Inputs.Add(new CogToolBlockTerminal("Count", typeof(int)));
			block.Inputs.Add(new CogToolBlockTerminal("Label", typeof(string)));
			block.Inputs.Add(new CogToolBlockTerminal("Enabled", typeof(bool)));
			block.Outputs.Add(new CogToolBlockTerminal("Score", typeof(double)));
			job.Tools.Add(block);
			return job;
		}

		public static string Save(Viewer viewer, CogToolGroup job, params ToolPropertySettings[] settings)
		{
			string file = Path.Combine(viewer.Folder, Guid.NewGuid().ToString("N") + ".job");
			using (Stream stream = File.Create(file))
			{
				List<ToolPropertySettings> all = new List<ToolPropertySettings>(settings);
				CogSerializer.SaveObjectToStream(job, stream);
				CogSerializer.SaveObjectToStream(all.FindAll(s => s.gatherStatistics), stream);
				CogSerializer.SaveObjectToStream(all.FindAll(s => s.flagCriticalFailure), stream);
				CogSerializer.SaveObjectToStream(all, stream);
			}
			return file;
		}
	}
}
