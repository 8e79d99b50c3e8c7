/*
 * Link models a directed transition between two workflow activities. It is drawn as a polyline
 * from the source, through optional bend points held in parts, to the destination, and it ends in
 * an arrowhead and may carry a movable name label. Refresh runs at the start of each Paint and
 * recomputes the endpoints p1 and p2, clipped to the activity squares, along with the arrow.
 * Hit-region building, default name placement and segment insertion reuse those stored values, so
 * they reflect the last paint. The mouse handlers keep drag state for the label or for one bend
 * point. GetXML and GetAllSegments serialize the route.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Aras.Diagnostics;
using System.Security;

namespace Aras.Client.Controls
{
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("359B7822-DDA3-433d-9ACB-FDAB1148F257")]
	public class Link : WFItem, ILinkComIncoming, IWFItemComIncoming
	{
		/// <summary>
		/// Bend points in route order: source, then parts[0] through parts[n-1], then destination.
		/// </summary>
		internal List<Point> parts = new List<Point>();
		internal Point p1 = Point.Empty;	// source point after shortening
		internal Point p2 = Point.Empty;	// destination point after shortening
		internal int nameX = -1;			// name position realative to center of the source act
		/// <summary>
		/// Both offsets equal to -1 is treated as "unset". GetNameLocation then falls back to a
		/// default spot, so a real offset of exactly (-1,-1) cannot be stored.
		/// </summary>
		internal int nameY = -1;
		internal Color linkColor;
		internal Activity sourceAct;
		internal Activity destinationAct;
		/// <summary>
		/// Filled arrowhead at p2. Refresh rebuilds it on every paint and disposes the previous
		/// path first.
		/// </summary>
		internal GraphicsPath arrow;

		internal bool nameDragging;		// true when the name is dragged
		internal int nameDx;			// to keep record of the offset between
		internal int nameDy;			// the pressed point and the defaultName

		internal int partDragging = -1;	// the index of the dragged part, (-1 if not dragging)

		/// <summary>
		/// Registers itself in the source's successor list and the destination's predecessor list.
		/// Colors and font start from the workflow's link defaults.
		/// </summary>
		internal Link(Workflow workflow, string id, Activity sourceAct, Activity destinationAct)
			: base(workflow)
		{
			this.id = id;
			this.sourceAct = sourceAct;
			this.destinationAct = destinationAct;
			linkColor = workflow.link_linkColor;
			nameColor = workflow.link_nameColor;
			nameFont = workflow.link_nameFont;
			sourceAct.AddSuccLink(this);
			destinationAct.AddPredLink(this);
		}

		/// <summary>
		/// Builds a quadrilateral band around the segment, 2*prec wide. A mostly vertical segment
		/// (|dy| &gt; |dx|) is widened along X, and any other segment along Y. For example,
		/// (0,0)-(0,50) with prec 3 gives corners (-3,0),(3,0),(3,50),(-3,50).
		/// </summary>
		private static void AddLineToGraphicsPath(GraphicsPath gp, Point p1, Point p2, int prec)
		{
			int dx = p1.X - p2.X;
			int dy = p1.Y - p2.Y;
			Point[] points = new Point[4];
			if (Math.Abs(dy) > Math.Abs(dx))
			{
				points[0] = new Point(p1.X - prec, p1.Y);
				points[1] = new Point(p1.X + prec, p1.Y);
				points[2] = new Point(p2.X + prec, p2.Y);
				points[3] = new Point(p2.X - prec, p2.Y);
			}
			else
			{
				points[0] = new Point(p1.X, p1.Y - prec);
				points[1] = new Point(p1.X, p1.Y + prec);
				points[2] = new Point(p2.X, p2.Y + prec);
				points[3] = new Point(p2.X, p2.Y - prec);
			}
			gp.AddPolygon(points);
		}

		/// <summary>
		/// Negative tolerance is clamped to 0. The temporary path is disposed once it has been
		/// merged into the region.
		/// </summary>
		private static void AddLineToRegion(Region region, Point p1, Point p2, int prec)
		{
			if (prec < 0)
				prec = 0;

			using (GraphicsPath gp = new GraphicsPath())
			{
				AddLineToGraphicsPath(gp, p1, p2, prec);
				region.Union(gp);
			}
		}

		#region ILinkComIncoming Members

		public override bool IsTransition()
		{
			try
			{
				return true;
			}
			catch (Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		/// <summary>
		/// Returns a hit-test region that the caller must dispose. It is the union of a band around
		/// every leg, a (5+prec)-sized circle around each bend point, and the name rectangle. The
		/// rectangle is moved up by its height because Paint draws the text above the name
		/// location. If anything throws, the finally block disposes the partly built region.
		/// </summary>
		internal override Region GetWFItemRegion(int prec)
		{
			Region wfItemRegion = null;
			Region region = null;

			try
			{
				region = new Region();
				region.MakeEmpty();

				Point p = p1;
				for (int i = 0; i < parts.Count; i++)
				{
					Point part_i = parts[i];
					AddLineToRegion(region, p, part_i, prec);
					using (GraphicsPath ellipse = new GraphicsPath())
					{
						// With prec 4, w is 4 and the 9x9 ellipse starts at (x-4, y-4), which
						// centres it on the bend point.
						float w = 2f + prec / 2f;
						ellipse.AddEllipse(part_i.X - w, part_i.Y - w, 5 + prec, 5 + prec);
						region.Union(ellipse);
					}
					p = part_i;
				}
				AddLineToRegion(region, p, p2, prec);

				if (name != null)
				{
					Rectangle nameRect = new Rectangle(this.GetNameLocation(), this.GetNameSize());
					nameRect.Y -= nameRect.Height;
					region.Union(nameRect);
				}

				wfItemRegion = region;
				region = null;
			}
			finally
			{
				if (region != null)
					region.Dispose();
			}
			return wfItemRegion;
		}

		public String GetColor()
		{
			try
			{
				return WorkflowUtils.ColorToString(linkColor);
			}
			catch (Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		/// <summary>
		/// Unhooks the link from the old destination's predecessors before attaching it to the new
		/// one. A null value leaves the link without a destination. A value that is not an Activity
		/// fails the cast.
		/// </summary>
		public void SetDestinationActivity(IActivityComIncoming value)
		{
			try
			{
				if (destinationAct != null)
					destinationAct.predLinks.Remove(this);
				destinationAct = (Activity)value;
				if (destinationAct != null)
					destinationAct.AddPredLink(this);
			}
			catch (Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		IActivityComIncoming ILinkComIncoming.GetDestinationActivity()
		{
			return this.GetDestinationActivity();
		}

		public Activity GetDestinationActivity()
		{
			try
			{
				return destinationAct;
			}
			catch (Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		/// <summary>
		/// Mirrors SetDestinationActivity, but uses the source's successor list.
		/// </summary>
		public void SetSourceActivity(IActivityComIncoming value)
		{
			try
			{
				if (sourceAct != null)
					sourceAct.succLinks.Remove(this);
				sourceAct = (Activity)value;
				if (sourceAct != null)
					sourceAct.AddSuccLink(this);
			}
			catch (Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		IActivityComIncoming ILinkComIncoming.GetSourceActivity()
		{
			return this.GetSourceActivity();
		}

		public Activity GetSourceActivity()
		{
			try
			{
				return sourceAct;
			}
			catch (Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public void SetColor(String value)
		{
			try
			{
				SetLinkColor(value, true);
			}
			catch (Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		/// <summary>
		/// A null or empty string leaves the color unchanged. Passing false skips the repaint.
		/// </summary>
		internal void SetLinkColor(String value, bool CallRepaint)
		{
			if (string.IsNullOrEmpty(value))
			{
				return;
			}

			linkColor = InternalUtils.StringToColor(value);
			if (CallRepaint)
				Repaint();
		}

		/// <summary>
		/// Returns the raw stored offsets, including the (-1,-1) unset marker.
		/// </summary>
		public IPointWrapperComIncoming GetNameXY()
		{
			try
			{
				return new PointWrapper(new Point(nameX, nameY));
			}
			catch (Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		#endregion

		/// <summary>
		/// Clips the centre-to-centre line to each activity's square edge by moving along the first
		/// or last leg half a side length. Example: source centre (100,100), sideLength 40, first
		/// target (200,130) gives dx=-100 and dy=-30. Since |dx| is larger, x=-20, p1.X becomes 120
		/// and p1.Y becomes 100-(-20/3.33)=106. Coincident points are nudged to (1,1) so the slope
		/// stays defined.
		/// </summary>
		private void Refresh()
		{
			p1 = GetSourceActivity().GetCenter();
			p2 = GetDestinationActivity().GetCenter();
			Point p = parts.Count == 0 ? p2 : parts[0];
			Point pp = parts.Count == 0 ? p1 : parts[parts.Count - 1];

			int dx = p1.X - p.X;
			int dy = p1.Y - p.Y;

			if (dx == 0 && dy == 0)
			{
				dx = 1; dy = 1;
			}

			int sx = dx > 0 ? 1 : -1;
			int sy = dy > 0 ? 1 : -1;
			if ((dy * sy) > (dx * sx))
			{
				int x = ((GetSourceActivity().sideLength / 2) * sy);
				p1.Y -= x;
				p1.X -= (int)(((float)x * (float)dx) / (float)dy);
			}
			else
			{
				int x = ((GetSourceActivity().sideLength / 2) * sx);
				p1.X -= x;
				// When dy is 0 the float quotient is infinite, so this term becomes 0 and the
				// point moves only horizontally.
				p1.Y -= (int)(x / ((float)dx / (float)dy));
			}

			dx = pp.X - p2.X;
			dy = pp.Y - p2.Y;

			if (dx == 0 && dy == 0)
			{
				dx = 1; dy = 1;
			}

			sx = dx > 0 ? 1 : -1;
			sy = dy > 0 ? 1 : -1;
			// Same clipping at the destination end, but it moves p2 back toward the last bend
			// point (or the source) by adding the offset.
			if ((dy * sy) > (dx * sx))
			{
				int x = ((GetDestinationActivity().sideLength / 2) * sy);
				p2.Y += x;
				p2.X += (int)(((float)x * (float)dx) / (float)dy);
			}
			else
			{
				int x = ((GetDestinationActivity().sideLength / 2) * sx);
				p2.X += x;
				p2.Y += (int)(x / ((float)dx / (float)dy));
			}

			int arrowSize = 12;
			double startAngle = 3.455751918948773;
			double endAngle = 2.827433388230814;
			// Direction of the last leg. Adding pi for negative dx extends Atan to the full
			// circle. Atan of an infinite quotient covers dx = 0.
			double angle = (dx < 0 ? Math.PI : 0) + Math.Atan((double)dy / dx);

			// The two wings sit arrowSize pixels from the tip at fixed angular offsets from the
			// leg direction. The arrow triangle is wing1, tip, wing2.
			PointF wing1 = p2;
			wing1.X -= (float)(arrowSize * Math.Cos(startAngle + angle));
			wing1.Y -= (float)(arrowSize * Math.Sin(startAngle + angle));

			PointF wing2 = p2;
			wing2.X -= (float)(arrowSize * Math.Cos(endAngle + angle));
			wing2.Y -= (float)(arrowSize * Math.Sin(endAngle + angle));

			if (arrow != null)
				arrow.Dispose();
			arrow = new GraphicsPath();
			PointF[] points = { wing1, p2, wing2 };
			arrow.AddPolygon(points);
		}

		/// <summary>
		/// Stored offsets are relative to the source centre. In the unset case the label sits a
		/// quarter of the way from p1 to p2 and 12 pixels lower. Example: p1 (120,106) and p2
		/// (280,186) give (160,138).
		/// </summary>
		internal override Point GetNameLocation()
		{
			Point center = this.GetSourceActivity().GetCenter();
			Point loc = new Point(center.X + nameX, center.Y + nameY);
			if (nameX == -1 && nameY == -1)
			{
				loc.X = p1.X + (p2.X - p1.X) / 4;
				loc.Y = p1.Y + (p2.Y - p1.Y) / 4 + 12;
			}
			return loc;
		}

		/// <summary>
		/// Appends the bend as the last one before the destination and does not repaint.
		/// </summary>
		internal void AddSegment(Point p)
		{
			parts.Add(p);
		}

		public void AddSegment(int x, int y)
		{
			try
			{
				AddSegment(new Point(x, y));
				Repaint();
			}
			catch (Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public void InsertSegment(int x, int y)
		{
			try
			{
				Point P = new Point(x, y);
				InsertSegment(ref P);
				Repaint();
			}
			catch (Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		/// <summary>
		/// Removes only the first bend whose 5x5 box (x-2..x+2) contains the point. The break is
		/// required because the list changed inside foreach. It repaints even when nothing matched.
		/// </summary>
		public void RemoveSegment(int x, int y)
		{
			try
			{
				Point pp = new Point(x, y);
				foreach (Point p in parts)
				{
					if ((new Rectangle(p.X - 2, p.Y - 2, 5, 5)).Contains(pp))
					{
						parts.Remove(p);
						break;
					}
				}
				Repaint();
			}
			catch (Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		/// <summary>
		/// Uses the same 5x5 box test as RemoveSegment and MousePressed.
		/// </summary>
		public bool IsSegmentClicked(int x, int y)
		{
			try
			{
				Point pp = new Point(x, y);
				foreach (Point p in parts)
				{
					if ((new Rectangle(p.X - 2, p.Y - 2, 5, 5)).Contains(pp))
					{
						return true;
					}
				}
				return false;
			}
			catch (Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		/// <summary>
		/// Stores offsets relative to the source centre without repainting.
		/// </summary>
		public void MoveName(IPointWrapperComIncoming p)
		{
			try
			{
				if (p == null)
					throw new ArgumentNullException("p");
				nameX = p.X;
				nameY = p.Y;
			}
			catch (Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public void MoveName(Point p)
		{
			try
			{
				nameX = p.X;
				nameY = p.Y;
			}
			catch (Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		#region Drawing methods

		/// <summary>
		/// Refresh must run first because the drawing below uses the freshly computed p1, p2 and
		/// arrow. Bend dots appear only while highlighted. The name reuses the same brush,
		/// recoloured, and is drawn one font height above its location.
		/// </summary>
		internal override void Paint(Graphics g, bool isHighlighted)
		{
			using (Pen linkPen = new Pen(isHighlighted ? workflow.highlightColor : linkColor))
			using (SolidBrush linkBrush = new SolidBrush(isHighlighted ? workflow.highlightColor : linkColor))
			{
				Refresh();
				Point p = p1;
				for (int i = 0; i < parts.Count; i++)
				{
					Point part_i = parts[i];
					g.DrawLine(linkPen, p, part_i);
					if (isHighlighted)
						g.FillEllipse(linkBrush, part_i.X - 2.5f, part_i.Y - 2.5f, 5, 5);
					p = part_i;
				}
				g.DrawLine(linkPen, p, p2);
				g.FillPath(linkBrush, arrow);
				if (name != null)
				{
					Point nameLocation = this.GetNameLocation();
					linkBrush.Color = nameColor;
					g.DrawString(name, nameFont, linkBrush, nameLocation.X, nameLocation.Y - nameFont.GetHeight());
				}
			}
		}

		#endregion

		#region Handle events

		/// <summary>
		/// Both checks run, so one press can arm name dragging and a bend drag together.
		/// MouseDragged then favours the name. nameDx and nameDy keep the grab offset so the label
		/// does not jump to the pointer.
		/// </summary>
		internal void MousePressed(MouseEventArgs e)
		{
			Point p = new Point(e.X, e.Y);
			// for the name
			if (ContainsName(ref p))
			{
				nameDragging = true;
				Point loc = GetNameLocation();
				nameDx = p.X - loc.X;
				nameDy = p.Y - loc.Y;
			}
			// for any segment
			foreach (Point pp in parts)
			{
				if ((new Rectangle(pp.X - 2, pp.Y - 2, 5, 5)).Contains(p))
				{
					partDragging = parts.IndexOf(pp);
					break;
				}
			}
		}

		/// <summary>
		/// With no bends the point is simply added. Otherwise each leg is tested in order (p1 to
		/// parts[0], and so on, up to the last bend to p2) with a 3-pixel band, and the point goes
		/// in before the end of the first leg that contains it. Example: with bends [A], a point on
		/// p1 to A is inserted at index 0. A point on no leg is not added.
		/// </summary>
		internal void InsertSegment(ref Point p)
		{
			if (parts.Count == 0)
			{
				parts.Add(p);
				return;
			}
			int i = parts.Count;
			Point legStart = p1;
			for (int j = 0; j <= i; j++)
			{
				Point legEnd = j < i ? parts[j] : p2;
				using (GraphicsPath path = new GraphicsPath())
				{
					AddLineToGraphicsPath(path, legStart, legEnd, 3);
					if (path.IsVisible(p))
					{
						parts.Insert(j, p);
						break;
					}
					else
						legStart = legEnd;
				}
			}
		}

		internal void MouseReleased(MouseEventArgs e)
		{
			nameDragging = false;
			partDragging = -1;
		}

		/// <summary>
		/// Name drags turn the pointer position back into an offset from the source centre. A bend
		/// drag replaces that bend with the pointer position.
		/// </summary>
		internal void MouseDragged(MouseEventArgs e)
		{
			Point p = new Point(e.X, e.Y);
			if (nameDragging)
			{
				Point center = GetSourceActivity().GetCenter();
				nameX = p.X - nameDx - center.X;
				nameY = p.Y - nameDy - center.Y;
			}
			else if (partDragging > -1)
			{
				parts[partDragging] = p;
			}
			Repaint();
		}

		#endregion

		/// <summary>
		/// Builds a Transition element. Ids, name and userdata are escaped with
		/// SecurityElement.Escape. Segment children keep route order. Userdata keys and values are
		/// cast to string.
		/// </summary>
		public override String GetXML()
		{
			try
			{
				String sOut;

				sOut = "";

				sOut += "\n<Transition";
				sOut += " id=\"" + SecurityElement.Escape(id) + "\"";
				sOut += " sourceNode=\"" + SecurityElement.Escape(sourceAct.id) + "\"";
				sOut += " destinationNode=\"" + SecurityElement.Escape(destinationAct.id) + "\"";
				sOut += " lineColor=\"" + Workflow.getColorXML(linkColor) + "\"";
				sOut += " name=\"" + SecurityElement.Escape(name) + "\"";
				sOut += " nameColor=\"" + Workflow.getColorXML(nameColor) + "\"";
				sOut += " nameFont=\"" + Workflow.getFontXML(nameFont) + "\"";
				sOut += " nameX=\"" + nameX + "\"";
				sOut += " nameY=\"" + nameY + "\"";
				sOut += ">";

				foreach (Point p in parts)
				{
					sOut += "\n\t<Segment x=\"" + p.X + "\" y=\"" + p.Y + "\"/>";
				}

				if (userdata != null && userdata.Count > 0)
				{
					IEnumerator it = userdata.Keys.GetEnumerator();
					while (it.MoveNext())
					{
						String key = (String)it.Current;
						sOut += "\n\t<userdata key=\"" + SecurityElement.Escape(key) + "\" value=\"" + SecurityElement.Escape((string)userdata[key]) + "\"/>";
					}
				}

				sOut += "\n</Transition>";

				return sOut;
			}
			catch (Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		/// <summary>
		/// Formats the bends as "x,y" pairs joined by "|", with the trailing separator removed. For
		/// example, (10,20),(30,40) gives "10,20|30,40". With no bends it returns an empty string.
		/// </summary>
		public string GetAllSegments()
		{
			try
			{
				String sOut;

				sOut = "";

				foreach (Point p in parts)
				{
					sOut += p.X + "," + p.Y + "|";
				}

				if (sOut.Length > 0)
					sOut = sOut.Substring(0, sOut.Length - 1);

				return sOut;
			}
			catch (Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}
	} // Link Class
} // Aras.Client.Controls Namespace
