// Stand-in for the vision library's analysis tools: results analysis (named expressions), data
// analysis (channels with limits) and the tool block (terminals only; it has no script).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Cognex.VisionPro.Implementation;

namespace Cognex.VisionPro.ResultsAnalysis
{
	[Serializable]
	public abstract class CogResultsAnalysisExpression
	{
		/// <summary>A double, a bool or a string; throws when it cannot be evaluated.</summary>
		internal abstract object Evaluate();
	}

	[Serializable]
	public class CogResultsAnalysisConstantExpression : CogResultsAnalysisExpression
	{
		private readonly object value;

		public CogResultsAnalysisConstantExpression(double value)
		{
			this.value = value;
		}

		public CogResultsAnalysisConstantExpression(bool value)
		{
			this.value = value;
		}

		public CogResultsAnalysisConstantExpression(string value)
		{
			this.value = value;
		}

		internal override object Evaluate()
		{
			return value;
		}
	}

	[Serializable]
	public abstract class CogResultsAnalysisBinaryExpression : CogResultsAnalysisExpression
	{
		protected CogResultsAnalysisBinaryExpression(string op, CogResultsAnalysisExpression argument0, CogResultsAnalysisExpression argument1)
		{
			Operator = op;
			Argument0 = argument0;
			Argument1 = argument1;
		}

		public string Operator { get; set; }
		public CogResultsAnalysisExpression Argument0 { get; set; }
		public CogResultsAnalysisExpression Argument1 { get; set; }

		internal override object Evaluate()
		{
			return Apply(Argument0.Evaluate(), Argument1.Evaluate());
		}

		protected abstract object Apply(object a, object b);
	}

	/// <summary>+ - * / on numbers.</summary>
	[Serializable]
	public class CogResultsAnalysisArithmaticBinaryExpression : CogResultsAnalysisBinaryExpression
	{
		public CogResultsAnalysisArithmaticBinaryExpression(string op, CogResultsAnalysisExpression argument0, CogResultsAnalysisExpression argument1)
			: base(op, argument0, argument1)
		{
		}

		protected override object Apply(object a, object b)
		{
			double x = (double) a, y = (double) b;
			switch (Operator)
			{
				case "+": return x + y;
				case "-": return x - y;
				case "*": return x * y;
				case "/": return x / y;
			}
			throw new InvalidOperationException(Operator);
		}
	}

	/// <summary>&lt; &lt;= &gt; &gt;= = &lt;&gt; on numbers.</summary>
	[Serializable]
	public class CogResultsAnalysisRelationalBinaryExpression : CogResultsAnalysisBinaryExpression
	{
		public CogResultsAnalysisRelationalBinaryExpression(string op, CogResultsAnalysisExpression argument0, CogResultsAnalysisExpression argument1)
			: base(op, argument0, argument1)
		{
		}

		protected override object Apply(object a, object b)
		{
			double x = (double) a, y = (double) b;
			switch (Operator)
			{
				case "<": return x < y;
				case "<=": return x <= y;
				case ">": return x > y;
				case ">=": return x >= y;
				case "=": return x == y;
				case "<>": return x != y;
			}
			throw new InvalidOperationException(Operator);
		}
	}

	/// <summary>= &lt;&gt; on strings.</summary>
	[Serializable]
	public class CogResultsAnalysisStringRelationalBinaryExpression : CogResultsAnalysisBinaryExpression
	{
		public CogResultsAnalysisStringRelationalBinaryExpression(string op, CogResultsAnalysisExpression argument0, CogResultsAnalysisExpression argument1)
			: base(op, argument0, argument1)
		{
		}

		protected override object Apply(object a, object b)
		{
			string x = (string) a, y = (string) b;
			switch (Operator)
			{
				case "=": return x == y;
				case "<>": return x != y;
			}
			throw new InvalidOperationException(Operator);
		}
	}

	/// <summary>and, or on bools.</summary>
	[Serializable]
	public class CogResultsAnalysisLogicalBinaryExpression : CogResultsAnalysisBinaryExpression
	{
		public CogResultsAnalysisLogicalBinaryExpression(string op, CogResultsAnalysisExpression argument0, CogResultsAnalysisExpression argument1)
			: base(op, argument0, argument1)
		{
		}

		protected override object Apply(object a, object b)
		{
			bool x = (bool) a, y = (bool) b;
			switch (Operator)
			{
				case "and": return x && y;
				case "or": return x || y;
			}
			throw new InvalidOperationException(Operator);
		}
	}

	/// <summary>not on a bool, negate on a number.</summary>
	[Serializable]
	public class CogResultsAnalysisUnaryExpression : CogResultsAnalysisExpression
	{
		public CogResultsAnalysisUnaryExpression(string op, CogResultsAnalysisExpression argument)
		{
			Operator = op;
			Argument = argument;
		}

		public string Operator { get; set; }
		public CogResultsAnalysisExpression Argument { get; set; }

		internal override object Evaluate()
		{
			object a = Argument.Evaluate();
			switch (Operator)
			{
				case "not": return !(bool) a;
				case "negate": return -(double) a;
			}
			throw new InvalidOperationException(Operator);
		}
	}

	[Serializable]
	public class CogResultsAnalysisRunParams
	{
		private readonly StringCollection keys = new StringCollection();
		private readonly Dictionary<string, CogResultsAnalysisExpression> expressions = new Dictionary<string, CogResultsAnalysisExpression>();

		public StringCollection Keys
		{
			get { return keys; }
		}

		public CogResultsAnalysisExpression this[string name]
		{
			get
			{
				CogResultsAnalysisExpression expression;
				expressions.TryGetValue(name, out expression);
				return expression;
			}
		}

		public void Add(string name, CogResultsAnalysisExpression expression)
		{
			keys.Add(name);
			expressions[name] = expression;
		}
	}

	[Serializable]
	public class CogResultsAnalysisTool : CogToolBase
	{
		public CogResultsAnalysisTool()
		{
			RunParams = new CogResultsAnalysisRunParams();
		}

		public CogResultsAnalysisRunParams RunParams { get; private set; }

		/// <summary>Accept when every bool expression is true, else Reject naming the first false one.</summary>
		public override void Run()
		{
			string firstFalse = null;
			foreach (string name in RunParams.Keys)
			{
				object value;
				try
				{
					value = RunParams[name].Evaluate();
				}
				catch (Exception)
				{
					RunStatus = new CogRunStatus(CogToolResultConstants.Error, name + " cannot be evaluated");
					return;
				}
				if (firstFalse == null && false.Equals(value))
					firstFalse = name;
			}
			RunStatus = firstFalse == null
				? new CogRunStatus(CogToolResultConstants.Accept, null)
				: new CogRunStatus(CogToolResultConstants.Reject, firstFalse + " is false");
		}
	}
}

namespace Cognex.VisionPro
{
	[Serializable]
	public class CogDataAnalysisChannel
	{
		public string Name { get; set; }
		public double Value { get; set; }
		public double RejectLowLimit { get; set; }
		public bool RejectLowLimitEnabled { get; set; }
		public double WarnLowLimit { get; set; }
		public bool WarnLowLimitEnabled { get; set; }
		public double WarnHighLimit { get; set; }
		public bool WarnHighLimitEnabled { get; set; }
		public double RejectHighLimit { get; set; }
		public bool RejectHighLimitEnabled { get; set; }

		internal bool Beyond(bool lowEnabled, double low, bool highEnabled, double high)
		{
			return (lowEnabled && Value < low) || (highEnabled && Value > high);
		}
	}

	[Serializable]
	public class CogDataAnalysisRunParams
	{
		private readonly List<CogDataAnalysisChannel> channels = new List<CogDataAnalysisChannel>();

		public int Count
		{
			get { return channels.Count; }
		}

		public CogDataAnalysisChannel this[int index]
		{
			get { return channels[index]; }
		}

		public CogDataAnalysisChannel this[string name]
		{
			get { return channels.Find(c => c.Name == name); }
		}

		public void Add(CogDataAnalysisChannel channel)
		{
			channels.Add(channel);
		}
	}

	[Serializable]
	public class CogDataAnalysisTool : CogToolBase
	{
		public CogDataAnalysisTool()
		{
			RunParams = new CogDataAnalysisRunParams();
		}

		public CogDataAnalysisRunParams RunParams { get; private set; }

		/// <summary>Reject beyond an enabled reject limit, else Warning beyond an enabled warn limit.</summary>
		public override void Run()
		{
			CogToolResultConstants result = CogToolResultConstants.Accept;
			string message = null;
			for (int i = 0; i < RunParams.Count; i++)
			{
				CogDataAnalysisChannel c = RunParams[i];
				if (c.Beyond(c.RejectLowLimitEnabled, c.RejectLowLimit, c.RejectHighLimitEnabled, c.RejectHighLimit))
				{
					RunStatus = new CogRunStatus(CogToolResultConstants.Reject, c.Name + " beyond its reject limits");
					return;
				}
				if (result == CogToolResultConstants.Accept && c.Beyond(c.WarnLowLimitEnabled, c.WarnLowLimit, c.WarnHighLimitEnabled, c.WarnHighLimit))
				{
					result = CogToolResultConstants.Warning;
					message = c.Name + " beyond its warn limits";
				}
			}
			RunStatus = new CogRunStatus(result, message);
		}
	}
}

namespace Cognex.VisionPro.ToolBlock
{
	[Serializable]
	public class CogToolBlockTerminal
	{
		public CogToolBlockTerminal(string name, Type valueType)
		{
			Name = name;
			ValueType = valueType;
		}

		public string Name { get; private set; }
		public Type ValueType { get; private set; }
		public object Value { get; set; }
	}

	/// <summary>
	/// Being a plain list, this collection has no lookup by terminal name, unlike the library's
	/// terminal collection, which offers a string indexer (as in Inputs["name"].Value).
	/// </summary>
	[Serializable]
	public class CogToolBlockTerminalCollection : List<CogToolBlockTerminal>
	{
	}

	/// <summary>A tool block without a script: its Run accepts.</summary>
	[Serializable]
	public class CogToolBlock : CogToolBase
	{
		/// <summary>
		/// The library's tool block also holds a collection of child tools and runs them in order;
		/// this one holds only its input and output terminals.
		/// </summary>
		public CogToolBlock()
		{
			Inputs = new CogToolBlockTerminalCollection();
			Outputs = new CogToolBlockTerminalCollection();
		}

		public CogToolBlockTerminalCollection Inputs { get; private set; }
		public CogToolBlockTerminalCollection Outputs { get; private set; }
	}
}
