namespace ProteomicsTools.GUIElements
{
    partial class ModificationEditorPanel
    {
        private System.ComponentModel.IContainer components;
        private ChemicalElementSplitButton H_Button;
        private ChemicalElementSplitButton C_Button;
        private ChemicalElementSplitButton N_Button;
        private ChemicalElementSplitButton O_Button;
        private ChemicalElementSplitButton S_Button;
        private Telerik.WinControls.UI.RadLabel formulaLabel;
        private System.Windows.Forms.WebBrowser formulaTextBox;
        private Telerik.WinControls.UI.RadLabel aaLabel;
        private Telerik.WinControls.UI.RadDropDownList aaDropDownList;
        private Telerik.WinControls.UI.RadLabel typeLabel;
        private Telerik.WinControls.UI.RadDropDownList typeDrowDownList;
        private Telerik.WinControls.UI.RadLabel savedModsLabel;
        private Telerik.WinControls.UI.RadDropDownList savedModsDrowDownList;
        private Telerik.WinControls.UI.RadSplitButton signButton;
        private Telerik.WinControls.UI.RadMenuItem radMenuItem1;
        private Telerik.WinControls.UI.RadMenuItem radMenuItem2;
        private GuiTemplates.LinkLabelTemplate showPeriodicTableLink;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.H_Button = new ChemicalElementSplitButton("H", true);
            this.C_Button = new ChemicalElementSplitButton("C", true);
            this.N_Button = new ChemicalElementSplitButton("N", true);
            this.O_Button = new ChemicalElementSplitButton("O", true);
            this.S_Button = new ChemicalElementSplitButton("S", true);
            this.formulaLabel = new Telerik.WinControls.UI.RadLabel();
            this.formulaTextBox = new System.Windows.Forms.WebBrowser();
            this.aaLabel = new Telerik.WinControls.UI.RadLabel();
            this.typeLabel = new Telerik.WinControls.UI.RadLabel();
            this.typeDrowDownList = new Telerik.WinControls.UI.RadDropDownList();
            this.savedModsLabel = new Telerik.WinControls.UI.RadLabel();
            this.savedModsDrowDownList = new Telerik.WinControls.UI.RadDropDownList();
            this.aaDropDownList = new Telerik.WinControls.UI.RadDropDownList();
            this.signButton = new Telerik.WinControls.UI.RadSplitButton();
            this.radMenuItem1 = new Telerik.WinControls.UI.RadMenuItem();
            this.radMenuItem2 = new Telerik.WinControls.UI.RadMenuItem();
            this.showPeriodicTableLink = new GuiTemplates.LinkLabelTemplate("Periodic Table");
            ((System.ComponentModel.ISupportInitialize)(this.H_Button)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.C_Button)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.N_Button)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.O_Button)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.S_Button)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.formulaLabel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.aaLabel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.aaDropDownList)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.savedModsLabel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.savedModsDrowDownList)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.typeDrowDownList)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.signButton)).BeginInit();
            this.SuspendLayout();
            // 
            // H_Button
            // 
            this.H_Button.Location = new System.Drawing.Point(37, 151);
            this.H_Button.Name = "H_Button";
            this.H_Button.Size = new System.Drawing.Size(56, 52);
            this.H_Button.TabIndex = 0;
            // 
            // C_Button
            // 
            this.C_Button.Location = new System.Drawing.Point(99, 151);
            this.C_Button.Name = "C_Button";
            this.C_Button.Size = new System.Drawing.Size(56, 52);
            this.C_Button.TabIndex = 1;
            // 
            // N_Button
            // 
            this.N_Button.Location = new System.Drawing.Point(161, 151);
            this.N_Button.Name = "N_Button";
            this.N_Button.Size = new System.Drawing.Size(56, 52);
            this.N_Button.TabIndex = 1;
            // 
            // O_Button
            // 
            this.O_Button.Location = new System.Drawing.Point(223, 151);
            this.O_Button.Name = "O_Button";
            this.O_Button.Size = new System.Drawing.Size(56, 52);
            this.O_Button.TabIndex = 1;
            // 
            // S_Button
            // 
            this.S_Button.Location = new System.Drawing.Point(285, 151);
            this.S_Button.Name = "S_Button";
            this.S_Button.Size = new System.Drawing.Size(56, 52);
            this.S_Button.TabIndex = 1;
            // 
            // formulaLabel
            // 
            this.formulaLabel.Location = new System.Drawing.Point(3, 119);
            this.formulaLabel.Name = "formulaLabel";
            this.formulaLabel.Size = new System.Drawing.Size(96, 18);
            this.formulaLabel.TabIndex = 2;
            this.formulaLabel.Text = "Chemical Formula";
            // 
            // formulaTextBox
            // 
            this.formulaTextBox.Location = new System.Drawing.Point(115, 100);
            this.formulaTextBox.Name = "formulaTextBox";
            this.formulaTextBox.ScrollBarsEnabled = false;
            this.formulaTextBox.AllowWebBrowserDrop = false;
            this.formulaTextBox.Size = new System.Drawing.Size(226, 40);
            this.formulaTextBox.BackColor = System.Drawing.Color.White;
            this.formulaTextBox.TabIndex = 3;
            // 
            // savedModsLabel
            // 
            this.savedModsLabel.Location = new System.Drawing.Point(3, 16);
            this.savedModsLabel.Size = new System.Drawing.Size(64, 18);
            this.savedModsLabel.TabIndex = 4;
            this.savedModsLabel.Text = "Recent Modifications";
            // 
            // savedModsDrowDownList
            // 
            this.savedModsDrowDownList.DropDownStyle = Telerik.WinControls.RadDropDownStyle.DropDown;
            this.savedModsDrowDownList.Location = new System.Drawing.Point(115, 13);
            this.savedModsDrowDownList.Size = new System.Drawing.Size(226, 20);
            this.savedModsDrowDownList.TabIndex = 5;
            // 
            // typeLabel
            // 
            this.typeLabel.Location = new System.Drawing.Point(3, 49);
            this.typeLabel.Size = new System.Drawing.Size(64, 18);
            this.typeLabel.TabIndex = 4;
            this.typeLabel.Text = "Modification Type";
            // 
            // typeDrowDownList
            // 
            this.typeDrowDownList.DropDownStyle = Telerik.WinControls.RadDropDownStyle.DropDownList;
            this.typeDrowDownList.Location = new System.Drawing.Point(115, 46);
            this.typeDrowDownList.Name = "aaDropDownList";
            this.typeDrowDownList.Size = new System.Drawing.Size(226, 20);
            this.typeDrowDownList.TabIndex = 5;
            // 
            // showPeriodicTableLink
            // 
            this.showPeriodicTableLink.Location = new System.Drawing.Point(262, 210);
            // 
            // aaLabel
            // 
            this.aaLabel.Location = new System.Drawing.Point(3, 83);
            this.aaLabel.Name = "aaLabel";
            this.aaLabel.Size = new System.Drawing.Size(64, 18);
            this.aaLabel.TabIndex = 4;
            this.aaLabel.Text = "Amino Acid";
            // 
            // aaDropDownList
            // 
            this.aaDropDownList.DropDownStyle = Telerik.WinControls.RadDropDownStyle.DropDownList;
            this.aaDropDownList.Location = new System.Drawing.Point(115, 80);
            this.aaDropDownList.Name = "aaDropDownList";
            this.aaDropDownList.Size = new System.Drawing.Size(226, 20);
            this.aaDropDownList.TabIndex = 5;
            this.aaDropDownList.Text = "A";
            // 
            // signButton
            // 
            this.signButton.Items.AddRange(new Telerik.WinControls.RadItem[] {
            this.radMenuItem1,
            this.radMenuItem2});
            this.signButton.Location = new System.Drawing.Point(3, 151);
            this.signButton.Name = "signButton";
            this.signButton.Size = new System.Drawing.Size(28, 52);
            this.signButton.TabIndex = 1;
            this.signButton.Text = "+";
            // 
            // radMenuItem1
            // 
            this.radMenuItem1.AccessibleDescription = "+";
            this.radMenuItem1.AccessibleName = "+";
            this.radMenuItem1.Name = "radMenuItem1";
            this.radMenuItem1.Text = "+";
            this.radMenuItem1.Visibility = Telerik.WinControls.ElementVisibility.Visible;
            // 
            // radMenuItem2
            // 
            this.radMenuItem2.AccessibleDescription = "-";
            this.radMenuItem2.AccessibleName = "-";
            this.radMenuItem2.Name = "radMenuItem2";
            this.radMenuItem2.Text = "-";
            this.radMenuItem2.Visibility = Telerik.WinControls.ElementVisibility.Visible;
            // 
            // ModificationEditorPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.signButton);
            this.Controls.Add(this.aaDropDownList);
            this.Controls.Add(this.aaLabel);
            this.Controls.Add(this.typeLabel);
            this.Controls.Add(this.typeDrowDownList);
            this.Controls.Add(this.savedModsLabel);
            this.Controls.Add(this.savedModsDrowDownList);
            this.Controls.Add(this.formulaTextBox);
            this.Controls.Add(this.formulaLabel);
            this.Controls.Add(this.S_Button);
            this.Controls.Add(this.O_Button);
            this.Controls.Add(this.N_Button);
            this.Controls.Add(this.C_Button);
            this.Controls.Add(this.H_Button);
            this.Controls.Add(this.showPeriodicTableLink);
            this.Name = "ModificationEditorPanel";
            this.Size = new System.Drawing.Size(344, 195);
            ((System.ComponentModel.ISupportInitialize)(this.H_Button)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.C_Button)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.N_Button)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.O_Button)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.S_Button)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.formulaLabel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.aaLabel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.aaDropDownList)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.savedModsLabel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.savedModsDrowDownList)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.typeLabel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.typeDrowDownList)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.signButton)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
