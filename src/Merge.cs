/*
 * Joins columns from a second CSV file onto the caller's list of rows, whose row 0 is the header.
 * Choosing a file makes open_media parse it into mergedata plus a per-column unit symbol, and
 * fills the right-hand drop-down with its headings. Check counts current data rows whose key cell
 * equals any key cell in the file, and enables Merge only when that count is above zero, so the
 * buttons unlock in the order select, check, merge. Merge writes the file's non-key columns into
 * the first free header slot onward of every current row, copies units into the shared Row.unit,
 * sets success and closes.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;

public class Merge : Form {
    
    /// <summary>
    /// The caller's list itself, so Merge writes straight into the caller's Row objects.
    /// </summary>
    private List<Row> mydata;
    /// <summary>
    /// Rows of the chosen file with its header at index 0; cleared on each new load.
    /// </summary>
    private List<Row> mergedata = new List<Row>();
    
    /// <summary>
    /// Select, Check and Merge buttons, told apart by Name in button_action_Click.
    /// </summary>
    private Button[] mButton = new Button[3];
    private Label infoLabel = new Label();
    private Label chosenLabel = new Label();
    /// <summary>
    /// Index 0 lists current headings and index 1 the merge file's; each SelectedIndex is used
    /// directly as a column index into Row.field.
    /// </summary>
    private ComboBox[] combobox = new ComboBox[2];

    /// <summary>
    /// Set true only once a merge has been written, just before the dialog closes.
    /// </summary>
    public bool success = false;
    /// <summary>
    /// Unit symbol per merge-file column, indexed like Row.field, whose 100 slots it matches.
    /// </summary>
    private string[] unit = new string[100];
    
    public Merge(List<Row> p)
    {
        
        mydata = p;
        
        this.Text = "Merge";
        this.ClientSize = new Size(480, 335);
        
        Font fb = new Font("Arial", 12, FontStyle.Bold);
        Font f = new Font("Arial", 12);
        
        this.FormBorderStyle = FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.StartPosition = FormStartPosition.CenterParent;
        this.SizeChanged += new System.EventHandler(this.Form1_SizeChanged);

        Label selectLabel = new Label();
        selectLabel.Font = fb;
        selectLabel.Text = "Select a file to include data from:";
        selectLabel.Left = 12;
        selectLabel.Top = 8;
        selectLabel.AutoSize = true;
        this.Controls.Add(selectLabel);
        
        mButton[0] = new Button();
        mButton[0].Left = 12;
        mButton[0].Top = selectLabel.Top + selectLabel.Height + 8;
        mButton[0].Name = "select";
        mButton[0].Width = 150;
        mButton[0].Text = "Select CSV";
        mButton[0].Click += new System.EventHandler(this.button_action_Click);
        this.Controls.Add(mButton[0]);

        chosenLabel = new Label();
        chosenLabel.Font = f;
        chosenLabel.Text = "No file selected";
        // Puts the label 12 pixels to the right of the 150-wide button, at Left 12 + 12 + 150 =
        // 174.
        chosenLabel.Left = 12 + mButton[0].Left + mButton[0].Width;
        chosenLabel.Top = mButton[0].Top;
        chosenLabel.AutoSize = true;
        this.Controls.Add(chosenLabel);
        
        Label linkLabel = new Label();
        linkLabel.Font = fb;
        linkLabel.Text = "Select fields to link with:";
        linkLabel.Left = 12;
        linkLabel.Top = mButton[0].Top + mButton[0].Height + 8;
        linkLabel.AutoSize = true;
        this.Controls.Add(linkLabel);
        
        string[] fieldLabels = {"Current fields","Merge data fields"};
        int j = 0;
        
        Label[] fieldLabel = new Label[2];
        foreach (string s in fieldLabels) {
            fieldLabel[j] = new Label();
            fieldLabel[j].Font = f;
            fieldLabel[j].Width = 150;
            fieldLabel[j].Text=s;
            if (j==0)
                fieldLabel[j].Left = 12;
            else
                fieldLabel[j].Left = 12 + fieldLabel[j-1].Width + fieldLabel[j-1].Left;
            
            fieldLabel[j].Top = linkLabel.Top + linkLabel.Height + 8;
            this.Controls.Add(fieldLabel[j]);
            
            j++;
        }
        int i;
        // Both drop-downs stay disabled until a file has loaded.
        for (i=0;i<2;i++) {
            combobox[i] = new ComboBox();
            combobox[i].Name = "combo_"+i;
            combobox[i].Width = 150;
            combobox[i].Text = "Choose";
            combobox[i].Enabled = false;
            combobox[i].DropDownStyle = ComboBoxStyle.DropDownList;
        
        }
        
        // Row 0 of the loaded data is taken as the header; an empty list throws here. Empty
        // headings are listed too, so an index is the column's.
        foreach (string s in mydata[0].field) {
            if (s!=null) {
                combobox[0].Items.Add(s);
            }
        }
        combobox[0].Left = 12;
        combobox[0].Top = fieldLabel[0].Top + fieldLabel[0].Height + 8;
        
        // A placeholder item that open_media replaces with the merge file's headings.
        combobox[1].Items.Add("Choose");
        combobox[1].Left = 12 + combobox[0].Width + combobox[0].Left;
        combobox[1].Top = combobox[0].Top;
        
        
        combobox[0].SelectedIndex = 0;
        combobox[1].SelectedIndex = 0;
        
        
        this.Controls.Add(combobox[0]);
        this.Controls.Add(combobox[1]);


        mButton[1] = new Button();
        mButton[1].Left = 12;
        mButton[1].Top = combobox[1].Top + combobox[1].Height + 8;
        mButton[1].Name = "check";
        mButton[1].Width = 150;
        mButton[1].Text = "Check";
        mButton[1].Enabled = false;
        mButton[1].Click += new System.EventHandler(this.button_action_Click);
        this.Controls.Add(mButton[1]);

        infoLabel.Font = f;
        infoLabel.Text = "Link result";
        infoLabel.Left = 12;
        infoLabel.ForeColor = Color.Gray;
        infoLabel.Top = mButton[1].Top + mButton[1].Height + 8;
        infoLabel.AutoSize = true;
        this.Controls.Add(infoLabel);
        
        Label mergeLabel = new Label();
        mergeLabel.Font = fb;
        mergeLabel.Text = "Add to existing data";
        mergeLabel.Left = 12;
        mergeLabel.Top = infoLabel.Top + infoLabel.Height + 8;
        mergeLabel.AutoSize = true;
        this.Controls.Add(mergeLabel);
        
        mButton[2] = new Button();
        mButton[2].Left = mButton[1].Left;
        mButton[2].Top = mergeLabel.Top + mergeLabel.Height + 8;
        mButton[2].Name = "merge";
        mButton[2].Width = 150;
        mButton[2].Text = "Merge";
        mButton[2].Enabled = false;
        mButton[2].Click += new System.EventHandler(this.button_action_Click);
        this.Controls.Add(mButton[2]);

        // The dialog is narrowed to 480 - 144 = 336 pixels, with its height ending 10 pixels below
        // the Merge button.
        this.ClientSize = new System.Drawing.Size(480-144, mButton[2].Top + mButton[2].Height + 10);
    }

    void Form1_SizeChanged(object sender, EventArgs e)
    {
    }

    public void update ()
    {
    }
    
    /// <summary>
    /// Returns true only when the file exists and holds at least one non-blank line; only then is
    /// the right-hand drop-down refilled.
    /// </summary>
    private bool open_media(string fn)
    {
        bool ret = false;
        
        if (System.IO.File.Exists(fn)== true) {
            // Clear our merge data
            mergedata.Clear();
            // Units are cleared with the rows so a previous file's symbols cannot carry over.
            Array.Clear(unit, 0, unit.Length);
            
            StreamReader data_infile = new StreamReader(fn);
            int line_count = 0;
        
            string line;
            
            string[] symbols = {"%","$","£"};
            
            // Create our stringbuilder
            StringBuilder sb = new StringBuilder();
            
            try {
            // Blank lines are skipped without counting, so line_count 0 is the header and 1 the
            // first data row.
            while ((line = data_infile.ReadLine()) != null) {
                if (line.Length>0) {
                    // if we see a quoted " the fields are quoted
                    int quote_count = 0;
                    // A line with no quote characters is split on commas; one with any is parsed
                    // character by character.
                    foreach (char c in line)
                    {
                        if (c == '"')
                            quote_count++;
                    }
                    
                    // From the third non-blank line on, symbols are stripped from the whole line;
                    // the header and first data row keep them so their units can be recorded
                    // below.
                    if (line_count>1) {
                        foreach (string sym in symbols) {
                            line = line.Replace(sym, "");
                        }   
                    }
                    
                    Row row = new Row();
                    if (quote_count == 0) {
                        // row.field has 100 slots, so a line with more than 100 fields throws
                        // here.
                        string[] fields = line.Split(',');
                        int i = 0;
                        foreach (string field in fields) {
                            row.field[i] = field;
                            i++;
                        }
                    }
                    else {
                        int field_count = 0;
                        // our lines are quoted
                        bool in_quote = false;
                        sb.Clear();
                        
                        // Quotes toggle quoting and are dropped, commas inside quotes are kept,
                        // and a comma outside quotes ends the field; "1,200",abc gives field 0
                        // 1,200 and field 1 abc.
                        foreach (char c in line) {
                            if (c=='"') {
                                if (!in_quote)
                                    in_quote=true;
                                else
                                    in_quote=false;
                            }
                            else if (in_quote) {
                                sb.Append(c);
                            }
                            else if (c==',') {
                                row.field[field_count]=sb.ToString();
                                field_count++;
                                sb.Clear();
                            }
                            else {
                                sb.Append(c);
                            }
                        }
                        // Pickup left over text
                        if (sb.Length>0)
                            row.field[field_count]=sb.ToString();
                    }
                    // Removes commas left inside fields, so the 1,200 above becomes 1200; stops at
                    // the first null field.
                    for (int i=0;i<row.field.Length;i++) {
                        if (row.field[i]==null)
                            break;
                        row.field[i] = row.field[i].Replace(",","");
                    }
                    
                    switch(line_count) {
                        // A symbol anywhere in a heading becomes that column's unit; if several
                        // appear, the last in symbols order wins, and the heading text keeps its
                        // symbol.
                        case 0:
                            // Look for our unit symbols
                            for (int i = 0;i<row.field.Length;i++) {
                                if (row.field[i]==null)
                                    break;
                                
                                string clean = row.field[i];
                                foreach (string sym in symbols) {
                                    if (clean.Contains(sym)) {
                                        unit[i] = sym;
                                    }
                                }
                            }
                            break;
                        // The first data row sets a unit only where the heading gave none, and
                        // always has its symbols removed from the values.
                        case 1:
                            for (int i = 0;i<row.field.Length;i++) {
                                if (row.field[i]==null)
                                    break;
                                string sclean = row.field[i];
                                foreach (string sym in symbols) {
                                    if (sclean.Contains(sym)) {
                                        if (unit[i]==null)
                                            unit[i] = sym;
                                        row.field[i] = row.field[i].Replace(sym, "");
                                    }
                                }
                            }
                            break;
                        default:
                            break;
                    }
                    
                    mergedata.Add(row);
                    
                    line_count++;
                }
            }
            } finally {
                data_infile.Close();
            }
            
            // An empty or all-blank file leaves nothing to merge.
            if (mergedata.Count == 0)
                return ret;
            
            // update our drop-down with our column headers.
            combobox[1].Items.Clear();
            
            // Non-null headings are listed in column order to be chosen as the merge key.
            foreach (string s in mergedata[0].field) {
                if (s!=null) {
                    combobox[1].Items.Add(s);
                }
            }
            
            combobox[1].SelectedIndex = 0;
            
            return true;
        }
        else {
            // A missing file leaves mergedata and the drop-down untouched and returns false.
            Console.WriteLine("File {0} not found! ", fn);
        }
        
        return ret;
    }
    
    private void button_action_Click (object sender, EventArgs e)
    {
        Button b = (Button) sender;
        
        switch (b.Name) {
            case "select":
                OpenFileDialog openFileDialog1 = new OpenFileDialog();
                
                try
                {
                    openFileDialog1.Filter = "CSV (*.csv;*.txt)|*.csv;*.txt";
                    openFileDialog1.FilterIndex = 0;
                    openFileDialog1.RestoreDirectory = true;
    
                    if(openFileDialog1.ShowDialog() == DialogResult.OK)
                    {
                        // Only the path is parsed; the label shows the bare file name.
                        string fn = openFileDialog1.FileName;
                        // Update our screen
                        chosenLabel.Text = openFileDialog1.SafeFileName;
                        // A new file needs a new Check before Merge
                        mButton[2].Enabled = false;
                        // Open the file
                        if (open_media(fn)==true) {
                            // We have a start point, let the user select the button!
                            mButton[1].Enabled = true;
                            // Controls unlock only after a successful load; a failed load leaves
                            // them as they were.
                            combobox[0].Enabled = true;
                            combobox[1].Enabled = true;
                        }
                    }
                }
                finally
                {
                    if (openFileDialog1 != null)
                        openFileDialog1.Dispose();
                }
                break;
            case "check":
                {
                    
                    // Check number of matches
                    int i1 = combobox[0].SelectedIndex;
                    // Builds a distinct list of the merge file's key cells, skipping its header
                    // row.
                    int i2 = combobox[1].SelectedIndex;
                    
                    bool ignore = true;
                    List<string> matchcode = new List<string>();
                    
                    foreach (Row r in mergedata) {
                        // Skip first row
                        if (ignore) {
                            ignore = false;
                            continue;
                        }
                        
                        // Add our codes to an array
                        if (!matchcode.Contains(r.field[i2]))
                            matchcode.Add(r.field[i2]);
                    }
                    // Reset ignore
                    
                    int row_count = 0;
                    // Counts current data rows, header excluded, whose key cell equals a listed
                    // key by ordinal string ==. With keys A and B and current keys A, C and B, the
                    // label reads 2 of 3 matches.
                    int matchc = 0;
                    ignore = true;
                    // Compare against current set.
                    foreach (Row r in mydata) {
                        // Skip first row
                        if (ignore) {
                            ignore = false;
                            continue;
                        }
                        
                        bool found = false;
                        foreach (string s in matchcode) {
                            // Equal text, as Merge links on.
                            if (r.field[i1] == s) {
                                found = true;
                                break;
                            }
                        }
                        if (found)
                            matchc++;
                        
                        row_count++;
                    }
                    
                    infoLabel.Text = matchc + " of " + row_count + " matches";
                    // Zero matches keeps Merge disabled and shows the result in red; any match
                    // enables it in green.
                    if (matchc == 0) {
                        // Completely nonsense, don't let the user overwrite the living daylights out of their data
                        mButton[2].Enabled = false;
                        infoLabel.ForeColor = Color.Red;
                    }
                    else {
                        mButton[2].Enabled = true;
                        infoLabel.ForeColor = Color.Green;
                    }
                    
                    break;
                }
            case "merge":
                {
                    int i1 = combobox[0].SelectedIndex;
                    int i2 = combobox[1].SelectedIndex;
                    
                    // find the last available field in our current data
                    int last_field = -1;
                    int j;
                    // Finds the first null slot in the current header, the first free column; with
                    // no null among all 100 slots last_field stays -1 and Merge does nothing.
                    for (j = 0; j < mydata[0].field.Length; j++) {
                       
                            if (mydata[0].field[j] == null) {
                                if (last_field!=-1)
                                    break;
                                    
                                last_field = j;
                                break;
                            }
                           

                    }
                    
                    if (last_field!=-1) {
                        int k = 0;
                        // Add our data to that field
                        // Copy our setup part of the merge clone
                        for (j = 0; j < mergedata[0].field.Length; j++) {
                             if (mergedata[0].field[j] == null)
                                break;
                            
                             if (j!=i2) {
                                // Replace our merged header
                                mydata[0].field[last_field + k] = mergedata[0].field[j];
                                // Update our units
                                Row.unit[last_field + k] = unit[j];
                                k++;
                             }
                        }
                        
                        // We're going to assume that our first line is the header row - users can double check this gets it right.
                        for (int i = 1; i < mydata.Count; i++) {
                            // Look for merge data
                            bool found = false;
                            foreach (Row rm in mergedata) {
                                if (rm == null)
                                    break;
                                
                                if (mydata[i].field[i1] == rm.field[i2]) {
                                    found = true;
                                    int k2 = 0;
                                    // Add our merged data.v
                                    for (j = 0; j < rm.field.Length; j++) {
                                        if (rm.field[j] == null)
                                            break;
                                        
                                        if (j != i2) {
                                            // Values go into the same slots the headings took,
                                            // skipping the key column so both counters stay in
                                            // step.
                                            mydata[i].field[last_field + k2] = rm.field[j];
                                            k2++;
                                        }
                                    }
                                    break;
                                }
                            }
                            
                            // We'll still need some sort of blank line for each row, so in the event of a failed merge, add empty fields for each merge
                            if (!found) {
                                int k2 = 0;
                                for (j = 0; j < mergedata[0].field.Length; j++) {
                                    if (mergedata[0].field[j]==null)
                                        break;
                                        
                                    if (j!=i2) {
                                        mydata[i].field[last_field + k2] = "";
                                        k2++;
                                    }
                                }
                            }
                        }
                       
                        // The caller's rows have been changed in place by this point; the dialog
                        // then closes.
                        this.success = true;
                        this.Close();
                    }
                    break;
                }
            default:
                break;
        }
    }
    
}
