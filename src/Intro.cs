/*
 * Builds a fixed-size welcome dialog with a randomly chosen tip, a home page button, a support
 * message and an image button. The image is picked at random from the assembly's embedded PNG
 * resources. Controls are laid out top to bottom, each placed at the previous control's Top plus
 * Height, and the form's height is finally trimmed to end just below the image button. Both
 * buttons share one click handler that tells them apart by Name and opens a web address through
 * the shell, while the resize handler keeps the image button centred.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics;
using System.IO;

public class Intro : Form {
    
    /// <summary>
    /// Held as a field so the SizeChanged handler can recentre it after the constructor has run.
    /// </summary>
    Button adbutton;
    
    /// <summary>
    /// Sized for exactly five tips, all filled in the constructor; its Length bounds the random
    /// pick.
    /// </summary>
    private String[] tips = new String[5];
    /// <summary>
    /// One generator serves both the tip choice and the picture choice.
    /// </summary>
    private Random rnd = new Random();
    
    public Intro()
    {
        this.Text = "Data Bonder - Welcome";
        this.ClientSize = new Size(480, 335);
        
        Font fb = new Font("Arial", 14, FontStyle.Bold);
        Font f = new Font("Arial", 12);
        
        this.FormBorderStyle = FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.StartPosition = FormStartPosition.CenterParent;
        // From here on, any change to the client area recentres adbutton through the handler.
        this.SizeChanged += new System.EventHandler(this.Form1_SizeChanged);

        tips[0]  = "Count charts collect the number of times a words or phrase\noccurs in a column. They can be used to see how many rows\ncontain a specific item.";
        tips[1]  = "Use Edit > Copy to put a graph into the Clipboard for use in\ndocuments and emails.";
        tips[2]  = "Comparison charts can show multiple columns of data on a\nsingle bar or line chart. Useful for viewing year on year\nnumbers.";
        tips[3]  = "If when you load your data, the graph looks a bit odd\nor flat, try selecting from the other graph menu.";
        tips[4]  = "Use the merge option to include data from another CSV file";
        
       	// The upper bound of Next is exclusive, so tip is 0 to 4 and always indexes a filled
       	// entry.
       	int tip = rnd.Next(0, tips.Length);
       	
        Label glbl = new Label();
        glbl.Width = this.ClientRectangle.Width;
        glbl.Font = fb;
        glbl.Text = "Tip";
        glbl.Top = 10;
        glbl.Left = 10;
        this.Controls.Add(glbl);

        Label infostatic = new Label();
        infostatic.Font = f;
        infostatic.Width = this.ClientRectangle.Width;
        infostatic.Text = tips[tip];
        infostatic.Left = 10;
        // Stacking starts here: each control's Top is the previous control's Top plus its Height.
        infostatic.Top = glbl.Top + glbl.Height;
        infostatic.AutoSize = true;
        this.Controls.Add(infostatic);

        Label hplbl = new Label();
        hplbl.Width = this.ClientRectangle.Width;
        hplbl.Font = fb;
        hplbl.Text = "Home Page";
        hplbl.Left = 10;
        // infostatic.Height is its auto-sized height for the multi-line tip, so the heading sits
        // 20 pixels below however many lines the tip has.
        hplbl.Top = infostatic.Top + infostatic.Height + 20;
        
        this.Controls.Add(hplbl);

        Label lbl = new Label();
        lbl.Font = f;
        lbl.AutoSize = true;
        lbl.Text = "Click the button below to find updates and more applications!";
        lbl.Top = hplbl.Top + hplbl.Height;
        lbl.Left = 10;
        this.Controls.Add(lbl);

 
        Button button = new Button();
        // The click handler switches on this Name, so it must match a case label there.
        button.Name = "quatatra";
        button.Text = "http://quatatra.example";
        button.Font = f;
        button.AutoSize = true;
        button.Top = lbl.Top + lbl.Height;
        button.Left = 10;
        button.Click += new System.EventHandler(this.NewButton_Click);
        
        this.Controls.Add(button);

        Label supportlbl = new Label();
        supportlbl.Width = this.ClientRectangle.Width;
        supportlbl.Font = fb;
        supportlbl.Text = "Support This Application";
        supportlbl.Top = button.Top + button.Height + 20;
        supportlbl.Left = 10;
        
        this.Controls.Add(supportlbl);

        Label splbl = new Label();
        splbl.Font = f;
        
        splbl.Width = this.ClientRectangle.Width-20;
        // A MaximumSize height of 0 leaves the height unbounded, so the auto-sized label wraps at
        // the client width minus 20 and grows downward.
        splbl.MaximumSize = new Size(this.ClientRectangle.Width-20, 0);
        splbl.AutoSize = true;
        splbl.Text += "Save money shopping online with the UK's";
        splbl.Text += " leading cashback website! Click the button below to find out more!";
        splbl.Top = supportlbl.Top + supportlbl.Height;
        splbl.Left = 10;
        this.Controls.Add(splbl);
        
        Assembly _assembly = Assembly.GetExecutingAssembly();
        List<string> picture_list = new List<string>();
        
        string[] all_resources;
        all_resources = _assembly.GetManifestResourceNames();
        
        // The match is on the ".png" suffix and is case-sensitive, so other embedded resources are
        // ignored.
        foreach (string s in all_resources) {
            if (s.EndsWith(".png")) {
                picture_list.Add(s);
            }
        }
        
        {
            // At least one PNG resource must be embedded; with none, Next(0, 0) returns 0 and
            // indexing the empty list throws.
            string res_name = picture_list[rnd.Next(0, picture_list.Count)];
            Console.WriteLine("Pic:{0}", res_name);
            Stream s = _assembly.GetManifestResourceStream(res_name);
            
            Bitmap myimage = new Bitmap(s);
            
            adbutton = new Button();
            adbutton.Name = "playasia";
            adbutton.BackgroundImage = myimage;
            adbutton.Width = myimage.Width;
            adbutton.Height = myimage.Height;
            // Centres the button horizontally, for example a 300-pixel-wide image in the 480-pixel
            // client area gets Left (480 - 300) / 2 = 90.
            adbutton.Left = (ClientSize.Width-adbutton.Width )/2;
            adbutton.Top = splbl.Top + splbl.Height + 10;
            adbutton.Click += new System.EventHandler(this.NewButton_Click);
            this.Controls.Add(adbutton);
            
            // Keeps the width at 480 but resets the height to end 10 pixels below the image
            // button.
            this.ClientSize = new System.Drawing.Size(480, adbutton.Top + adbutton.Height + 10);
        }
    }
    // Resize Panel
    void Form1_SizeChanged(object sender, EventArgs e)
    {
        // Keep the button centred
        adbutton.Left = (ClientSize.Width-adbutton.Width )/2;
    }

    public void update ()
    {
    }
    /// <summary>
    /// Hands the address to the shell so the system's default handler opens it; any exception from
    /// starting it is turned into a false return.
    /// </summary>
    bool openwebpage(string myurl)
    {
        try {
            ProcessStartInfo sInfo = new ProcessStartInfo(myurl);
            // Shell execution is what lets a web address, rather than an executable path, be
            // started.
            sInfo.UseShellExecute = true;
            Process.Start(sInfo);
            
        }catch {
            // we failed to start the process - tell the caller
            return false;
        }
        return true;
        
    }
    private void NewButton_Click (object sender, EventArgs e)
    {
        // Only Button controls are wired to this handler, so the cast holds; a Name with no case
        // does nothing.
        Button b = (Button) sender;
        
        switch (b.Name) {
            case "quatatra":
                openwebpage("http://quatatra.example");
                break;
            case "playasia":
                // Grab our affiliate url
                openwebpage("https://www.topcashback.co.uk/ref/quatatra");
                break;
            case "start":
                this.Close();
                break;
        }
    }
    
}
