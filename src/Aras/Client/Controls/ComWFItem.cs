/*
 * Base class for items drawn on the Workflow control, holding the shared id, name, name styling,
 * user data and the reference back to the workflow. Subclasses supply the region, the paint
 * routine and the name location, and this class builds hit testing and in-place name editing on
 * top of them. Editing runs from DoubleClick through EditName, which asks workflow.ProcessNameEdit
 * for approval, closes any other open editor and shows the workflow's shared text box or combo box
 * over the name. EditNameCancel then saves or discards the edit and reports back through
 * ProcessNameEdit. Changes go through Repaint, and selection uses the workflow's highlight state.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Aras.Diagnostics;
using System.Runtime.InteropServices;
using System.Collections;

namespace Aras.Client.Controls
{

    #region class WFItem

    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("CC562E2D-C739-453f-9CD0-FBDE81BEE9F3")]
    public abstract class WFItem : IWFItemComIncoming
    {
        internal String id = "";
        internal String name = "";
        internal Color nameColor = Color.Black;
        /// <summary>
        /// Activity replaces this default with the workflow's act_nameFont in its constructor.
        /// </summary>
        internal Font nameFont = new Font("Arial", 9, FontStyle.Regular);

        internal Workflow workflow;
        /// <summary>
        /// True while an editor is open for this item. It stops DoubleClick from reopening the
        /// editor.
        /// </summary>
        internal bool nameEditing = false;
        /// <summary>
        /// 0 selects the shared text box and 1 the shared combo box. SetNameEditor ignores any
        /// other value.
        /// </summary>
        internal int nameEditor = 0;
        /// <summary>
        /// Created on demand by SetUserdata. It maps string keys to string values.
        /// </summary>
        internal Hashtable userdata;

        internal WFItem(Workflow workflow)
        {
            this.workflow = workflow;
        }
        internal abstract Region GetWFItemRegion(int prec);
        internal abstract void Paint(Graphics offgraphics, bool isHighlighted);

        /// <summary>
        /// Starts item name editing
        /// </summary>
        private void EditName()
        {
            // The workflow decides first. A false result leaves the name unedited and changes no
            // editor state.
            bool confirmed = workflow.ProcessNameEdit("0", this, false);
            if (!confirmed)
            {
                return;
            }
            // Only one item can be edited at a time. Any open editor is closed with its text saved
            // before this item takes over workflow.editItem.
            if (workflow.editItem != null)
                workflow.editItem.EditNameCancel(true);
            workflow.editItem = this;
            nameEditing = true;

            // The editor's top sits 5 pixels above the top of the name and 1 pixel left of it. A
            // name location of (90,94) with a height of 15 gives (89,74).
            Point np = GetNameLocation();
            Size ns = GetNameSize();
            np.X -= 1;
            np.Y -= ns.Height + 5;

            // Adds the width of one "W" so the box has room for the next typed character.
            ns.Width = ns.Width + TextRenderer.MeasureText("W", nameFont).Width;

            // Item coordinates are unscrolled. AutoScrollPosition is zero or negative when
            // scrolled, so adding it converts them to control coordinates.
            np = new Point(np.X + workflow.AutoScrollPosition.X, np.Y + workflow.AutoScrollPosition.Y);

            if (nameEditor == 0)
            {
                TextBox nameTextBox = workflow.nameTextBox;
                nameTextBox.Text = this.name;
                nameTextBox.Font = nameFont;
                nameTextBox.ForeColor = nameColor;
                nameTextBox.Bounds = new Rectangle(np, ns);
                nameTextBox.Visible = true;
                // Places the caret after the last character, with no text selected.
                nameTextBox.Select(this.name.Length, 0);
                nameTextBox.Focus();
            }
            else if (nameEditor == 1)
            {
                // The combo box offers the current name and an empty entry. It keeps its own size
                // rather than the name's size.
                workflow.nameComboBox.Items.Clear();
                workflow.nameComboBox.Items.Add(this.name);
                workflow.nameComboBox.Items.Add("");
                workflow.nameComboBox.SelectedItem = this.name;

                workflow.nameComboBox.Font = nameFont;
                workflow.nameComboBox.ForeColor = nameColor;

                ns = workflow.nameComboBox.Size;
                workflow.nameComboBox.Bounds = new Rectangle(np, ns);
                workflow.nameComboBox.Visible = true;
                workflow.nameComboBox.Focus();
            }
        }

        /// <summary>
        /// When save is true, the name is taken from the active editor before that editor is
        /// hidden. editItem is cleared before the workflow is told the outcome.
        /// </summary>
        public void EditNameCancel(bool save)
        {
            try
            {
                if (save)
                {
                    if (this.nameEditor == 0)
                    {
                        this.SetName(workflow.nameTextBox.Text);
                    }
                    else if (this.nameEditor == 1)
                    {
                        this.SetName((string)workflow.nameComboBox.SelectedItem);
                    }
                }

                nameEditing = false;

                if (this.nameEditor == 0)
                {
                    workflow.nameTextBox.Visible = false;
                }
                else if (this.nameEditor == 1)
                {
                    workflow.nameComboBox.Visible = false;
                }

                workflow.editItem = null;

                workflow.ProcessNameEdit("2", this, save);
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Returns a zero size for a null or empty name, which makes the name's hit area empty.
        /// </summary>
        internal Size GetNameSize()
        {
            if (String.IsNullOrEmpty(this.name))
            {
                return new Size(0, 0);
            }

            return new Size(TextRenderer.MeasureText(this.name, nameFont).Width, (int)nameFont.GetHeight());
        }

        internal abstract Point GetNameLocation();

        internal void DoubleClick(ref Point p)
        {
            if (this.ContainsName(ref p))
            {
                if (!this.nameEditing)
                {
                    this.EditName();
                }
            }
        }

        /// <summary>
        /// Builds the same rectangle that GetWFItemRegion uses for the name. For an empty name the
        /// rectangle has zero size and contains no point.
        /// </summary>
        internal bool ContainsName(ref Point point)
        {
            if (this.name == null)
            {
                return false;
            }

            Rectangle r = new Rectangle(this.GetNameLocation(), this.GetNameSize());
            r.Y -= r.Height;
            return r.Contains(point);
        }

        public void SetNameColor(string value)
        {
            try
            {
                SetNameColor(value, true);
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Null or empty input is ignored. With CallRepaint false the colour changes without a
        /// redraw until the caller asks for one.
        /// </summary>
        internal void SetNameColor(string value, bool CallRepaint)
        {
            if (String.IsNullOrEmpty(value))
            {
                return;
            }

            this.nameColor = InternalUtils.StringToColor(value);
            if (CallRepaint)
            {
                this.Repaint();
            }
        }

        public void SetNameFont(string value)
        {
            try
            {
                SetNameFont(value, true);
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        internal void SetNameFont(string value, bool CallRepaint)
        {
            if (String.IsNullOrEmpty(value))
            {
                return;
            }

            this.nameFont = Workflow.JavaAWTFontDecode(value);
            if (CallRepaint)
            {
                this.Repaint();
            }
        }

        /// <summary>
        /// Accepts null. GetNameSize then returns zero and ContainsName returns false.
        /// </summary>
        public void SetName(string value)
        {
            try
            {
                name = value;
                this.Repaint();
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        public string GetName()
        {
            try
            {
                return name;
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        public virtual bool IsNode()
        {
            try
            {
                return false;
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        public virtual bool IsTransition()
        {
            try
            {
                return false;
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Returns early when the item is already in the requested state, so deselecting an item
        /// that is not highlighted leaves the current highlight alone.
        /// </summary>
        public void SetSelected(bool value)
        {
            try
            {
                if (value == this.GetSelected())
                {
                    return;
                }

                if (value)
                {
                    this.workflow.HighlightItem(this);
                }
                else
                {
                    this.workflow.dehighlightItem();
                }
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        public bool GetSelected()
        {
            try
            {
                return workflow.HighlightedItemVar != null && workflow.HighlightedItemVar.Equals(this);
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Returns an empty string in the base class. Activity overrides it to produce a Node
        /// element.
        /// </summary>
        public virtual string GetXML()
        {
            try
            {
                return "";
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Values other than 0 and 1 are ignored and leave the current editor choice unchanged.
        /// </summary>
        public void SetNameEditor(int value)
        {
            if (value == 0 || value == 1)
            {
                nameEditor = value;
            }
        }

        /// <summary>
        /// The combo box belongs to the workflow, so changes made through the wrapper affect every
        /// item that uses editor 1.
        /// </summary>
        public IComboBoxWrapperComIncoming GetCombobox()
        {
            try
            {
                return new ComboBoxWrapper(workflow.nameComboBox);
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        public void SetId(string value)
        {
            try
            {
                id = value;
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        public string GetId()
        {
            try
            {
                return id;
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// A null key is ignored, and a null value removes the key. The synchronised table is
        /// created on the first call.
        /// </summary>
        public void SetUserdata(string key, string value)
        {
            try
            {
                if (key == null)
                {
                    return;
                }

                if (userdata == null)
                {
                    userdata = Hashtable.Synchronized(new Hashtable());
                }

                if (value == null)
                {
                    userdata.Remove(key);
                }
                else
                {
                    userdata[key] = value;
                }
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Returns null when no table exists or the key is absent. A null key makes the Hashtable
        /// indexer throw, and the error is reported and rethrown.
        /// </summary>
        public string GetUserdata(string key)
        {
            try
            {
                if (userdata == null)
                {
                    return null;
                }

                return (string)userdata[key];
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        public void Remove()
        {
            try
            {
                this.workflow.DeleteItem(this);
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Does not draw at once. It marks the item obsolete on the workflow, which handles the
        /// redraw.
        /// </summary>
        internal void Repaint()
        {
            this.workflow.MarkObsolete(this);
        }

        /// <summary>
        /// Hit-tests the point against the subclass region built with precision 3. A null region
        /// counts as a miss.
        /// </summary>
        internal bool Contains(ref Point point)
        {
            Region r = this.GetWFItemRegion(3);
            if (r == null)
            {
                return false;
            }

            return r.IsVisible(point);
        }
    }

    #endregion
}
