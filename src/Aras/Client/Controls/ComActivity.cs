/*
 * Models a workflow step as a square node drawn on the Workflow control and reachable from COM.
 * The constructor copies the workflow's default size, colours and fonts. Most setters change one
 * attribute and then either call Repaint, which marks the item obsolete on the workflow, or
 * invalidate the whole control when the text lies outside the item's region. GetWFItemRegion gives
 * the area used for hit tests and redraws, Paint draws the box and its text, and GetXML writes the
 * same state out as a Node element. Links are held in two lists that the workflow fills through
 * AddPredLink, AddSuccLink and DeleteLink, and per-list user data is kept in nested synchronised
 * hashtables.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Windows.Forms;
using Aras.Diagnostics;
using System.Security;

namespace Aras.Client.Controls
{

    #region class Activity

    /// <summary>
    /// ClassInterfaceType.None generates no class interface, so COM clients reach this class only
    /// through IActivityComIncoming and the interfaces inherited from WFItem.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("D26A418E-C487-47df-A93B-175C3832E5E0")]
    public class Activity : WFItem, IActivityComIncoming
    {
        /// <summary>
        /// Holds a key into workflow.GifImagesSrc, not an image path. Null means no image.
        /// SetImageSrc uses the source string itself as the key.
        /// </summary>
        internal string image;

        /// <summary>
        /// Top-left corner of the square. Bounds, GetCenter and Paint read these fields, and MoveTo
        /// keeps shapeObject in step with them.
        /// </summary>
        internal int xCor;
        internal int yCor;
        /// <summary>
        /// The default of 25 is replaced in the constructor by workflow.act_SideLength.
        /// </summary>
        internal int sideLength = 25;
        /// <summary>
        /// Stays empty until SetLabel2 first runs, so before that the region adds only a 4 by 4
        /// pixel patch above the box.
        /// </summary>
        private Size label2RepaintSize = new Size();

        /// <summary>
        /// Filled by AddPredLink and AddSuccLink. GetPredLinks and GetSuccLinks wrap these lists
        /// for COM callers.
        /// </summary>
        internal List<Link> predLinks = new List<Link>();
        internal List<Link> succLinks = new List<Link>();
        private Color bgColor;

        /// <summary>
        /// Five mask slots with indexes 0 to 4. Paint places them top-left, top-right,
        /// bottom-right, bottom-left and centre, in that order.
        /// </summary>
        internal string[] masks = new string[5];
        internal string label1;
        private Color label1Color;
        internal string label2;
        private Color label2Color;
        internal Font label1Font;
        internal Font label2Font;
        /// <summary>
        /// Used by GetWFItemRegion, while Bounds is rebuilt from the coordinates on every call.
        /// MoveTo updates both.
        /// </summary>
        internal Rectangle shapeObject;

        /// <summary>
        /// Stays null until AddList or SetListUserdata runs. It maps a list id to a synchronised
        /// Hashtable of string keys and values.
        /// </summary>
        internal Hashtable lists;

        internal Activity(Workflow workflow, string name, int xCor, int yCor): base(workflow)
        {
            this.name = name;
            this.xCor = xCor;
            this.yCor = yCor;
            this.sideLength = workflow.act_SideLength;
            this.bgColor = workflow.act_bgColor;
            this.nameColor = workflow.act_nameColor;
            this.label1Color = workflow.act_label1Color;
            this.label2Color = workflow.act_label2Color;
            this.nameFont = workflow.act_nameFont;
            this.label1Font = workflow.act_label1Font;
            this.label2Font = workflow.act_label2Font;

            // When the workflow has images, a new step starts with the key "0". Paint and
            // GetImageSrc use it only if that key is registered.
            if (workflow.GifImagesSrc.Count > 0)
            {
                this.image = "0";
            }

            this.shapeObject = new Rectangle(xCor, yCor, this.sideLength, this.sideLength);
        }

        /// <summary>
        /// Rebuilt from xCor, yCor and sideLength on each call, so it reflects MoveTo at once.
        /// </summary>
        internal Rectangle Bounds
        {
            get
            {
                return new Rectangle(xCor, yCor, sideLength, sideLength);
            }
        }

        /// <summary>
        /// Returns the union of three areas: the box grown by 2 pixels on each side, the name
        /// rectangle and the label2 area above the box. For a box at (100,50) with side 25, rect
        /// becomes (98,48,29,29). The returned Region belongs to the caller, and WFItem.Contains
        /// hit-tests against it.
        /// </summary>
        internal override Region GetWFItemRegion(int prec)
        {
            Rectangle rect = this.shapeObject;
            rect.Offset(-2, -2);
            rect.Width += 4;
            rect.Height += 4;

            Region temp = null;
            Region ret = null;

            // If constructing or a Union throws, finally disposes the half-built region. On
            // success temp is moved to ret and cleared, so finally leaves it alone.
            try
            {
                temp = new Region(rect);

                Rectangle r;
                if (this.name != null)
                {
                    r = new Rectangle(this.GetNameLocation(), this.GetNameSize());
                    // GetNameLocation returns the bottom of the name slot, so moving up by the
                    // text height gives its top. For a box bottom of 75 and a name height of 15,
                    // the location y is 94 and the rectangle top is 79.
                    r.Y -= r.Height;
                    temp.Union(r);
                }

                Point corner = rect.Location;
                // This area above the box matches where Paint draws label2. label2RepaintSize is
                // set by SetLabel2 to the larger of the old and new label widths, so both the old
                // and new text fall inside it.
                r = new Rectangle(new Point(corner.X + rect.Width / 2 - this.label2RepaintSize.Width / 2, rect.Location.Y - this.label2RepaintSize.Height), this.label2RepaintSize);
                // Pads the label2 area by 4 pixels in width and height, matching the padding of
                // the box.
                r.Width += 4;
                r.Height += 4;
                temp.Union(r);

                ret = temp;
                temp = null;
            }

            finally
            {
                if (temp != null)
                {
                    temp.Dispose();
                }
            }

            return ret;
        }


        /// <summary>
        /// Returns true so COM callers can tell steps apart from other WFItem kinds, whose base
        /// version returns false.
        /// </summary>
        public override bool IsNode()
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
        /// Centres the name horizontally on the box. The y value sits 4 pixels plus one text height
        /// below the bottom edge. Callers subtract the height to get the top of the text.
        /// </summary>
        internal override Point GetNameLocation()
        {
            Rectangle r = this.Bounds;

            Size s = this.GetNameSize();
            const int offset = 4;
            int baselineOffset = offset + s.Height;


            int x = r.X + r.Width / 2 - s.Width / 2;
            int y = r.Y + r.Height + baselineOffset;
            return new Point(x, y);

        }

        /// <summary>
        /// Divides in floating point and then truncates. For x 100 and side 25 the centre x is 112.
        /// </summary>
        internal Point GetCenter()
        {
            return new Point((int)(this.xCor + this.sideLength / 2.0), (int)(this.yCor + this.sideLength / 2.0));
        }

        /// <summary>
        /// Point is a struct, so the wrapper holds a snapshot. A later MoveTo does not change a
        /// wrapper that was already returned.
        /// </summary>
        public IPointWrapperComIncoming GetXY()
        {
            try
            {
                return new PointWrapper(new Point(xCor, yCor));
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Turns an empty string into null, so GetXML omits the img attribute and Paint draws no
        /// image.
        /// </summary>
        internal void SetImageId(string value)
        {
            this.image = string.IsNullOrEmpty(value) ? null : value;
            this.Repaint();
        }

        public string GetImageId()
        {
            try
            {
                return image;
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Registers the value as both key and source when it is absent or mapped to null, then
        /// makes it this step's image key.
        /// </summary>
        public void SetImageSrc(string value)
        {
            try
            {
                if (!workflow.GifImagesSrc.ContainsKey(value) || workflow.GifImagesSrc[value] == null)
                {
                    workflow.addImage(value, value);
                }
                this.image = value;
                this.Repaint();

            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        public string GetImageSrc()
        {
            try
            {
                // A step whose image key is not registered (none, or the "0" a new step gets) has no source.
                string src;
                return this.image != null && this.workflow.GifImagesSrc.TryGetValue(this.image, out src) ? src : null;
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        public void SetLabel1(string value)
        {
            try
            {
                this.label1 = value;
                // Label1 lies below the name, outside the item's region, so the whole control is redrawn.
                workflow.Invalidate();
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        public string GetLabel1()
        {
            try
            {
                return label1;
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        public void SetLabel2(string value)
        {
            try
            {
                // The old width is kept so the region covers the previous, possibly wider, label.
                // On the first call label2 is still null.
                int w1 = TextRenderer.MeasureText(label2, label2Font).Width;
                int w2 = TextRenderer.MeasureText(value, label2Font).Width;
                // Height comes from label2Font.GetHeight, truncated. If the old label is 30 pixels
                // wide and the new one 70, the size becomes 70 wide.
                this.label2RepaintSize = new Size(Math.Max(w1, w2), (int)label2Font.GetHeight());
                this.label2 = value;

                // Label2 is drawn outside the item's region until the region is next built, so the
                // whole control is redrawn.
                workflow.Invalidate();
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        public string GetLabel2()
        {
            try
            {
                return label2;
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        public IListOfLinksWrapperComIncoming GetPredLinks()
        {
            try
            {
                return new ListOfLinksWrapper(this.predLinks);
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        public IListOfLinksWrapperComIncoming GetSuccLinks()
        {
            try
            {
                return new ListOfLinksWrapper(this.succLinks);
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// A null or empty colour string is ignored and the old colour stays. With CallRepaint
        /// false the caller must trigger the repaint itself.
        /// </summary>
        internal void SetLabel1Color(string value, bool CallRepaint)
        {
            if (String.IsNullOrEmpty(value))
            {
                return;
            }

            this.label1Color = InternalUtils.StringToColor(value);
            if (CallRepaint)
            {
                this.Repaint();
            }
        }

        internal void SetLabel2Color(string value, bool CallRepaint)
        {
            if (String.IsNullOrEmpty(value))
            {
                return;
            }

            this.label2Color = InternalUtils.StringToColor(value);
            if (CallRepaint)
            {
                this.Repaint();
            }
        }

        /// <summary>
        /// Font strings are decoded by Workflow.JavaAWTFontDecode. Null or empty input leaves the
        /// current font in place.
        /// </summary>
        internal void SetLabel1Font(string value, bool CallRepaint)
        {
            if (String.IsNullOrEmpty(value))
            {
                return;
            }

            this.label1Font = Workflow.JavaAWTFontDecode(value);
            if (CallRepaint)
            {
                this.Repaint();
            }
        }

        internal void SetLabel2Font(string value, bool CallRepaint)
        {
            if (String.IsNullOrEmpty(value))
            {
                return;
            }

            this.label2Font = Workflow.JavaAWTFontDecode(value);
            if (CallRepaint)
            {
                this.Repaint();
            }
        }

        internal void AddPredLink(Link predLink)
        {
            this.predLinks.Add(predLink);
        }

        internal void AddSuccLink(Link succLink)
        {
            this.succLinks.Add(succLink);
        }

        /// <summary>
        /// Checks predLinks first and removes the first match from one list only. A link held in
        /// both lists therefore needs two calls to leave both.
        /// </summary>
        internal void DeleteLink(Link link)
        {
            if (this.predLinks.Contains(link))
            {
                this.predLinks.Remove(link);
            }
            else if (this.succLinks.Contains(link))
            {
                this.succLinks.Remove(link);
            }
        }

        public virtual string GetBgColor()
        {
            try
            {
                return WorkflowUtils.ColorToString(bgColor);
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// An index outside 0 to 4 returns null instead of throwing.
        /// </summary>
        public virtual string GetMask(int idx)
        {
            try
            {
                if (idx < 0 || idx >= masks.Length)
                {
                    return null;
                }

                return masks[idx];
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Updates the position but does not call Repaint, so the caller must redraw the control
        /// afterwards.
        /// </summary>
        public void MoveTo(int xCoordinate, int yCoordinate)
        {
            try
            {
                this.xCor = xCoordinate;
                this.yCor = yCoordinate;

                this.shapeObject.X = xCoordinate;
                this.shapeObject.Y = yCoordinate;


            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// The inner catch swallows any error from StringToColor. An unparsable colour then keeps
        /// the old colour and skips the repaint.
        /// </summary>
        public void SetBgColor(string s)
        {
            try
            {
                if (!String.IsNullOrEmpty(s))
                {
                    try
                    {
                        bgColor = InternalUtils.StringToColor(s);
                        this.Repaint();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Out-of-range indexes are ignored. A non-empty img that is not yet registered is added as
        /// its own source. Null or empty img is stored as given; it clears the slot for Paint and
        /// is skipped by GetXML.
        /// </summary>
        public void SetMask(int idx, string img)
        {
            try
            {
                if (idx < 0 || idx >= masks.Length)
                {
                    return;
                }

                if (!String.IsNullOrEmpty(img) && !workflow.GifImagesSrc.ContainsKey(img))
                {
                    workflow.addImage(img, img);
                }
                masks[idx] = img;
                this.Repaint();
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Null listId or key is ignored. The outer table and the list are created on demand,
        /// unlike GetListUserdata. A null value removes the key instead of storing null.
        /// </summary>
        public void SetListUserdata(string listId, string key, string value)
        {
            try
            {
                if (listId == null || key == null)
                {
                    return;
                }

                if (this.lists == null)
                {
                    this.lists = Hashtable.Synchronized(new Hashtable());
                }

                Hashtable scope = (Hashtable)this.lists[listId];

                if (scope == null)
                {
                    this.lists[listId] = scope = Hashtable.Synchronized(new Hashtable());
                }

                if (value == null)
                {
                    scope.Remove(key);
                }
                else
                {
                    scope[key] = value;
                }
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Returns null when there are no lists, the list is absent or the key is absent. A null
        /// listId or key makes the Hashtable indexer throw, and the error is reported and rethrown.
        /// </summary>
        public string GetListUserdata(string listId, string key)
        {
            try
            {
                if (this.lists == null)
                {
                    return null;
                }

                Hashtable scope = (Hashtable)this.lists[listId];

                if (scope == null)
                {
                    return null;
                }

                return (string)scope[key];
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// An existing list is left as it is, so its entries survive a repeated AddList.
        /// </summary>
        public void AddList(string listId)
        {
            try
            {
                if (this.lists == null)
                {
                    this.lists = Hashtable.Synchronized(new Hashtable());
                }

                if (this.lists[listId] == null)
                {
                    this.lists[listId] = Hashtable.Synchronized(new Hashtable());
                }
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Drops the list together with all of its entries. An unknown id changes nothing.
        /// </summary>
        public void RemoveList(string listId)
        {
            try
            {
                if (this.lists != null)
                {
                    this.lists.Remove(listId);
                }
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Draws in layers: the background fill, the centred image, the highlight handles, one mask
        /// badge, then the name, label1 and label2. Later layers cover earlier ones.
        /// </summary>
        internal override void Paint(Graphics g, bool isHighlighted)
        {
            using (SolidBrush br = new SolidBrush(bgColor))
            {
                Rectangle shapeObjectActual = this.Bounds;

                g.FillRectangle(br, shapeObjectActual);
                Image picture = null;

                if (!String.IsNullOrEmpty(this.image) && workflow.GifImagesSrc.ContainsKey(this.image))
                {
                    picture = workflow.GetImage(workflow.GifImagesSrc[this.image]);

                    if (picture != null)
                    {
                        // A positive cx or cy means the image is larger than the box and its
                        // centre is cropped. A negative value means the whole image is drawn and
                        // shifted inward. Example with side 25 and a 35×15 image: cx is 5 and cy
                        // is -5, srcRect is (5,0,25,15), and the image is drawn at (xCor, yCor+5).
                        float cx = (picture.Width - this.sideLength) / 2f;
                        float cy = (picture.Height - this.sideLength) / 2f;

                        RectangleF srcRect = new RectangleF(cx < 0 ? 0 : cx, 
                                                        cy < 0 ? 0 : cy, 
                                                        cx < 0 ? picture.Width : sideLength, 
                                                        cy < 0 ? picture.Height : sideLength);

                        g.DrawImage(picture, 
                                xCor + (cx < 0 ? -cx : 0), 
                                yCor + (cy < 0 ? -cy : 0), 
                                srcRect, 
                                GraphicsUnit.Pixel);
                    }
                }

                using (Pen pen = new Pen(Color.Black))
                {
                    // Highlighting draws four 3 by 3 pixel squares, one on each corner of the box,
                    // each offset by 2 pixels.
                    if (isHighlighted)
                    {
                        pen.Color = this.workflow.highlightColor;
                        g.DrawRectangle(pen, shapeObjectActual.X - 2, shapeObjectActual.Y - 2, 3, 3);
                        g.DrawRectangle(pen, shapeObjectActual.X - 2, shapeObjectActual.Y - 2 + shapeObjectActual.Height, 3, 3);
                        g.DrawRectangle(pen, shapeObjectActual.X + shapeObjectActual.Width - 2, shapeObjectActual.Y - 2, 3, 3);
                        g.DrawRectangle(pen, shapeObjectActual.X + shapeObjectActual.Width - 2, shapeObjectActual.Y - 2 + shapeObjectActual.Height, 3, 3);
                    }
                }


                // Masks are taken in order 0 to 4. Each later mask that is present replaces picture and
                // its position, so only the last one found is drawn.
                picture = null;
                {
                    // The -1 start values are used only if picture stays null, and in that case
                    // nothing is drawn.
                    int cx = -1;
                    {
                        int cy = -1;
                        if (masks[0] != null 
                            && workflow.GifImagesSrc.ContainsKey(masks[0]))
                        {
                            // Mask 0 sits at the top-left, so its position needs no image size and
                            // no check on the loaded picture.
                            picture = workflow.GetImage(workflow.GifImagesSrc[masks[0]]);
                            cx = shapeObjectActual.X;
                            cy = shapeObjectActual.Y;
                        }

                        if (masks[1] != null 
                            && workflow.GifImagesSrc.ContainsKey(masks[1]))
                        {
                            picture = workflow.GetImage(workflow.GifImagesSrc[masks[1]]);
                            // When a later mask's image does not load, picture becomes null and cx/cy
                            // keep the last position. No badge is drawn in that case.
                            if (picture != null && picture.Width > -1)
                            {
                                cx = shapeObjectActual.X + shapeObjectActual.Width - picture.Width;
                                cy = shapeObjectActual.Y;
                            }
                        }
                        if (masks[2] != null 
                            && workflow.GifImagesSrc.ContainsKey(masks[2]))
                        {
                            picture = workflow.GetImage(workflow.GifImagesSrc[masks[2]]);
                            if (picture != null && picture.Width > -1 && picture.Height > -1)
                            {

                                cx = shapeObjectActual.X + shapeObjectActual.Width - picture.Width;
                                cy = shapeObjectActual.Y + shapeObjectActual.Height - picture.Height;
                            }
                        }
                        if (masks[3] != null 
                            && workflow.GifImagesSrc.ContainsKey(masks[3]))
                        {
                            picture = workflow.GetImage(workflow.GifImagesSrc[masks[3]]);
                            if (picture != null && picture.Height > -1)
                            {
                                cx = shapeObjectActual.X;
                                cy = shapeObjectActual.Y + shapeObjectActual.Height - picture.Height;
                            }
                        }
                        if (masks[4] != null 
                            && workflow.GifImagesSrc.ContainsKey(masks[4]))
                        {
                            picture = workflow.GetImage(workflow.GifImagesSrc[masks[4]]);
                            if (picture != null && picture.Height > -1 && picture.Width > -1)
                            {
                                cx = shapeObjectActual.X + (shapeObjectActual.Width - picture.Width) / 2;
                                cy = shapeObjectActual.Y + (shapeObjectActual.Height - picture.Height) / 2;
                            }
                        }

                        if (picture != null)
                        {
                            g.DrawImage(picture, cx, cy);
                        }
                        {
                            // Text slots stack downward from the box bottom with a 2 pixel gap.
                            // For a bottom of 75 and a 15 pixel name font, the name is drawn at y
                            // 77 and label1 at y 94.
                            int gap = 2;
                            {
                                int slotTop = 0;
                                slotTop += gap;
                                {
                                    // The name slot is reserved even when name is null, so label1
                                    // keeps the same position with or without a name.
                                    int slotHeight = (int)nameFont.GetHeight();
                                    int w, x, y, w1, x1, y1, w2, x2, y2;
                                    if (name != null)
                                    {
                                        w = TextRenderer.MeasureText(name, nameFont).Width;
                                        x = shapeObjectActual.X + (shapeObjectActual.Width - w) / 2;
                                        y = shapeObjectActual.Bottom + slotTop;
                                        // A single brush is reused, and its colour is switched
                                        // before each piece of text.
                                        br.Color = this.nameColor;
                                        g.DrawString(name, nameFont, br, x, y);
                                    }
                                    slotTop += slotHeight;
                                    slotTop += gap;
                                    slotHeight = (int)label1Font.GetHeight();
                                    {
                                        {
                                            {
                                                if (!String.IsNullOrEmpty(label1))
                                                {
                                                    // The width is measured with nameFont but the text
                                                    // is drawn with label1Font, so centring is exact only
                                                    // when the two fonts match.
                                                    w1 = TextRenderer.MeasureText(label1, nameFont).Width;
                                                    x1 = shapeObjectActual.X + (shapeObjectActual.Width - w1) / 2;
                                                    y1 = shapeObjectActual.Bottom + slotTop;
                                                    br.Color = this.label1Color;
                                                    g.DrawString(this.label1, this.label1Font, br, x1, y1);
                                                }
                                                // slotHeight is reused here to place label2 one
                                                // label2Font line above the box.
                                                slotHeight = (int)this.label2Font.GetHeight();
                                                {
                                                    {
                                                        {
                                                            if (!String.IsNullOrEmpty(label2))
                                                            {
                                                                w2 = TextRenderer.MeasureText(label2, nameFont).Width;
                                                                x2 = shapeObjectActual.X + (shapeObjectActual.Width - w2) / 2;
                                                                // Label2 is drawn above the box, one label2Font line
                                                                // above its top edge, not below it.
                                                                y2 = shapeObjectActual.Y - slotHeight;
                                                                br.Color = this.label2Color;
                                                                g.DrawString(this.label2, this.label2Font, br, x2, y2);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Text values are escaped, so quotes or '&lt;' in names, labels or userdata load back.
        /// </summary>
        public override string GetXML()
        {
            // Writes id, name, x and y, the optional img, both colours, the non-empty masks as
            // mask0 to mask4 and nameFont. Label attributes follow only for non-null labels, then
            // userdata children and list elements with nested userdata. Hashtable enumeration
            // order is not defined, so child order can vary between calls.
            try
            {
                string retVal = "";
                retVal += "<Node";
                // SecurityElement.Escape returns null for null input, and concatenation turns that
                // into an empty attribute value.
                retVal += " id=\"" + SecurityElement.Escape(this.id) + "\"";
                retVal += " name=\"" + SecurityElement.Escape(this.name) + "\"";
                retVal += " x=\"" + this.xCor + "\"";
                retVal += " y=\"" + this.yCor + "\"";
                if (image != null)
                {
                    retVal += " img=\"" + SecurityElement.Escape(image) + "\"";
                }

                // Colours and fonts are formatted by Workflow.getColorXML and getFontXML and are
                // not escaped here.
                retVal += " nameColor=\"" + Workflow.getColorXML(this.nameColor) +"\"";
                retVal += " bgColor=\"" + Workflow.getColorXML(this.bgColor) + "\"";
                for (int i = 0; i < masks.Length; i++)
                    if (!String.IsNullOrEmpty(masks[i]))
                        retVal += " mask" + i + "=\"" + SecurityElement.Escape(masks[i]) + "\"";
                retVal += " nameFont=\"" + Workflow.getFontXML(this.nameFont) + "\"";

                // The check is against null, not empty, so an empty label1 still writes its text,
                // colour and font.
                if (label1 != null)
                {
                    retVal += " label1=\"" + SecurityElement.Escape(this.label1) + "\"";
                    retVal += " label1Color=\"" + Workflow.getColorXML(this.label1Color) + "\"";
                    retVal += " label1Font=\"" + Workflow.getFontXML(this.label1Font) + "\"";
                }

                if (label2 != null)
                {
                    retVal += " label2=\"" + SecurityElement.Escape(this.label2) + "\"";
                    retVal += " label2Color=\"" + Workflow.getColorXML(this.label2Color) + "\"";
                    retVal += " label2Font=\"" + Workflow.getFontXML(this.label2Font) + "\"";
                }

                retVal += ">";

                if (userdata != null)
                {
                    IEnumerator userdataKeys = userdata.Keys.GetEnumerator();

                    while (userdataKeys.MoveNext())
                    {
                        string key = (string)userdataKeys.Current;
                        // The cast to string holds because SetUserdata stores only string values.
                        retVal += "\n\t<userdata key=\"" + SecurityElement.Escape(key) + "\" value=\"" + SecurityElement.Escape((string)userdata[key]) + "\"/>";
                    }
                }

                if (lists != null && lists.Count != 0)
                {
                    IEnumerator listKeys = this.lists.Keys.GetEnumerator();

                    while (listKeys.MoveNext())
                    {
                        string listId = (string)listKeys.Current;
                        retVal += "\n\t<list id=\"" + SecurityElement.Escape(listId) + "\">";
                        Hashtable scope = (Hashtable)this.lists[listId];
                        IEnumerator scopeKeys = scope.Keys.GetEnumerator();

                        while (scopeKeys.MoveNext())
                        {
                            string key = (string)scopeKeys.Current;
                            retVal += "\n\t\t<userdata key=\"" + SecurityElement.Escape(key) + "\" value=\"" + SecurityElement.Escape((string)scope[key]) + "\"/>";
                        }

                        retVal += "\n\t</list>";
                    }
                }

                retVal += "\n</Node>";

                return retVal;
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }
    }

    #endregion
}
