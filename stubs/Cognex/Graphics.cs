// Stand-in for the vision library's graphics (Cognex.VisionPro): shapes, labels, composites,
// linear transforms and graphic collections, and the viewer SDK's CogCompactShapeVect. Nothing is
// drawn: shapes only hold their numbers and map them point by point.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Cognex.VisionPro;
using Cognex.VisionPro.Implementation;

namespace Cognex.VisionPro
{
	public enum CogColorConstants
	{
		/// <summary>
		/// Only a handful of colours exist here, numbered in order from zero; the library's
		/// enumeration has many more members.
		/// </summary>
		None, Black, White, Red, Green, Blue, Yellow, Cyan, Magenta, Orange, Purple, Grey
	}

	public enum CogCopyShapeConstants
	{
		/// <summary>
		/// The library's enumeration has further members for copying only part of a shape; here
		/// only All exists, and every Map in this stub ignores the value passed.
		/// </summary>
		All
	}

	public interface ICogGraphic
	{
		CogColorConstants Color { get; set; }
		string SelectedSpaceName { get; set; }
	}

	public interface ICogShape
	{
		ICogShape Map(ICogTransform2D transform, CogCopyShapeConstants what);
	}

	/// <summary>Scaling, rotation (radians) and translation; new() is the identity.</summary>
	[Serializable]
	public class CogTransform2DLinear : ICogTransform2D
	{
		/// <summary>
		/// Holds only uniform scaling, rotation and translation; the library's linear transform
		/// also carries skew and aspect, so differing X and Y scales cannot be expressed here.
		/// </summary>
		public CogTransform2DLinear()
		{
			Scaling = 1;
		}

		public double TranslationX { get; set; }
		public double TranslationY { get; set; }
		public double Rotation { get; set; }
		public double Scaling { get; set; }

		public void MapPoint(double x, double y, out double mappedX, out double mappedY)
		{
			double c = Math.Cos(Rotation), s = Math.Sin(Rotation);
			mappedX = Scaling * (c * x - s * y) + TranslationX;
			mappedY = Scaling * (s * x + c * y) + TranslationY;
		}

		/// <summary>This transform after the other one.</summary>
		public CogTransform2DLinear Compose(CogTransform2DLinear other)
		{
			CogTransform2DLinear result = new CogTransform2DLinear { Scaling = Scaling * other.Scaling, Rotation = Rotation + other.Rotation };
			double x, y;
			MapPoint(other.TranslationX, other.TranslationY, out x, out y);
			result.TranslationX = x;
			result.TranslationY = y;
			return result;
		}

		public CogTransform2DLinear Invert()
		{
			CogTransform2DLinear result = new CogTransform2DLinear { Scaling = 1 / Scaling, Rotation = -Rotation };
			double x, y;
			result.MapPoint(-TranslationX, -TranslationY, out x, out y);
			result.TranslationX = x;
			result.TranslationY = y;
			return result;
		}
	}

	/// <summary>A graphic's numbers, in the order its compact form lists them.</summary>
	[Serializable]
	public abstract class CogGraphicBase : CogObjectBase, ICogGraphic
	{
		protected double[] v;

		protected CogGraphicBase(int count)
		{
			v = new double[count];
			Color = CogColorConstants.Green;
			SelectedSpaceName = "@";
		}

		public CogColorConstants Color { get; set; }
		public string SelectedSpaceName { get; set; }

		internal IEnumerable<double> Numbers
		{
			get { return v; }
		}

		protected T Copy<T>() where T : CogGraphicBase
		{
			T copy = (T) MemberwiseClone();
			copy.v = (double[]) v.Clone();
			return copy;
		}

		/// <summary>Maps the points at v[first], v[first + 1], … v[last - 1], v[last].</summary>
		protected void MapPoints(ICogTransform2D transform, int first, int last)
		{
			for (int i = first; i < last; i += 2)
				transform.MapPoint(v[i], v[i + 1], out v[i], out v[i + 1]);
		}

		protected static double ScaleOf(ICogTransform2D transform)
		{
			double x0, y0, x1, y1;
			transform.MapPoint(0, 0, out x0, out y0);
			transform.MapPoint(1, 0, out x1, out y1);
			return Math.Sqrt((x1 - x0) * (x1 - x0) + (y1 - y0) * (y1 - y0));
		}

		protected static double RotationOf(ICogTransform2D transform)
		{
			double x0, y0, x1, y1;
			transform.MapPoint(0, 0, out x0, out y0);
			transform.MapPoint(1, 0, out x1, out y1);
			return Math.Atan2(y1 - y0, x1 - x0);
		}
	}

	/// <summary>
	/// A shape whose first two numbers are a point, followed by lengths, then by angles, then by
	/// numbers that no transform changes; Map moves the point, scales the lengths and turns the angles.
	/// </summary>
	[Serializable]
	public abstract class CogShapeBase : CogGraphicBase, ICogShape
	{
		private readonly int lengths;
		private readonly int angles;

		protected CogShapeBase(int count, int lengths, int angles) : base(count)
		{
			this.lengths = lengths;
			this.angles = angles;
		}

		public virtual ICogShape Map(ICogTransform2D transform, CogCopyShapeConstants what)
		{
			CogShapeBase mapped = Copy<CogShapeBase>();
			mapped.MapPoints(transform, 0, 1);
			double scale = ScaleOf(transform), rotation = RotationOf(transform);
			for (int i = 2; i < 2 + lengths + angles; i++)
				mapped.v[i] = i < 2 + lengths ? v[i] * scale : v[i] + rotation;
			return mapped;
		}
	}

	[Serializable]
	public class CogPointMarker : CogShapeBase
	{
		public CogPointMarker() : base(2, 0, 0) { }
		public double X { get { return v[0]; } set { v[0] = value; } }
		public double Y { get { return v[1]; } set { v[1] = value; } }
	}

	[Serializable]
	public class CogLine : CogShapeBase
	{
		public CogLine() : base(3, 0, 1) { }
		public double X { get { return v[0]; } set { v[0] = value; } }
		public double Y { get { return v[1]; } set { v[1] = value; } }
		public double Rotation { get { return v[2]; } set { v[2] = value; } }
	}

	[Serializable]
	public class CogLineSegment : CogShapeBase
	{
		public CogLineSegment() : base(4, 0, 0) { }
		public double StartX { get { return v[0]; } set { v[0] = value; } }
		public double StartY { get { return v[1]; } set { v[1] = value; } }
		public double EndX { get { return v[2]; } set { v[2] = value; } }
		public double EndY { get { return v[3]; } set { v[3] = value; } }

		public override ICogShape Map(ICogTransform2D transform, CogCopyShapeConstants what)
		{
			CogLineSegment mapped = Copy<CogLineSegment>();
			mapped.MapPoints(transform, 0, 3);
			return mapped;
		}
	}

	[Serializable]
	public class CogPolygon : CogShapeBase
	{
		public CogPolygon() : base(0, 0, 0) { }

		public int NumVertices { get { return v.Length / 2; } }

		public void AddVertex(double x, double y)
		{
			Array.Resize(ref v, v.Length + 2);
			v[v.Length - 2] = x;
			v[v.Length - 1] = y;
		}

		public override ICogShape Map(ICogTransform2D transform, CogCopyShapeConstants what)
		{
			CogPolygon mapped = Copy<CogPolygon>();
			mapped.MapPoints(transform, 0, v.Length - 1);
			return mapped;
		}
	}

	/// <summary>An upright rectangle: its corner (X, Y), Width and Height.</summary>
	[Serializable]
	public class CogRectangle : CogShapeBase
	{
		public CogRectangle() : base(4, 2, 0) { }
		public double X { get { return v[0]; } set { v[0] = value; } }
		public double Y { get { return v[1]; } set { v[1] = value; } }
		public double Width { get { return v[2]; } set { v[2] = value; } }
		public double Height { get { return v[3]; } set { v[3] = value; } }

		/// <summary>An affine rectangle once the transform turns it.</summary>
		public override ICogShape Map(ICogTransform2D transform, CogCopyShapeConstants what)
		{
			double rotation = RotationOf(transform);
			if (Math.Abs(Math.IEEERemainder(rotation, 2 * Math.PI)) < 1e-12)
				return base.Map(transform, what);
			CogRectangleAffine affine = new CogRectangleAffine { CenterX = X + Width / 2, CenterY = Y + Height / 2, SideXLength = Width, SideYLength = Height, Color = Color, SelectedSpaceName = SelectedSpaceName };
			return affine.Map(transform, what);
		}
	}

	[Serializable]
	public class CogRectangleAffine : CogShapeBase
	{
		public CogRectangleAffine() : base(6, 2, 1) { }
		public double CenterX { get { return v[0]; } set { v[0] = value; } }
		public double CenterY { get { return v[1]; } set { v[1] = value; } }
		public double SideXLength { get { return v[2]; } set { v[2] = value; } }
		public double SideYLength { get { return v[3]; } set { v[3] = value; } }
		public double Rotation { get { return v[4]; } set { v[4] = value; } }
		public double Skew { get { return v[5]; } set { v[5] = value; } }
	}

	[Serializable]
	public class CogCircle : CogShapeBase
	{
		public CogCircle() : base(3, 1, 0) { }
		public double CenterX { get { return v[0]; } set { v[0] = value; } }
		public double CenterY { get { return v[1]; } set { v[1] = value; } }
		public double Radius { get { return v[2]; } set { v[2] = value; } }
	}

	[Serializable]
	public class CogEllipse : CogShapeBase
	{
		public CogEllipse() : base(5, 2, 1) { }
		public double CenterX { get { return v[0]; } set { v[0] = value; } }
		public double CenterY { get { return v[1]; } set { v[1] = value; } }
		public double RadiusX { get { return v[2]; } set { v[2] = value; } }
		public double RadiusY { get { return v[3]; } set { v[3] = value; } }
		public double Rotation { get { return v[4]; } set { v[4] = value; } }
	}

	[Serializable]
	public class CogCircularArc : CogShapeBase
	{
		public CogCircularArc() : base(5, 1, 1) { }
		public double CenterX { get { return v[0]; } set { v[0] = value; } }
		public double CenterY { get { return v[1]; } set { v[1] = value; } }
		public double Radius { get { return v[2]; } set { v[2] = value; } }
		public double AngleStart { get { return v[3]; } set { v[3] = value; } }
		public double AngleSpan { get { return v[4]; } set { v[4] = value; } }
	}

	[Serializable]
	public class CogEllipticalArc : CogShapeBase
	{
		public CogEllipticalArc() : base(7, 2, 2) { }
		public double CenterX { get { return v[0]; } set { v[0] = value; } }
		public double CenterY { get { return v[1]; } set { v[1] = value; } }
		public double RadiusX { get { return v[2]; } set { v[2] = value; } }
		public double RadiusY { get { return v[3]; } set { v[3] = value; } }
		public double Rotation { get { return v[4]; } set { v[4] = value; } }
		public double AngleStart { get { return v[5]; } set { v[5] = value; } }
		public double AngleSpan { get { return v[6]; } set { v[6] = value; } }
	}

	[Serializable]
	public class CogCircularAnnulusSection : CogShapeBase
	{
		public CogCircularAnnulusSection() : base(6, 1, 1) { }
		public double CenterX { get { return v[0]; } set { v[0] = value; } }
		public double CenterY { get { return v[1]; } set { v[1] = value; } }
		public double Radius { get { return v[2]; } set { v[2] = value; } }
		public double AngleStart { get { return v[3]; } set { v[3] = value; } }
		public double AngleSpan { get { return v[4]; } set { v[4] = value; } }
		public double RadialScale { get { return v[5]; } set { v[5] = value; } }
	}

	[Serializable]
	public class CogEllipticalAnnulusSection : CogShapeBase
	{
		public CogEllipticalAnnulusSection() : base(8, 2, 2) { }
		public double CenterX { get { return v[0]; } set { v[0] = value; } }
		public double CenterY { get { return v[1]; } set { v[1] = value; } }
		public double RadiusX { get { return v[2]; } set { v[2] = value; } }
		public double RadiusY { get { return v[3]; } set { v[3] = value; } }
		public double Rotation { get { return v[4]; } set { v[4] = value; } }
		public double AngleStart { get { return v[5]; } set { v[5] = value; } }
		public double AngleSpan { get { return v[6]; } set { v[6] = value; } }
		public double RadialScale { get { return v[7]; } set { v[7] = value; } }
	}

	[Serializable]
	public class CogGraphicLabel : CogGraphicBase
	{
		public CogGraphicLabel() : base(2)
		{
			BackgroundColor = CogColorConstants.None;
		}

		public double X { get { return v[0]; } set { v[0] = value; } }
		public double Y { get { return v[1]; } set { v[1] = value; } }
		public string Text { get; set; }
		public CogColorConstants BackgroundColor { get; set; }

		public CogGraphicLabel MapLinear(CogTransform2DLinear transform, CogCopyShapeConstants what)
		{
			CogGraphicLabel mapped = Copy<CogGraphicLabel>();
			mapped.MapPoints(transform, 0, 1);
			return mapped;
		}
	}

	[Serializable]
	public class CogGraphicChildren : List<ICogGraphic>
	{
	}

	/// <summary>Child shapes, given in the child space that ParentFromChildTransform maps.</summary>
	[Serializable]
	public class CogCompositeShape : CogShapeBase
	{
		public CogCompositeShape() : base(0, 0, 0)
		{
			Shapes = new CogGraphicChildren();
			ParentFromChildTransform = new CogTransform2DLinear();
		}

		public CogGraphicChildren Shapes { get; private set; }
		public CogTransform2DLinear ParentFromChildTransform { get; set; }

		public override ICogShape Map(ICogTransform2D transform, CogCopyShapeConstants what)
		{
			CogCompositeShape mapped = Copy<CogCompositeShape>();
			mapped.ParentFromChildTransform = ((CogTransform2DLinear) transform).Compose(ParentFromChildTransform);
			return mapped;
		}
	}

	[Serializable]
	public class CogGraphicCollection : List<ICogGraphic>
	{
	}

	[Serializable]
	public class CogGraphicInteractiveCollection : List<ICogGraphic>
	{
	}
}

namespace Cognex.OmniView.Utils
{
	/// <summary>
	/// Packs the graphics of one image set: "camera N" entries, each followed by its shapes as
	/// "Kind colour [background] numbers… [text]".
	/// </summary>
	public class CogCompactShapeVect : CogCompactVect
	{
		private CogColorConstants color = CogColorConstants.Green;
		private CogColorConstants backgroundColor = CogColorConstants.None;

		public void SetCameraID(uint cameraId)
		{
			writer.Write("camera " + cameraId);
		}

		public void SetColor(CogColorConstants color)
		{
			this.color = color;
		}

		public void SetBackgroundColor(CogColorConstants color)
		{
			backgroundColor = color;
		}

		private void Add(CogGraphicBase graphic, string extra)
		{
			StringBuilder entry = new StringBuilder(graphic.GetType().Name.Substring(3) + " " + color);
			foreach (double number in graphic.Numbers)
				entry.Append(" " + number.ToString("0.###", CultureInfo.InvariantCulture));
			writer.Write(entry + extra);
		}

		public void Compact(CogPointMarker shape) { Add(shape, ""); }
		public void Compact(CogLine shape) { Add(shape, ""); }
		public void Compact(CogLineSegment shape) { Add(shape, ""); }
		public void Compact(CogPolygon shape) { Add(shape, ""); }
		public void Compact(CogRectangle shape) { Add(shape, ""); }
		public void Compact(CogRectangleAffine shape) { Add(shape, ""); }
		public void Compact(CogCircle shape) { Add(shape, ""); }
		public void Compact(CogEllipse shape) { Add(shape, ""); }
		public void Compact(CogCircularArc shape) { Add(shape, ""); }
		public void Compact(CogEllipticalArc shape) { Add(shape, ""); }
		public void Compact(CogCircularAnnulusSection shape) { Add(shape, ""); }
		public void Compact(CogEllipticalAnnulusSection shape) { Add(shape, ""); }

		public void Compact(CogGraphicLabel label)
		{
			Add(label, " on " + backgroundColor + " \"" + label.Text + "\"");
		}

		internal static List<string> Decode(byte[] payload)
		{
			List<string> entries = new List<string>();
			BinaryReader reader = new BinaryReader(new MemoryStream(payload), Encoding.UTF8);
			while (reader.BaseStream.Position < payload.Length)
				entries.Add(reader.ReadString());
			return entries;
		}
	}
}
