/*
 * Implements a scrollable diagram surface that holds workflow steps (Activity) and transitions
 * (Link) in one shared list, paints them, and turns mouse gestures into selecting, dragging and
 * drawing new transitions. Item geometry is stored in diagram coordinates, and every mouse handler
 * subtracts AutoScrollPosition before hit-testing, while painting and invalidation add it back.
 * Diagrams are loaded from a Process XML document by ParseXml, which creates steps before
 * transitions so that each transition can find both of its ends. GetXML writes the same attribute
 * names back out. Menu clicks, drops, double clicks and name edits are passed on to the owning
 * WorkflowContainer.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Xml;
using System.Diagnostics;
using System.Collections.Generic;
using System.Globalization;
using Aras.Client;
using System.Security;

namespace Aras.Client.Controls {
    public class Workflow : UserControl
    {
        #region Fields
        /// <summary>
        /// Default step side length in pixels. ParseProcess overwrites it from nodeSize, and GetXML
        /// writes it back under the same name.
        /// </summary>
        internal int act_SideLength=25;
        internal Color act_bgColor=Color.White;
        internal Color act_nameColor=Color.Blue;
        internal Color act_label1Color=Color.Gray;
        internal Color act_label2Color=Color.Gray;
        /// <summary>
        /// In the constructor, the label fonts and the transition font are set to this same Font
        /// instance until ParseProcess decodes separate ones.
        /// </summary>
        internal Font  act_nameFont = new Font("Arial", 9, FontStyle.Regular);
        internal Font act_label1Font;
        internal Font act_label2Font;
        internal Color link_nameColor=Color.Black;
        internal Color link_linkColor=Color.FromArgb(157,157,161);
        internal Font link_nameFont;
        internal Color highlightColor=Color.Red;
        internal Point PopupLocation=Point.Empty;
        /// <summary>
        /// Maps image id to source path. addImage fills it, and GetXML writes each pair back as an
        /// img element.
        /// </summary>
        internal Dictionary<string, string> GifImagesSrc = new Dictionary<string,string>();
        internal bool popup_enabled=true;
        /// <summary>
        /// Holds steps and transitions in insertion order. That order is both the paint order and
        /// the hit-test order, and the constructor replaces this initial list.
        /// </summary>
        internal ArrayList itemsArray = ArrayList.Synchronized(new ArrayList(10));
        internal WorkflowContainer container;
        internal event WorkflowOnClickHandler WorkflowOnClick;
        internal delegate Uri GetBaseUriFunction();

		/// <summary>
		/// Values for workbenchMode. In LINK_MODE, the next mouse press on another step completes a
		/// transition from the highlighted step.
		/// </summary>
		internal const int ACTIVITY_MODE=0;
		internal const int LINK_MODE=1;
		internal const int NEUTRAL_MODE=-1;

		internal TextBox nameTextBox;
		internal ComboBox nameComboBox;
		internal WFItem editItem;
		/// <summary>
		/// Starts neutral. Completing or abandoning a transition in OnMouseDown resets it, and
		/// DeleteItem resets it too.
		/// </summary>
		internal int workbenchMode=NEUTRAL_MODE;
		/// <summary>
		/// True while the rubber-band line from the highlighted step to movingPoint should be
		/// painted. OnMouseDown and OnMouseUp clear it.
		/// </summary>
		internal bool movingline=false;
		/// <summary>
		/// Id given to the next transition created by mouse. It is set back to null once that
		/// transition is built.
		/// </summary>
		internal string newLinkId=null;
		internal ContextMenuStrip popupMenu=null;
		/// <summary>
		/// The single selected item, or null. OnPaint compares every item against it to decide
		/// highlighting.
		/// </summary>
		internal WFItem HighlightedItemVar=null;
		private Point movingPoint=Point.Empty;
		internal GetBaseUriFunction GetBaseUri;
		
		/// <summary>
		/// OnMouseDown records these so that OnDoubleClick acts only when the last press was the
		/// left button, and at that press's diagram position.
		/// </summary>
		private bool LeftButtonWasClickedLast = false;
		private Point LeftButtonWasClickedAt = Point.Empty;
		private bool MouseIsDragged = false;
		/// <summary>
		/// Offset from the step's corner to the press point, kept so that a dragged step keeps its
		/// grip point under the cursor instead of jumping.
		/// </summary>
		private int MouseDown_Activity_Dx;
		private int MouseDown_Activity_Dy;
		/// <summary>
		/// Last diagram position seen by OnMouseMove, used to ignore move events that do not change
		/// the position.
		/// </summary>
		private int MouseMove_X=0;
		private int MouseMove_Y=0;
        #endregion

        #region Constructor

        /// <summary>
        /// Adds a hidden text box and combo box as child controls to serve as in-place name
        /// editors; Return and Escape in either one end the edit through nameEditor_KeyDown. The
        /// three paint styles together make OnPaint draw the whole control itself into an
        /// off-screen buffer before it is shown, which avoids flicker while dragging.
        /// </summary>
        internal Workflow(WorkflowContainer container)
        {
            this.container = container;
            itemsArray = ArrayList.Synchronized(new ArrayList(10));
			this.AutoScroll = true;
			this.BackColor = Color.White;

			nameTextBox = new TextBox();
			this.Controls.Add(nameTextBox);
			nameTextBox.BringToFront();
			nameTextBox.Visible=false;
            nameTextBox.KeyDown += nameEditor_KeyDown;
            nameComboBox=new ComboBox();
			nameComboBox.DropDownStyle=ComboBoxStyle.DropDown;
			this.Controls.Add(nameComboBox);
            nameTextBox.BringToFront();
			nameComboBox.Visible=false;
			nameComboBox.KeyDown+=new KeyEventHandler(nameEditor_KeyDown);
			act_label1Font = act_nameFont;
			act_label2Font = act_nameFont;
			link_nameFont = act_nameFont;

            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
		}
        #endregion

        #region Methods

		/// <summary>
		/// Parses a Name-style-size string of the form getFontXML writes. For example,
		/// "Arial-bold-12" gives Arial, 12, Bold; "Arial-10" gives Arial, 10, Regular; and a string
		/// with no dash gives that name at size 12, Regular.
		/// </summary>
		internal static Font JavaAWTFontDecode(string FontStr) {
			
			string FontName = FontStr;
			
			int GraphicsFontSize = 12;
			FontStyle GraphicsFontStyle = FontStyle.Regular;
			// With no dash at all, the whole string is taken as the font name and the defaults
			// stay.
			int pos=FontStr.IndexOf('-');
			if(pos >= 0) {
				FontName = FontStr.Substring(0,pos);
				FontStr = FontStr.Substring(pos+1);
				pos=FontStr.IndexOf('-');
				if(pos >= 0) {
					// A style word other than bold, italic or bolditalic (for example "plain")
					// leaves Regular. "bolditalic-" does not match "bold-", because its fifth
					// character is "i", not "-".
					if(FontStr.StartsWith("bold-",StringComparison.OrdinalIgnoreCase))
						GraphicsFontStyle = FontStyle.Bold;
					else if(FontStr.StartsWith("italic-", StringComparison.OrdinalIgnoreCase))
						GraphicsFontStyle = FontStyle.Italic;
					else if(FontStr.StartsWith("bolditalic-",StringComparison.OrdinalIgnoreCase)) {
						GraphicsFontStyle = FontStyle.Bold | FontStyle.Italic;
					}
					FontStr = FontStr.Substring(pos+1);
				}
				// A size that is not a whole number is ignored and the default 12 is kept.
				try {
					GraphicsFontSize 
						= Convert.ToInt32(FontStr, CultureInfo.InvariantCulture);
				} catch(Exception) {}
			}
			return new Font(FontName, GraphicsFontSize, GraphicsFontStyle);
		}
		
		// Mark an Item in need of repainting.
		internal void MarkObsolete (WFItem wfi){ 
			// Update scroll bars.
			SetAutoScrollMinSize();
			InvalidateItem(wfi);
		}

		// Item regions are in diagram coordinates; the scroll offset moves them to where the item is shown.
		private void InvalidateItem(WFItem wfi) {
			Region region = wfi.GetWFItemRegion(5);
			region.Translate(AutoScrollPosition.X, AutoScrollPosition.Y);
			base.Invalidate(region);
		}

		internal Activity GetSelectedNode(){
			if(HighlightedItemVar is Activity)
				return (Activity)HighlightedItemVar;
			else
				return null;
		}
		internal Link GetSelectedTransition(){
			if(HighlightedItemVar is Link)
				return (Link)HighlightedItemVar;
			else
				return null;
		}
		internal WFItem getHighlightedItem() {
			return HighlightedItemVar;
		}

		internal void SetWorkbenchMode(int value) {
			workbenchMode = value;
		}

		/// <summary>
		/// Builds the markup by string concatenation, escaping the text values (menu labels, image
		/// ids and paths). Attribute names match the ones ParseProcess
		/// reads, so a file can be saved and loaded again.
		/// </summary>
		internal String GetXML() {
			String toReturn = "";
			toReturn += "<Process";
			toReturn +=" nodeSize=\""+act_SideLength+"\"";
			
			toReturn +=" nodeBgColor=\""+getColorXML(act_bgColor)+"\"";
			toReturn +=" nodeNameColor=\""+getColorXML(act_nameColor)+"\"";
			toReturn +=" nodeLabel1Color=\""+getColorXML(act_label1Color)+"\"";
			toReturn +=" nodeLabel2Color=\""+getColorXML(act_label2Color)+"\"";
			
			toReturn +=" nodeNameFont=\""+getFontXML(act_nameFont)+"\"";
			toReturn +=" nodeLabel1Font=\""+getFontXML(act_label1Font)+"\"";
			toReturn +=" nodeLabel2Font=\""+getFontXML(act_label2Font)+"\"";

			toReturn +=" transitionLineColor=\""+getColorXML(link_linkColor)+"\"";
			toReturn +=" transitionNameColor=\""+getColorXML(link_nameColor)+"\"";
			toReturn +=" transitionNameFont=\""+getFontXML(link_nameFont)+"\"";
			toReturn += ">\n";
			// Image registrations come first, then the menu, then the items. ParseProcess does not
			// rely on this order, because it selects each element kind separately.
			foreach(KeyValuePair<string, string> pair in GifImagesSrc)
				toReturn += "\n<img id=\"" + SecurityElement.Escape(pair.Key) + "\" src=\"" + SecurityElement.Escape(pair.Value) + "\"/>";			
			if(popupMenu!= null) {
				if(popupMenu is WFPopupMenu)
					toReturn += "\n<Menu default=\"yes\"/>";
				else {
					toReturn += "\n\n<Menu>";
					for( int i=0;i<popupMenu.Items.Count;i++) {
						String s = popupMenu.Items[i].Text;
						// A menu item whose text is "-" is written as a Separator. ParseMenu turns
						// both Separator elements and empty-label MenuItem elements back into
						// separators.
						if(s != null && s.Equals("-")) {
							toReturn += "\n\t<Separator/>";
						} else {
							toReturn += "\n\t<MenuItem label=\"" + SecurityElement.Escape(s) + "\"/>";
						}
					}
					toReturn += "\n</Menu>\n";
				}
			}
			
			// Only Activity and Link entries are written, in list order. Any other WFItem in the
			// list is left out of the markup.
			for(int i=0;i<itemsArray.Count;i++) {
				Activity activity = (itemsArray[i] as Activity);
				if (activity != null)
					toReturn += "\n"+ activity.GetXML();
				else {
					Link link = (itemsArray[i] as Link);
					if (link != null)
						toReturn += "\n" + link.GetXML();
				}
			}
			toReturn +="\n\n</Process>\n";
			return toReturn;
		}

		public IWFItemComIncoming HighlightedItem {
			get{return HighlightedItemVar;}
		}

		/// <summary>
		/// A string starting with "http" (in any letter case) is loaded as a URL, and anything else
		/// is parsed as markup. A null argument leaves the document empty, so ParseProcess finds no
		/// Process element and changes nothing. Items are added to the current list, which is not
		/// cleared first.
		/// </summary>
		internal void ParseXml(string XmlOrUrl){
			XmlDocument XDoc=Aras.Net.WindowsAuthenticationHelper.CreateXmlDocument();
			if(XmlOrUrl!=null){
				if(XmlOrUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase)){
					XDoc.Load(XmlOrUrl);
				}else{
					XDoc.LoadXml(XmlOrUrl);
				}
			}
			ParseProcess(XDoc);
		}
		/// <summary>
		/// Process-level attributes are applied only when they are present and non-empty, so
		/// missing ones keep the current defaults. After that come the first Menu element, the
		/// images, then all Node elements and finally all Transition elements.
		/// </summary>
		private void ParseProcess(XmlDocument XDoc){
			XmlElement ProcessNd=(XmlElement)XDoc.SelectSingleNode("/Process");
			if(ProcessNd==null){return;}
			string Attr;
			Attr=ProcessNd.GetAttribute("nodeSize");
			if(!string.IsNullOrEmpty(Attr)){
				// Unlike the node coordinates, this value is parsed without a catch, so text that
				// is not a number throws out of ParseProcess before any items are read.
				act_SideLength=int.Parse(Attr,CultureInfo.InvariantCulture);
			}
			Attr=ProcessNd.GetAttribute("nodeBgColor");
			if(!string.IsNullOrEmpty(Attr)){
				act_bgColor=InternalUtils.StringToColor(Attr);
			}
			Attr=ProcessNd.GetAttribute("nodeNameColor");
			if(!string.IsNullOrEmpty(Attr)){
				act_nameColor=InternalUtils.StringToColor(Attr);
			}
			Attr=ProcessNd.GetAttribute("nodeLabel1Color");
			if(!string.IsNullOrEmpty(Attr)){
				act_label1Color=InternalUtils.StringToColor(Attr);
			}
			Attr=ProcessNd.GetAttribute("nodeLabel2Color");
			if(!string.IsNullOrEmpty(Attr)){
				act_label2Color=InternalUtils.StringToColor(Attr);
			}
			Attr=ProcessNd.GetAttribute("nodeNameFont");
			if(!string.IsNullOrEmpty(Attr)){
				act_nameFont=JavaAWTFontDecode(Attr);
			}
			Attr=ProcessNd.GetAttribute("nodeLabel1Font");
			if(!string.IsNullOrEmpty(Attr)){
				act_label1Font=JavaAWTFontDecode(Attr);
			}
			Attr=ProcessNd.GetAttribute("nodeLabel2Font");
			if(!string.IsNullOrEmpty(Attr)){
				act_label2Font=JavaAWTFontDecode(Attr);
			}
			Attr=ProcessNd.GetAttribute("transitionLineColor");
			if(!string.IsNullOrEmpty(Attr)){
				link_linkColor=InternalUtils.StringToColor(Attr);
			}
			Attr=ProcessNd.GetAttribute("transitionNameColor");
			if(!string.IsNullOrEmpty(Attr)){
				link_nameColor=InternalUtils.StringToColor(Attr);
			}
			Attr=ProcessNd.GetAttribute("transitionNameFont");
			if(!string.IsNullOrEmpty(Attr)){
				link_nameFont=JavaAWTFontDecode(Attr);
			}

			XmlNode MenuNd=ProcessNd.SelectSingleNode("Menu");
			if(MenuNd!=null){
				ParseMenu((XmlElement)MenuNd);
			}

			foreach(XmlNode N in ProcessNd.SelectNodes("img")){
				ParseImg((XmlElement)N);
			}

			// Nodes must exist before transitions are parsed, because addLink looks up both end
			// steps by id and drops the transition if either one is missing.
			foreach(XmlNode N in  ProcessNd.SelectNodes("Node")){
				ParseNode((XmlElement)N);
			}

			foreach(XmlNode N in  ProcessNd.SelectNodes("Transition")){
				ParseTransition((XmlElement)N);
			}
		}
		/// <summary>
		/// Builds either the default WFPopupMenu or a custom ContextMenuStrip from the MenuItem and
		/// Separator children. Other child elements are ignored.
		/// </summary>
		private void ParseMenu(XmlElement MenuNd){
			bool useDefault=(MenuNd.GetAttribute("default")=="yes");
			AddPopupMenu(useDefault);
			if(useDefault){return;}
			XmlElement EL;
			string label;
			foreach(XmlNode N in  MenuNd.SelectNodes("*")){
				EL=(XmlElement)N;
				if(EL.LocalName=="MenuItem"){
					label=EL.GetAttribute("label");
					if(string.IsNullOrEmpty(label)){
						popupMenu.Items.Add(new ToolStripSeparator());
					}else{
						// The item's Name is set to its label, so MenuItem_Click forwards the
						// label to the container.
						popupMenu.Items.Add(label, null, MenuItem_Click).Name=label;
					}
				}else if(EL.LocalName=="Separator"){
					popupMenu.Items.Add(new ToolStripSeparator());
				}
			}
		}
		private void ParseImg(XmlElement ImgEl){
			String Id=ImgEl.GetAttribute("id");
			String Src=ImgEl.GetAttribute("src");
			addImage(Id,Src);
		}
		/// <summary>
		/// AddActivity places the step at 0,0 and highlights it, so after a load the last parsed
		/// item is the highlighted one. Attributes that are absent reach the setters as empty
		/// strings.
		/// </summary>
		private void ParseNode(XmlElement NodeEl){
			Activity node=AddActivity(NodeEl.GetAttribute("id"));
			node.SetName(NodeEl.GetAttribute("name"));
			node.SetLabel1(NodeEl.GetAttribute("label1"));
			node.SetLabel2(NodeEl.GetAttribute("label2"));
			node.SetBgColor(NodeEl.GetAttribute("bgColor"));
			node.SetNameColor(NodeEl.GetAttribute("nameColor"),false);
			node.SetLabel1Color(NodeEl.GetAttribute("label1Color"),false);
			node.SetLabel2Color(NodeEl.GetAttribute("label2Color"),false);
			node.SetNameFont(NodeEl.GetAttribute("nameFont"),false);
							node.SetLabel1Font(NodeEl.GetAttribute("label1Font"),false);
							node.SetLabel2Font(NodeEl.GetAttribute("label2Font"),false);
			string Attr=NodeEl.GetAttribute("x");
			string Attr2=NodeEl.GetAttribute("y");
			// Both coordinates must parse before MoveTo runs. If either one fails, the step stays
			// at 0,0.
			if(!string.IsNullOrEmpty(Attr) && !string.IsNullOrEmpty(Attr2)){
				try{
					int i=int.Parse(Attr,CultureInfo.InvariantCulture);
					int j=int.Parse(Attr2,CultureInfo.InvariantCulture);
					node.MoveTo(i,j);
				}catch(Exception){}
			}
			Attr=NodeEl.GetAttribute("img");
			Attr2=NodeEl.GetAttribute("imgSrc");
			// A direct imgSrc takes precedence, and the img id is used only when imgSrc is empty.
			if(!string.IsNullOrEmpty(Attr2)){
				node.SetImageSrc(Attr2);
			}else{
				node.SetImageId(Attr);
			}
			// Reads up to six masks, mask0 to mask5, skipping any that are absent.
			for(int i=0;i<=5;i++){
				Attr=NodeEl.GetAttribute("mask"+i);
				if(!string.IsNullOrEmpty(Attr)){
					node.SetMask(i,Attr);
				}
			}
			ParseUserData(NodeEl,node);
		}
		/// <summary>
		/// If either end step cannot be found, addLink returns null and the whole element is
		/// skipped, including its name, segments and userdata.
		/// </summary>
		private void ParseTransition(XmlElement TransitionEl){
			string ID=TransitionEl.GetAttribute("id");
			string src=TransitionEl.GetAttribute("sourceNode");
			string dst=TransitionEl.GetAttribute("destinationNode");
            Link transition = addLink(ID, src, dst);

			if(transition==null){
				return;
			}
			transition.SetName(TransitionEl.GetAttribute("name"));
			transition.SetLinkColor(TransitionEl.GetAttribute("lineColor"),false);
			transition.SetNameColor(TransitionEl.GetAttribute("nameColor"),false);
			transition.SetNameFont(TransitionEl.GetAttribute("nameFont"),false);
			string Attr=TransitionEl.GetAttribute("nameX");
			string Attr2=TransitionEl.GetAttribute("nameY");
			if(!string.IsNullOrEmpty(Attr) && !string.IsNullOrEmpty(Attr2)){
				int x=0;int y=0;
				// Each coordinate falls back to 0 on its own, so "nameX=abc nameY=40" places the
				// name at (0,40).
				try{x=int.Parse(Attr,CultureInfo.InvariantCulture);}catch(Exception){}
				try{y=int.Parse(Attr2,CultureInfo.InvariantCulture);}catch(Exception){}
				transition.MoveName(new Point(x,y));
			}
			// Segments are added in document order, which becomes the bend-point order of the
			// transition.
			foreach(XmlNode N in  TransitionEl.SelectNodes("Segment")){
				XmlElement SegmNd=(XmlElement)N;
				Attr=SegmNd.GetAttribute("x");
				Attr2=SegmNd.GetAttribute("y");
				if(!string.IsNullOrEmpty(Attr) && !string.IsNullOrEmpty(Attr2)){
					int x=0;int y=0;
					try{x=int.Parse(Attr,CultureInfo.InvariantCulture);}catch(Exception){}
					try{y=int.Parse(Attr2,CultureInfo.InvariantCulture);}catch(Exception){}
					transition.AddSegment(new Point(x,y));
				}
			}
			ParseUserData(TransitionEl,transition);
		}
		/// <summary>
		/// List-scoped userdata (list, then userdata) applies only to steps. Plain userdata
		/// children apply to steps and transitions alike.
		/// </summary>
		private static void ParseUserData(XmlElement WFINode,WFItem wfi){
			Activity node=wfi as Activity;
			if(node!=null){
				foreach(XmlNode N1 in  WFINode.SelectNodes("list")){
					XmlElement ListNd=(XmlElement)N1;
					string ListID=ListNd.GetAttribute("id");
					foreach(XmlNode N in  N1.SelectNodes("userdata")){
						XmlElement UserdNd=(XmlElement)N;
						node.SetListUserdata(ListID,UserdNd.GetAttribute("key"),UserdNd.GetAttribute("value"));
					}
				}
			}
			foreach(XmlNode N in  WFINode.SelectNodes("userdata")){
				XmlElement UserdNd=(XmlElement)N;
				wfi.SetUserdata(UserdNd.GetAttribute("key"),UserdNd.GetAttribute("value"));
			}
		}

		private void AddPopupMenu(bool useDefault){
			if(useDefault){
				popupMenu=new WFPopupMenu(this);
			}else{
				popupMenu=new ContextMenuStrip();
			}
			
			// A new ContextMenuStrip has no items here, so this loop only wires click handlers for
			// items WFPopupMenu creates in its constructor. ParseMenu wires the items it adds.
			foreach (ToolStripItem popupMenuItem in popupMenu.Items) 
			{
                popupMenuItem.Click += MenuItem_Click;
			}
		}

        internal void MenuItem_Click(object sender, EventArgs e)
        {
            ToolStripItem popupMenuItem = (ToolStripItem)sender;
            // Forwards the item's Name: the cmdId of a script item, the label of a document item.
            container.ProcessMenuItemClick(popupMenuItem.Name);           
        }

        //Eliminates relative paths.
        private String GetAbsoluteFilePath(String RelativeImagePath){
            Uri urlServerSide = null;
            if(GetBaseUri!=null){
                urlServerSide=GetBaseUri.Invoke();
            }
            // With no base URI, the path is returned unchanged. With one, a relative path is
            // resolved against it, while an already absolute path keeps its own scheme and host.
            if(urlServerSide!=null) {return new Uri(urlServerSide, RelativeImagePath).AbsoluteUri;}
            return RelativeImagePath;
        }

        /// <summary>
        /// Null, empty or whitespace-only paths give null without trying to load anything.
        /// </summary>
        internal Image GetImage(string RelativeImagePath){
            if(string.IsNullOrEmpty(RelativeImagePath))
            {
                return null;
            }
            string imgSrc=RelativeImagePath.Trim();
            if(string.IsNullOrEmpty(imgSrc)){
                return null;
            }
            imgSrc = GetAbsoluteFilePath(imgSrc);
            return InternalUtils.GetImageA(imgSrc);
        }

		/// <summary>
		/// Both id and path are required. A repeated id overwrites the earlier path, and the image
		/// is loaded and returned without being stored here.
		/// </summary>
		internal virtual Image addImage(String imageId, String fileName) {
			if (string.IsNullOrEmpty(imageId) || string.IsNullOrEmpty(fileName))
				return null;

			GifImagesSrc[imageId] = fileName;
			return GetImage(fileName);
		}

		/// <summary>
		/// A null item or one already in the list is ignored. A new item is appended, so it paints
		/// on top, and it becomes the highlighted item.
		/// </summary>
		public virtual void AddItem(WFItem item) {
			if (item != null && !this.itemsArray.Contains(item)) {
				itemsArray.Add(item);
				HighlightItem(item);

				Invalidate();
			}
		}

		/// <summary>
		/// Linear search that returns the first step with an equal id, or null for an empty id or
		/// no match.
		/// </summary>
		internal virtual Activity getActivity(string id) {
			if (string.IsNullOrEmpty(id))
				return null;

            Activity suspectedActivity = null;
			for (int i = 0; i < itemsArray.Count; i++) {
				suspectedActivity = itemsArray[i] as Activity;
				if (suspectedActivity != null && suspectedActivity.id.Equals(id))
					return suspectedActivity;
			}
            return null;
		}

		internal virtual Link getLink(string id) {
			if (string.IsNullOrEmpty(id))
				return null;

            Link suspectedLink = null;
			for (int i = 0; i < itemsArray.Count; i++) {
				suspectedLink = itemsArray[i] as Link;
				if (suspectedLink != null && suspectedLink.id.Equals(id))
					return suspectedLink;
			}
			return null;
		}

		/// <summary>
		/// Returns a two-slot array with the steps for id1 and id2. A slot stays null when its id
		/// is empty or not found, and the loop stops once both have been seen. If id1 equals id2,
		/// both slots hold the same step.
		/// </summary>
		internal virtual Activity[] getActivity2(string id1, string id2) {
			bool foundFirst = false;
			bool foundSecond = false;
			Activity[] activityArray = new Activity[2];
			if (string.IsNullOrEmpty(id1) || string.IsNullOrEmpty(id2)) {
				return activityArray;
			}
			for (int i = 0; i < itemsArray.Count; i++) {
				Activity item = itemsArray[i] as Activity;
				if (item != null) {
					if (item.id.Equals(id1)) {
						activityArray[0] = item;
						foundFirst = true;
					}
					if (item.id.Equals(id2)) {
						activityArray[1] = item;
						foundSecond = true;
					}
				}
				if (foundFirst) {
					if (foundSecond) {
						break;
					}
				}
			}
			return activityArray;
		}

        /// <summary>
        /// Creates the step with a placeholder name at 0,0 and does not check whether the id is
        /// already in use.
        /// </summary>
        internal Activity AddActivity(string id)
        {
            Activity item = new Activity(this, "new Activity", 0, 0);
            item.id = id;
            AddItem(item);
            return item;
        }

		/// <summary>
		/// Returns null, adding nothing, unless both end steps exist.
		/// </summary>
		internal virtual Link  addLink(string id, string src, string dest){
			Activity[] workflowItemArray = getActivity2(src, dest);
			if ((workflowItemArray[0] == null) || (workflowItemArray[1] == null)) {
				return null;
			}
			Link item = new Link(this, id, workflowItemArray[0], workflowItemArray[1]);
			AddItem(item);
			return item;
		}
		
        /// <summary>
        /// Invalidates before clearing, so the old highlight is repainted unhighlighted.
        /// </summary>
        internal void dehighlightItem() {
            if (HighlightedItemVar != null) {
                InvalidateItem(HighlightedItemVar);
                HighlightedItemVar = null;
            }
		}

		/// <summary>
		/// Clears the selection along with the list, so OnPaint and later lookups never see a
		/// removed item.
		/// </summary>
		public void DeleteAllItems() {
			HighlightedItemVar = null;
			itemsArray.Clear();
			Invalidate();
		}
		
        public void DeleteItem(WFItem item) {
            // The mode is reset even when the item is not in the list, which abandons any
            // transition being drawn.
            SetWorkbenchMode(NEUTRAL_MODE);
            if (itemsArray.Contains(item)) {
                // Removing a step also removes its transitions from the diagram list and from the
                // link lists of the steps at their other ends.
                itemsArray.Remove(item);

                Link link = item as Link;
                if (link != null) {
                    // A transition is removed from the link lists of both of its end steps.
                    link.GetSourceActivity().DeleteLink(link);

                    link.GetDestinationActivity().DeleteLink(link);
                } else {
                    Activity activity = item as Activity;
                    if (activity != null) {
                        // The far ends' lists change; the step's own lists, iterated here, do not.
                        foreach (Link succLink in activity.succLinks) {
                            itemsArray.Remove(succLink);
                            // A transition that loops back to this step is skipped here, because
                            // the step is being removed as a whole.
                            if (succLink.GetDestinationActivity() != activity)
                                succLink.GetDestinationActivity().DeleteLink(succLink);
                        }

                        foreach (Link predLink in activity.predLinks) {
                            itemsArray.Remove(predLink);
                            if (predLink.GetSourceActivity() != activity)
                                predLink.GetSourceActivity().DeleteLink(predLink);
                        }
                    } 
                }

                HighlightedItemVar = null;
                Invalidate();
            }
        }
        
        /// <summary>
        /// Only in LINK_MODE with a step highlighted does the pointer position become the free end
        /// of the red line painted by OnPaint.
        /// </summary>
        private void drawMovingLine(Point point) {
            if (HighlightedItemVar != null && HighlightedItemVar is Activity && workbenchMode==LINK_MODE) {
                    movingline = true;
				movingPoint = point;
                    Invalidate();
            }
        }

        /// <summary>
        /// Returns the first item in list order whose Contains accepts the diagram point, or null.
        /// </summary>
        private WFItem getItemAt(Point point) {
            WFItem itemAt = null;
            if (itemsArray != null) {
                int countOfElements = itemsArray.Count;
                for (int i = 0; i < countOfElements; i++) {
                    WFItem item = (WFItem)itemsArray[i];
                    if (item.Contains(ref point)) {
						itemAt = item;
						break;
					}
				}
            }
            return itemAt;
        }

        public Point GetPopupLocation() {
            return PopupLocation;
        }

        /// <summary>
        /// Reselecting the current item does nothing. Otherwise, the old item's area and the new
        /// item's area are both invalidated.
        /// </summary>
        internal void HighlightItem(WFItem area) {
            if (HighlightedItemVar == area) {
                return;
            }
            dehighlightItem();
            HighlightedItemVar = area;
            InvalidateItem(area);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics graphics = e.Graphics;
            using (Matrix matrix = new Matrix())
            {
                // AutoScrollPosition is zero or negative when scrolled, so this shift maps diagram
                // coordinates to client pixels. It is the reverse of GetRealCoords.
                matrix.Translate(AutoScrollPosition.X, AutoScrollPosition.Y);
                graphics.Transform = matrix;
            }
            int count = itemsArray.Count;
            // Items are painted in list order, so items later in the list are drawn over earlier
            // ones.
            for (int i = 0; i < count; i++)
            {
                WFItem item = (WFItem)itemsArray[i];
                bool isHighlighted = (HighlightedItemVar != null && HighlightedItemVar.Equals(item));
                item.Paint(graphics, isHighlighted);
            }
            // The pending transition is drawn last, from the highlighted step's center to the
            // pointer.
            if (movingline && HighlightedItemVar != null && HighlightedItemVar is Activity)
            {
                Point point = ((Activity)HighlightedItemVar).GetCenter();
                using (Pen pen = new Pen(Color.Red))
                {
                    graphics.DrawLine(pen, point, movingPoint);
                }
            }
        }

		/// <summary>
		/// Sets the scrollable area to cover every step with a margin. For a step with bounds
		/// X=100, Width=25, Y=40 and Height=25, the width needs at least 100+50=150 and the height
		/// at least 40+25+30=95. The largest values over all steps are kept.
		/// </summary>
		private void SetAutoScrollMinSize() {
			int width=0;
			int height=0;
            for (int i = 0; i < itemsArray.Count; i++) {
	            Activity activity = itemsArray[i] as Activity;
				if (activity != null) {
					Rectangle bounds = activity.Bounds;
						int calcWidth = bounds.X + bounds.Width * 2;
						int calcHeight = bounds.Y + bounds.Height + 30;
					if(width < calcWidth)
						width = calcWidth;
					if(height < calcHeight)
						height = calcHeight;
					}
				}
				
			this.AutoScrollMinSize = new Size(width, height);
		}
        #endregion
              
        #region Static: XML

		/// <summary>
		/// ToArgb packs alpha into the top byte. For an opaque color, the hex text has eight
		/// digits, and Substring(2) drops the alpha pair, so Color.Blue (ff0000ff) becomes
		/// "#0000ff".
		/// </summary>
		static internal String getColorXML(Color c){
			return "#" + Convert.ToString(c.ToArgb(),16).Substring(2 );
		}
		/// <summary>
		/// Produces the Name-style-size form that JavaAWTFontDecode reads. For example, Arial 9
		/// Regular becomes "Arial-plain-9", and bold plus italic becomes "bolditalic".
		/// </summary>
		static internal String getFontXML(Font f){
			String fontStyle = "";
			if (f.Style == FontStyle.Regular) {
				fontStyle="plain";
			}else{
				if ((f.Style & FontStyle.Bold) == FontStyle.Bold) fontStyle+="bold";
				if ((f.Style & FontStyle.Italic) == FontStyle.Italic) fontStyle+="italic";
			}
			// The size is cut to a whole number, so a 9.75-point font is written as 9.
			return f.Name+"-"+fontStyle+"-"+(int)f.Size;
		}
        #endregion

		/// <summary>
		/// Selects the clicked item, if any, and then raises WorkflowOnClick even when the click
		/// hit empty space, in which case the item is null. The point is given in diagram
		/// coordinates.
		/// </summary>
		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick (e);
			Point point = GetRealCoords(e);
			WFItem area = getItemAt(point);
			if (area != null)
				HighlightItem(area);
			if (WorkflowOnClick != null)
				WorkflowOnClick(area, point);
		}

		protected override void OnDoubleClick(EventArgs e) {
            base.OnDoubleClick(e);
			// A right-button double click is ignored. The container gets the position of the last
			// left press, and the highlighted item handles it too.
			if (!LeftButtonWasClickedLast) return;
            container.ProcessWorkflowDoubleClick(LeftButtonWasClickedAt);

			if (HighlightedItemVar != null)
			    HighlightedItemVar.DoubleClick(ref LeftButtonWasClickedAt);
		}

		/// <summary>
		/// Converts client pixels to diagram coordinates by removing the scroll offset. For
		/// example, a click at x=50 while scrolled 200 right gives 250.
		/// </summary>
		private Point GetRealCoords(MouseEventArgs e) {
            return new Point(e.X - AutoScrollPosition.X, e.Y - AutoScrollPosition.Y);
		}

		/// <summary>
		/// Order matters here. Any open name edit is closed and saved first, then a pending
		/// transition is completed, then the selection moves to the item under the pointer and the
		/// drag offset is recorded.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e) {
		    base.OnMouseDown(e);
			Point realCoords = GetRealCoords(e);
			int X = realCoords.X;
			int Y = realCoords.Y;
            LeftButtonWasClickedLast = e.Button == MouseButtons.Left;
            if (LeftButtonWasClickedLast) {
                LeftButtonWasClickedAt = new Point(X, Y);
            }

			// Pressing elsewhere saves the name edit, just like Return in nameEditor_KeyDown.
			if(editItem!=null){editItem.EditNameCancel(true);}

			PopupLocation=new Point(X, Y);
            WFItem ItemUnderMouse = getItemAt(PopupLocation);

            Activity node = ItemUnderMouse as Activity;

			// Check if this mouseclick completes an Transition
			if(workbenchMode==LINK_MODE && HighlightedItemVar != null && HighlightedItemVar is Activity) {
			    // Link mode lasts for exactly one press: a press on another step creates the
			    // transition, while a press on empty space, on a transition or on the source step
			    // itself abandons it.
			    workbenchMode = NEUTRAL_MODE;
				movingline = false;
                if (ItemUnderMouse != null && node != null) {
                    Activity source = (Activity)HighlightedItemVar;
				    if (source != node) {
						Link newLink = new Link(this, newLinkId, source, node);
                        newLinkId = null;
						AddItem(newLink);
					}
				}else{
					Invalidate();
				}
			}

            if (ItemUnderMouse == null) {
                // If no AE item under mouse dehighlight all.
                dehighlightItem();
            } else {
                HighlightItem(ItemUnderMouse);

                if (node != null) {
					// For example, a press at (120,80) on a step whose corner is at (100,70)
					// stores 20 and 10, so a later move to (200,150) places the corner at
					// (180,140).
					MouseDown_Activity_Dx=PopupLocation.X - node.xCor;
					MouseDown_Activity_Dy=PopupLocation.Y - node.yCor;
                } else {
                    Link link = ItemUnderMouse as Link;
                    if (link != null) {
                        // The event is rebuilt with diagram coordinates so that the transition can
                        // compare them with its own geometry.
                        link.MousePressed(new MouseEventArgs(e.Button, e.Clicks, X, Y, e.Delta));
                    }
                }
            }
        }

		/// <summary>
		/// A transition always gets the release, but the container is told of a drop only after a
		/// real drag outside link mode. The right-button menu is shown only when the container's
		/// ProcessMenuShow returns true.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e) {
		    base.OnMouseUp(e);
			Point realCoords = GetRealCoords(e);
			int X = realCoords.X;
			int Y = realCoords.Y;
			bool wasDragged = MouseIsDragged;
			MouseIsDragged = false;
			movingline = false;
            if (HighlightedItemVar != null) {
                if (HighlightedItemVar is Link) {
				    ((Link)HighlightedItemVar).MouseReleased(e);
				}
                if (wasDragged && workbenchMode != LINK_MODE) {
                    container.ProcessDrop(HighlightedItemVar, new Point(X, Y));
                }
            }

			if (popupMenu != null && popup_enabled && e.Button == MouseButtons.Right) {
				// The container receives diagram coordinates, while Show needs client coordinates
				// relative to this control.
				bool show = container.ProcessMenuShow(popupMenu, new Point(e.X - AutoScrollPosition.X, e.Y - AutoScrollPosition.Y));
				if (show)
					popupMenu.Show(this, new Point(e.X, e.Y));
			}
            Invalidate();
		}

		/// <summary>
		/// Each move updates the rubber-band line first. With the left button held, it then either
		/// passes the drag to a highlighted transition or moves a highlighted step while keeping
		/// the grip offset.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e) {
            base.OnMouseMove(e);
			Point realCoords = GetRealCoords(e);
			int X=realCoords.X;
            int Y=realCoords.Y;
			// Repeated events at the same diagram position are ignored, so they neither mark a
			// drag nor repaint.
			if(X==MouseMove_X && Y==MouseMove_Y)return;
			MouseMove_X=X;
			MouseMove_Y=Y;
            Point point = new Point(X, Y);
			drawMovingLine(point);
            if (e.Button == MouseButtons.Left) {
                // Positions above or left of the diagram origin do not count as a drag and move
                // nothing.
                if (X < 0 || Y < 0) {
                    return;
                }
                MouseIsDragged = true;
                if (HighlightedItemVar != null) {
                    if (HighlightedItemVar is Link) {
						((Link)HighlightedItemVar).MouseDragged(new MouseEventArgs(e.Button, e.Clicks, X, Y, e.Delta));
                        return;
                    }else if(HighlightedItemVar is Activity && workbenchMode!=LINK_MODE){
						Activity act = (Activity)HighlightedItemVar;
	                    // Moving a step can extend the diagram, so the scroll extent is recomputed
	                    // before the repaint.
	                    act.MoveTo(X-MouseDown_Activity_Dx, Y-MouseDown_Activity_Dy);
						SetAutoScrollMinSize();
						this.Invalidate();
					}
				}
            }
        }

        // Cases when name editor closed.
        internal bool ProcessNameEdit(String mode, WFItem wfi, bool saveFlg) {
            return container.ProcessNameEdit(mode, wfi, saveFlg);
        }

        /// <summary>
        /// editItem must be set while an editor is visible. Escape calls EditNameCancel with false
        /// and Return calls it with true, the same value OnMouseDown passes.
        /// </summary>
        private void nameEditor_KeyDown(object src, KeyEventArgs ke){
            if(ke.KeyCode == Keys.Escape){
                editItem.EditNameCancel(false);
            }else if (ke.KeyCode == Keys.Return){
                editItem.EditNameCancel(true);
            }
        }
    }
}
