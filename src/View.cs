/*
 * Shows a dialog listing each non-null heading of a header row beside the cell in the same column
 * of another row, one heading: value pair per line. The form is then sized to fit that single
 * auto-sized label.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

public class View : Form {
    
    public View(Row header, Row myrow)
    {
        this.Text = "View First Row";
        this.ClientSize = new Size(480, 335);
        
        Font f = new Font("Arial", 12);
        
        this.FormBorderStyle = FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.StartPosition = FormStartPosition.CenterParent;
        this.SizeChanged += new System.EventHandler(this.Form1_SizeChanged);

        
        
        string hdtext = "";
        
        
        int i = 0;
        foreach (string s in header.field) {
            if (s!=null) {
                // i advances for every slot, null ones included, so each heading is paired with
                // the cell in its own column.
                hdtext += s + ": " + myrow.field[i] + "\n";
            }
            i++;
        }

        Label lblData = new Label();
        lblData.Font = f;
        lblData.Width = this.ClientRectangle.Width;
        lblData.Text = hdtext;
        lblData.Left = 10;
        lblData.Top = 10;
        lblData.AutoSize = true;
        this.Controls.Add(lblData);
        
        // The label sits at Left 10 and Top 10, so adding 20 to its width and 10 below its bottom
        // gives an even margin.
        this.ClientSize = new Size(lblData.Width+20, lblData.Top + lblData.Height+10);
    }

    void Form1_SizeChanged(object sender, EventArgs e)
    {
    }

    public void update ()
    {
    }
    private void NewButton_Click (object sender, EventArgs e)
    {
        Button b = (Button) sender;
        
        switch (b.Name) {
            case "start":
                this.Close();
                break;
        }
    }
    
}
