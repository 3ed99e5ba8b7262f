/*
 * Displays a DataContainer_p hierarchy as a tree. The constructor builds the controls, hooks the
 * owner-draw handler, copies each container recursively into a TreeNode and then expands every
 * node. Each node's text is its container's name and its Tag is the name of its data's type. The
 * draw handler combines the two when painting, and the OK button calls closeContainingForm.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Base.Services.GUIService;
using ICSharpCode.Core;
using Base;

namespace PersistentData
{
    public class PersistentTreeView : BaseControl
    {
        private TreeView m_treeView;
        private Button m_btnOK;
        private System.ComponentModel.IContainer components = null;

        public PersistentTreeView(DataContainer_p root) 
        {
            // Designer
            InitializeComponent();

            // The handler is attached before nodes are added. It is needed because DrawMode is
            // OwnerDrawText, so the text is drawn here.
            this.m_treeView.DrawNode += new DrawTreeNodeEventHandler(treeView__DrawNode);
            addToTreeView(root, null);
            // Runs after the whole tree has been built, so every level starts expanded.
            m_treeView.ExpandAll();
        }

        void treeView__DrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            if (e.Node == null) { return; }
            string text = e.Node.Text;
            // Leaf nodes are drawn in blue and nodes with children in black.
            Brush brush = new SolidBrush(e.Node.Nodes.Count == 0 ? Color.Blue : Color.Black);
            // Tag holds the type name set in addToTreeView. Nodes without data show only their
            // name.
            if (e.Node.Tag != null) { text += "  Data-Type: " + e.Node.Tag.ToString(); }
            // The text is drawn with the control's 9.75-point font, not the tree view's 12-point
            // Arial, and starts 2 pixels below the top of the node's bounds.
            e.Graphics.DrawString(text, this.Font, brush, (float)e.Node.Bounds.X, (float)(e.Node.Bounds.Y + 2));
            brush.Dispose();
        }

        private void addToTreeView(DataContainer_p dataNode, TreeNode parent)
        {
            // Recurses depth first. The root goes into the TreeView and every other node under its
            // parent.
            TreeNode node = new TreeNode(dataNode.Name);
            if (parent != null)
            {
                parent.Nodes.Add(node);
            }
            else
            {
                m_treeView.Nodes.Add(node);
            }
            if (dataNode.PersistentData != null)
            {
                // Only the type's full name string is stored, such as "System.Int32", not the data
                // object itself.
                node.Tag = dataNode.PersistentData.GetType().ToString();
            }
            foreach (DataContainer_p child in dataNode.Children)
            {
                addToTreeView(child, node);
            }
        }

        /// <summary>
        /// OK_Button_Click:
        /// Close Window
        /// </summary>
        private void m_btnOK_Click(object sender, EventArgs e)
        {
            closeContainingForm();
        }

        /// <summary>
        /// This override is left empty, so the control sets no resource strings.
        /// </summary>
        protected override void setResourceStrings()
        { 
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// The tree docks to the top at 588 of the control's 681 pixels. The OK button sits at
        /// y=609 in the strip below it.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_treeView = new System.Windows.Forms.TreeView();
            this.m_btnOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_treeView
            // 
            this.m_treeView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_treeView.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_treeView.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawText;
            this.m_treeView.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_treeView.Location = new System.Drawing.Point(0, 0);
            this.m_treeView.Margin = new System.Windows.Forms.Padding(4);
            this.m_treeView.Name = "m_treeView";
            this.m_treeView.Size = new System.Drawing.Size(663, 588);
            this.m_treeView.TabIndex = 0;
            // 
            // m_btnOK
            // 
            this.m_btnOK.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_btnOK.Location = new System.Drawing.Point(282, 609);
            this.m_btnOK.Margin = new System.Windows.Forms.Padding(4);
            this.m_btnOK.Name = "m_btnOK";
            this.m_btnOK.Size = new System.Drawing.Size(100, 50);
            this.m_btnOK.TabIndex = 1;
            this.m_btnOK.Text = "_OK";
            this.m_btnOK.UseVisualStyleBackColor = true;
            this.m_btnOK.Click += new System.EventHandler(this.m_btnOK_Click);
            // PersistentTreeView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.m_btnOK);
            this.Controls.Add(this.m_treeView);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "PersistentTreeView";
            this.Size = new System.Drawing.Size(663, 681);
            this.ResumeLayout(false);
        }
    }
}
