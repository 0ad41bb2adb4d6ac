/*
 * Loads a comma-separated file into a list of rows, with the first row as headings, and draws
 * charts of it into a bitmap shown in a picture box inside a scrolling panel. Menu clicks, dropped
 * files and a command-line path set the chosen chart in mysettings and call go_graph. go_graph
 * resizes the panel, rebuilds the generated controls on the left only when their kind changes, and
 * then calls one drawing method. Counting charts tally each distinct value of one column among
 * rows that pass the filter boxes. Comparison charts plot the numeric cells of the ticked columns
 * row by row, and the scatter chart plots one column against another. The drawing methods read the
 * generated controls, the visible list and the bitmap size, so the controls and the bitmap must be
 * in place before any drawing.
 */
using System;
using System.Drawing;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using System.Text;
 
/// <summary>
/// Main builds one of these with the first command-line argument as the file path, or an empty
/// string when there is none.
/// </summary>
public class DataBonder:Form {
	/// <summary>
	/// These strings make up the window title and the watermark text drawn on the charts.
	/// </summary>
	const string prog_name = "Data Bonder";
	const string prog_desc = "Data Analysis Tool";
	const string prog_author = "by quatatra";
	const string prog_version = "0.4c (13/05/2023)";
	const string prog_url = "http://quatatra.example";
	/// <summary>
	/// The chart kind and the column indexes it plots. xaxis is read by the counting and
	/// single-line charts, and both axes by the scatter chart; line_vertical and compare_horizontal
	/// take no column from here.
	/// </summary>
	struct Settings {
		public Graphtype graph;
		public int xaxis;
		public int yaxis;
	};
	/// <summary>
	/// Each value except NONE selects one branch of go_graph's switch. NONE draws nothing there, so
	/// only the panel is resized.
	/// </summary>
	enum Graphtype {
		BARV,
		BARH,
		COMPAREH,
		PIE,
		LINE,
		SINGLELINE,
		SCATTER,
		NONE,
	};

	/// <summary>
	/// Records which set of controls groupbox1 holds. Each builder returns early when it already
	/// matches, so ticks, filter entries and selections survive a redraw. Setting currentui to
	/// NONE, as done after a load or merge, forces the next builder call to rebuild from the
	/// heading row.
	/// </summary>
	enum UItype {
		COUNT,
		COMPARE,
		SCATTER,
		NONE,
	}

	/// <summary>
	/// Set by the menus, the Go button and file loads, and read by go_graph to pick the chart.
	/// </summary>
	Settings mysettings;
	UItype currentui = UItype.NONE;

	// visuals
	MenuStrip menuStrip1 = new MenuStrip();
	ToolStripMenuItem fileToolStripMenuItem = new ToolStripMenuItem();
	ToolStripMenuItem openToolStripMenuItem = new ToolStripMenuItem();
	ToolStripMenuItem infoToolStripMenuItem = new ToolStripMenuItem();
	ToolStripMenuItem quitToolStripMenuItem = new ToolStripMenuItem();
	ToolStripMenuItem graphToolStripMenuItem = new ToolStripMenuItem();
	ToolStripMenuItem barvToolStripMenuItem = new ToolStripMenuItem();
	ToolStripMenuItem barhToolStripMenuItem = new ToolStripMenuItem();
	ToolStripMenuItem lineToolStripMenuItem = new ToolStripMenuItem();
	ToolStripMenuItem compareToolStripMenuItem = new ToolStripMenuItem();
	ToolStripMenuItem linecompToolStripMenuItem = new ToolStripMenuItem();
	ToolStripMenuItem barcompToolStripMenuItem = new ToolStripMenuItem();
	ToolStripMenuItem scatterToolStripMenuItem = new ToolStripMenuItem();
	ToolStripMenuItem toolsToolStripMenuItem = new ToolStripMenuItem();
	ToolStripMenuItem viewToolStripMenuItem = new ToolStripMenuItem();
	ToolStripMenuItem mergeToolStripMenuItem = new ToolStripMenuItem();
	ToolStripMenuItem debugToolStripMenuItem = new ToolStripMenuItem();
	ToolStripMenuItem helpToolStripMenuItem = new ToolStripMenuItem();
	ToolStripMenuItem aboutToolStripMenuItem = new ToolStripMenuItem();
	ToolStripMenuItem editToolStripMenuItem = new ToolStripMenuItem();
	ToolStripMenuItem copyToolStripMenuItem = new ToolStripMenuItem();
	Panel graphPanel;
        
    /// <summary>
    /// Pixels kept free above and below the plot area, for the title at y=20 and for the x labels
    /// and axis title.
    /// </summary>
    int margintop = 60, marginbottom = 64;

	//internal data
	List<Row> mydata = new List<Row>();
	/// <summary>
	/// Column indexes the comparison charts plot. compare_buttons fills it with every column after
	/// 0, the Update button refills it from the ticks, and remove_ui empties it.
	/// </summary>
	List<int> visible = new List<int>();

	// count
	ComboBox combobox1, combobox2;
	
	// searches: a slot for each of a Row's 100 columns, and for the labels and button after them
	CheckBox[] fieldTick = new CheckBox[100];
	/// <summary>
	/// Two slots more than columns, because field_buttons adds a "Count:" and a "Where:" label
	/// before one label for each heading.
	/// </summary>
	Label[] andLabel = new Label[102];
	/// <summary>
	/// Indexed by column. A non-empty text makes the counting charts keep only rows whose cell in
	/// that column equals the text exactly, with case counted.
	/// </summary>
	TextBox[] andText = new TextBox[100];
	/// <summary>
	/// Indexed by column. Item 0 is the column's heading, so only a selection past it filters rows.
	/// </summary>
	ComboBox[] andCombo = new ComboBox[100];
	/// <summary>
	/// Slot 0 holds the Go button. compare_buttons stores its Update button after the last
	/// checkbox, up to index 100.
	/// </summary>
	Button[] fButton = new Button[101];

	// graph
	GroupBox groupbox1;
	/// <summary>
	/// Replaced on every go_graph call. The drawing methods take their layout width and height from
	/// it.
	/// </summary>
	public Bitmap bimage;
	/// <summary>
	/// Height for the charts that grow with their data, taken from bar_horizontal_height or
	/// compare_horizontal_height just before the bitmap is made.
	/// </summary>
	int bmp_height = 400;
	PictureBox pictureBox;
	Font drawFont = new Font("Arial", 12);
	/// <summary>
	/// Bar charts fill the largest value green, the smallest red and all others yellow.
	/// </summary>
	SolidBrush greenBrush = new SolidBrush(Color.FromArgb(255, 128, 255, 128));
	SolidBrush redBrush = new SolidBrush(Color.FromArgb(255, 255, 128, 128));
	SolidBrush yellowBrush = new SolidBrush(Color.Yellow);
	SolidBrush grayBrush = new SolidBrush(Color.FromArgb(255, 192, 192, 192));
	SolidBrush titleBrush = new SolidBrush(Color.Black);
	SolidBrush xBrush = new SolidBrush(Color.Green);
	SolidBrush yBrush = new SolidBrush(Color.Blue);
	SolidBrush topBrush = new SolidBrush(Color.Red);
	Pen grayPen = new Pen(Color.FromArgb(255, 224, 224, 224), 1);
	Pen blackPen = new Pen(Color.Black, 1);
	Pen bluePen = new Pen(Color.Blue, 1);
	Pen redPen = new Pen(Color.Red, 1);
	/// <summary>
	/// Five colours that the line chart cycles through, one per plotted column. compare_buttons
	/// colours the tick labels in the same order, so with every box ticked a label's colour matches
	/// its line.
	/// </summary>
	Pen[] linePen = new Pen[5];
	SolidBrush[] dotBrush = new SolidBrush[5];

	/// <summary>
	/// Resize fires many times during a drag, so the redraw waits for ResizeEnd. Maximising and
	/// restoring are caught in Form1Resize through maxed, which tracks the last window state seen.
	/// </summary>
	bool sizing; // resize hack
	bool maxed; // resize hack

	/// <summary>
	/// Builds the menus, the chart panel, the picture box and the control group. When a path is
	/// given and loads, it then opens the comparison bar chart.
	/// </summary>
	public DataBonder(string myfile) {
		// open_media replaces this title with the loaded file's path.
		Text = prog_name + " " + prog_version + " " + prog_author + " [" + prog_url + "]";
		FormClosed += new FormClosedEventHandler(Form1Close);
		Shown += new EventHandler(Form1_Shown);

		// drag and drop enable
		AllowDrop = true;
		// Only file drops are accepted, and each one is loaded through the same path as File >
		// Open.
		DragEnter += new DragEventHandler(Form1_DragEnter);
        DragDrop += new DragEventHandler(Form1_DragDrop);

		// main form
		ClientSize = new Size(640, 480);

		// menu
        menuStrip1.Items.AddRange(new ToolStripItem[] {
            fileToolStripMenuItem,
            editToolStripMenuItem,
            graphToolStripMenuItem,
            compareToolStripMenuItem,
            toolsToolStripMenuItem,
            debugToolStripMenuItem,
            helpToolStripMenuItem});
		menuStrip1.Location = new Point(0, 0);
		menuStrip1.Name = "menuStrip1";
		menuStrip1.Text = "menuStrip1";

		// file menu
        fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            openToolStripMenuItem,
            quitToolStripMenuItem});
        fileToolStripMenuItem.Name = "fileToolStripMenuItem";
        fileToolStripMenuItem.Text = "&File";
        openToolStripMenuItem.Name = "openToolStripMenuItem";
        openToolStripMenuItem.Text = "Open...";
		openToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.O | System.Windows.Forms.Keys.Control;
        // Every item routes to actionPerformed, which dispatches mostly on the item's Text.
        // Changing a Text here needs the same change in its case there.
        openToolStripMenuItem.Click += new EventHandler(actionPerformed);
        quitToolStripMenuItem.Name = "quitToolStripMenuItem";
        quitToolStripMenuItem.Text = "Quit";
		quitToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F4 | System.Windows.Forms.Keys.Alt;
        quitToolStripMenuItem.Click += new EventHandler(actionPerformed);

		// edit menu
       editToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            copyToolStripMenuItem
            });
        editToolStripMenuItem.Name = "editToolStripMenuItem";
        editToolStripMenuItem.Text = "&Edit";
        copyToolStripMenuItem.Name = "copyToolStripMenuItem";
        copyToolStripMenuItem.Text = "Copy";
		copyToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.C | System.Windows.Forms.Keys.Control;
        copyToolStripMenuItem.Click += new EventHandler(actionPerformed);

		// graph menu
        graphToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            barvToolStripMenuItem,
            barhToolStripMenuItem,
            lineToolStripMenuItem
            });
        graphToolStripMenuItem.Name = "graphToolStripMenuItem";
        graphToolStripMenuItem.Text = "&Count";
        barvToolStripMenuItem.Name = "barvToolStripMenuItem";
        barvToolStripMenuItem.Text = "Bar (Vertical)";
        barvToolStripMenuItem.Click += new EventHandler(actionPerformed);
        barhToolStripMenuItem.Name = "barhToolStripMenuItem";
        barhToolStripMenuItem.Text = "Bar (Horizontal)";
        barhToolStripMenuItem.Click += new EventHandler(actionPerformed);
        lineToolStripMenuItem.Name = "lineToolStripMenuItem";
        lineToolStripMenuItem.Text = "Single Line";
        lineToolStripMenuItem.Click += new EventHandler(actionPerformed);

		// compare menu
	    compareToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            linecompToolStripMenuItem,
            barcompToolStripMenuItem,
            scatterToolStripMenuItem});
        compareToolStripMenuItem.Name = "compareToolStripMenuItem";
        compareToolStripMenuItem.Text = "&Compare";
        linecompToolStripMenuItem.Name = "linecompToolStripMenuItem";
        linecompToolStripMenuItem.Text = "Line";
        linecompToolStripMenuItem.Click += new EventHandler(actionPerformed);
        barcompToolStripMenuItem.Name = "barcompToolStripMenuItem";
        // This shares its Text with the Count menu's horizontal bar item, so actionPerformed tells
        // the two apart by Name.
        barcompToolStripMenuItem.Text = "Bar (Horizontal)";
        barcompToolStripMenuItem.Click += new EventHandler(actionPerformed);
        scatterToolStripMenuItem.Name = "scatterToolStripMenuItem";
        scatterToolStripMenuItem.Text = "Scatter";
        scatterToolStripMenuItem.Click += new EventHandler(actionPerformed);

		// tools menu
		toolsToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            viewToolStripMenuItem,
            mergeToolStripMenuItem});
        toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
        toolsToolStripMenuItem.Text = "&Tools";
        viewToolStripMenuItem.Name = "viewToolStripMenuItem";
        viewToolStripMenuItem.Text = "View";
        viewToolStripMenuItem.Click += new EventHandler(actionPerformed);
        mergeToolStripMenuItem.Name = "mergeToolStripMenuItem";
        mergeToolStripMenuItem.Text = "Merge";
        mergeToolStripMenuItem.Click += new EventHandler(actionPerformed);

		// debug menu
		debugToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            infoToolStripMenuItem});
        debugToolStripMenuItem.Name = "debugToolStripMenuItem";
        debugToolStripMenuItem.Text = "&Debug";
        infoToolStripMenuItem.Name = "infoToolStripMenuItem";
        infoToolStripMenuItem.Text = "Information";
        infoToolStripMenuItem.Click += new EventHandler(actionPerformed);

		// help menu
		helpToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            aboutToolStripMenuItem});
        helpToolStripMenuItem.Name = "helpToolStripMenuItem";
        helpToolStripMenuItem.Text = "&Help";
		aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
		aboutToolStripMenuItem.Text = "About";
		aboutToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F1;
		aboutToolStripMenuItem.Click += new EventHandler(actionPerformed);

		// add to form
		Controls.Add(menuStrip1);

		// main panel
		graphPanel = new Panel();
		// go_graph sets this panel's size again on each draw, from the window's client size.
		graphPanel.Location = new Point(200, 32);
		graphPanel.Name = "Panel1";
		graphPanel.TabIndex = 0;
		graphPanel.Size = new Size(400, 400);
		graphPanel.AutoScroll = true;
		Controls.Add(graphPanel);
		graphPanel.Paint += new PaintEventHandler(graphPanel_Paint);
		
		// bitmap
		int graphwidth = ClientSize.Width - graphPanel.Left - 40;
		int graphheight = ClientSize.Height - graphPanel.Top - 40;
		bimage = new Bitmap(graphwidth, graphheight);
		pictureBox = new PictureBox();
		pictureBox.Image = bimage;
		pictureBox.Size = new Size(graphwidth, graphheight);
		// AutoSize makes the picture box take the size of each new image, so a chart taller than
		// the panel can be scrolled, since the panel has AutoScroll.
		pictureBox.SizeMode = PictureBoxSizeMode.AutoSize;
		graphPanel.Controls.Add(pictureBox);
        Resize += new EventHandler(Form1Resize);
        ResizeEnd += new EventHandler(Form1ResizeEnd);

		// user interface panel container
		groupbox1 = new GroupBox();
		groupbox1.Location = new Point(8, 32);
		groupbox1.Size = new Size(180, 400);
		groupbox1.Text = "Controls";
		Controls.Add(groupbox1);

		// populate the pens and brushes for the line graph
		linePen[0] = new Pen(Color.Green, 1f);
		linePen[1] = new Pen(Color.Magenta, 1f);
		linePen[2] = new Pen(Color.Blue, 1f);
		linePen[3] = new Pen(Color.Orange, 1f);
		linePen[4] = new Pen(Color.Red, 1f);
		dotBrush[0] = new SolidBrush(Color.Green);
		dotBrush[1] = new SolidBrush(Color.Magenta);
		dotBrush[2] = new SolidBrush(Color.Blue);
		dotBrush[3] = new SolidBrush(Color.Orange);
		dotBrush[4] = new SolidBrush(Color.Red);

		// disable some parts of the menu
		SetGraphMenu(false);

		// default
		mysettings.graph = Graphtype.NONE;

		// The && skips open_media for an empty path. A successful load resets currentui so the
		// controls are rebuilt for the new columns, and starts with the comparison bar chart using
		// column 0 for its labels.
		if((myfile != "") && (open_media(myfile))) {
                currentui = UItype.NONE;
                mysettings.graph = Graphtype.COMPAREH;
                mysettings.xaxis = 0;
                go_graph();
        }
	}

	// accept drag and drop
    private void Form1_DragEnter(object sender, DragEventArgs e) {
        // Data that is not a file list leaves the effect at none, so the drop is refused.
        if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
            e.Effect = DragDropEffects.Copy;
        }
    }
    /// <summary>
    /// Tries each dropped path in order and stops at the first one that loads. Later paths are
    /// ignored.
    /// </summary>
    private void Form1_DragDrop(object sender, DragEventArgs e) {
        string[] docPath =  (string[]) e.Data.GetData(DataFormats.FileDrop);
        foreach (string dropfile in docPath) {
            Console.WriteLine("Laoding: {0}", dropfile);
            if((dropfile != "") && (open_media(dropfile))) {
                currentui = UItype.NONE;
                mysettings.graph = Graphtype.COMPAREH;
                mysettings.xaxis = 0;
                go_graph();
                break;
            }
          }
    }

    // graphics
	public void Form1Resize(object sender, EventArgs e) {
		// Marks that a real size change happened, so the next ResizeEnd redraws.
		sizing = true;
		// Maximising and restoring are redrawn here at once, because only a change between Normal
		// and Maximized, as tracked by maxed, triggers it.
		if(maxed) {
			if(WindowState == FormWindowState.Normal) {
				maxed = false;
        		go_graph();
			}
		} else {
			if(WindowState == FormWindowState.Maximized) {
				maxed = true;
        		go_graph();
			}
		}

	}
	public void Form1ResizeEnd(object sender, EventArgs e) {
		// Moving the window also raises ResizeEnd. A move with no Resize leaves sizing false, so
		// no redraw is done.
		if(!sizing) return;
		sizing = false;
        go_graph();
	}
	/// <summary>
	/// Left empty: the picture box inside the panel paints the chart image itself.
	/// </summary>
	private void graphPanel_Paint(object sender, System.Windows.Forms.PaintEventArgs e) {
    }
    /// <summary>
    /// Shows the Intro dialog as a modal window once the main window has first appeared.
    /// </summary>
    private void Form1_Shown(object sender, EventArgs e) {
    	Intro intro = new Intro();
    	intro.ShowDialog();
	}
   
	public void Form1Close(Object sender, EventArgs e) {
	}

	// UI
	public void ClearMenuTicks() {
		// go_graph calls this before ticking the item of the chart it draws, so only one chart
		// item is checked at a time.
		barvToolStripMenuItem.Checked = false;
		barhToolStripMenuItem.Checked = false;
		lineToolStripMenuItem.Checked = false;
        linecompToolStripMenuItem.Checked = false;
		barcompToolStripMenuItem.Checked = false;
		scatterToolStripMenuItem.Checked = false;
	}
	/// <summary>
	/// File &gt; Open, Quit, Information and About stay enabled, so a file can be loaded before
	/// anything else.
	/// </summary>
	public void SetGraphMenu(bool state) {
		copyToolStripMenuItem.Enabled = state;
		barvToolStripMenuItem.Enabled = state;
		barhToolStripMenuItem.Enabled = state;		
		lineToolStripMenuItem.Enabled = state;		
        linecompToolStripMenuItem.Enabled = state;
		barcompToolStripMenuItem.Enabled = state;
		scatterToolStripMenuItem.Enabled = state;
		mergeToolStripMenuItem.Enabled = state;
		viewToolStripMenuItem.Enabled = state;
	}

	// start main menu handling

	public void actionPerformed(object sender, EventArgs e) {
		// Two switches run in turn. The first, by Name, handles the two items that share the Text
		// "Bar (Horizontal)". That Text matches no case in the second switch, which dispatches on
		// the Text of every other item.
		ToolStripMenuItem item = sender as ToolStripMenuItem;
		string s = item.Text;

		switch(item.Name) {
			case "barcompToolStripMenuItem":
				mysettings.graph = Graphtype.COMPAREH;
				go_graph();
				break;
			case "barhToolStripMenuItem":
				mysettings.graph = Graphtype.BARH;
				go_graph();
				break;
		}

		switch(s) {
			case "Open...":
				// The finally block disposes the dialog whether or not a file was chosen or
				// loading threw.
				OpenFileDialog openFileDialog1 = new OpenFileDialog();
				try {
					openFileDialog1.Filter = "CSV (*.csv;*.txt)|*.csv;*.txt";
					openFileDialog1.FilterIndex = 0;
					openFileDialog1.RestoreDirectory = true;
					if (openFileDialog1.ShowDialog() == DialogResult.OK) {
						string myfile = openFileDialog1.FileName;
						// Open starts with the horizontal count bar chart on column 0, where a
						// dropped file or a command-line path starts with the comparison bar
						// chart.
						if((myfile != "") && (open_media(myfile))) {
        				    currentui = UItype.NONE;
							mysettings.graph = Graphtype.BARH;
							mysettings.xaxis = 0;
							go_graph();
						}
					}
				} finally {
					if (openFileDialog1 != null) openFileDialog1.Dispose();
				}
				break;
			case "Bar (Vertical)":
				mysettings.graph = Graphtype.BARV;
				go_graph();
				break;
			case "Line":
				mysettings.graph = Graphtype.LINE;
				go_graph();
				break;
			case "Single Line":
				mysettings.graph = Graphtype.SINGLELINE;
				go_graph();
				break;
			case "Scatter":
				mysettings.graph = Graphtype.SCATTER;
				go_graph();
				break;
			case "Copy":
				// Puts the current chart bitmap on the clipboard.
				Clipboard.SetImage(pictureBox.Image);
				break;
			case "Information":
				// Calls show on each loaded row, heading row first.
				foreach (Row r in mydata) r.show();
				break;
			case "View":
				// The menu item is enabled only after a load. A file with a single line shows its
				// headings with empty cells.
				View v = new View(mydata[0],(mydata.Count > 1) ? mydata[1] : new Row());
				v.ShowDialog();
				break;
			case "Merge":
				// Merge is given the same list, so a successful merge changes mydata in place.
				// Resetting currentui makes the next draw rebuild the controls from the heading
				// row.
				Merge m = new Merge(mydata);
				m.ShowDialog();
				if(m.success) {
					MessageBox.Show("Data merge complete!");
					currentui = UItype.NONE;
					go_graph();
				}
				break;
			case "About":
    			Intro intro = new Intro();
    			intro.ShowDialog();
				break;
			case "Quit":
				Close();
				break;
		}
	}

	// end main menu

	public void go_graph() {
		// The only route to drawing. It clears the menu ticks, sizes the panel, builds the right
		// controls, makes a fresh bitmap and calls the chart's drawing method.
		ClearMenuTicks();
		// A bitmap needs a pixel each way, and some charts are 40 px narrower than the panel.
		int graphwidth = Math.Max(ClientSize.Width - graphPanel.Left - 40, 41);
		int graphheight = Math.Max(ClientSize.Height - graphPanel.Top - 40, 1);
		graphPanel.Size = new Size(graphwidth, graphheight);
		// An empty file leaves no heading row to chart.
		if(mydata.Count == 0) return;

		// Only used to print the draw time to the console.
		Stopwatch sw = new Stopwatch();
		sw.Start();

		switch(mysettings.graph) {
			// compare_buttons must run first because it fills visible. The height depends on the
			// number of data rows times the number of visible columns, so the bitmap holds every
			// row and the panel scrolls.
			case Graphtype.COMPAREH:
				barcompToolStripMenuItem.Checked = true;
				compare_buttons();
				bmp_height = compare_horizontal_height();
				bimage = new Bitmap(graphwidth-40, bmp_height);
				compare_horizontal();
				pictureBox.Image = bimage;
			break;
			case Graphtype.BARH:
				barhToolStripMenuItem.Checked = true;
				// The filter controls must exist before the bars are counted, because the counting
				// and the height read andText and andCombo.
				field_buttons();
				// The height is 42 px for each value that passes the filters, so the bitmap is
				// made tall enough before drawing.
				bmp_height = bar_horizontal_height(mysettings.xaxis);
				bimage = new Bitmap(graphwidth-40, bmp_height);
				bar_horizontal(mysettings.xaxis);
				pictureBox.Image = bimage;
			break;
			case Graphtype.BARV:
				barvToolStripMenuItem.Checked = true;
				field_buttons();
				// The vertical charts fill the panel exactly, so their layout shrinks with the
				// window and never scrolls.
				bimage = new Bitmap(graphPanel.Width, graphPanel.Height);
				pictureBox.Image = bimage;
				bar_vertical(mysettings.xaxis);
			break;	

			// its just line but only for the selected fields
			case Graphtype.LINE:
                linecompToolStripMenuItem.Checked = true;
				compare_buttons();
				bimage = new Bitmap(graphPanel.Width, graphPanel.Height);
				pictureBox.Image = bimage;
                line_vertical(mysettings.xaxis);
			break;	
			case Graphtype.SINGLELINE:
				lineToolStripMenuItem.Checked = true;
				field_buttons();
				bimage = new Bitmap(graphPanel.Width, graphPanel.Height);
				pictureBox.Image = bimage;
                single_line_vertical(mysettings.xaxis);
			break;	
			case Graphtype.SCATTER:
				scatterToolStripMenuItem.Checked = true;
				// The Go button stores the chosen columns in mysettings, so a scatter opened from
				// the menu first draws with whatever columns are stored there.
				scatter_buttons();
				bimage = new Bitmap(graphPanel.Width, graphPanel.Height);
				pictureBox.Image = bimage;
                scatter(mysettings.xaxis, mysettings.yaxis);
			break;	
		}
		sw.Stop();
		Console.WriteLine("Draw time: {1} - {0}", mysettings.graph, sw.ElapsedMilliseconds);
		// The image objects were swapped above, so both controls are invalidated to repaint.
		pictureBox.Invalidate();
		graphPanel.Invalidate();
	}

// everything below here is to do with the interface around the bar chart
	// dynamically generate the user interface

	
	// clear it first of all
	public void remove_ui() {
		// Removes every generated control from the group box and nulls its slot. The drawing
		// methods treat a null filter slot as no filter, so stale filters from an earlier layout
		// cannot apply.
		if(combobox1 != null) { groupbox1.Controls.Remove(combobox1); combobox1 = null; }
		if(combobox2 != null) { groupbox1.Controls.Remove(combobox2); combobox2 = null; }

		for(int i=0; i<fButton.Length; i++) {
			if(fButton[i] != null) {
				groupbox1.Controls.Remove(fButton[i]);
				fButton[i] = null;
			}
		}
		for(int i=0; i<fieldTick.Length; i++) {
			if(fieldTick[i] != null) {
				groupbox1.Controls.Remove(fieldTick[i]);
				fieldTick[i] = null;
			}
		}
		for(int i=0; i<andLabel.Length; i++) {
			if(andLabel[i] != null) {
				groupbox1.Controls.Remove(andLabel[i]);			
				andLabel[i] = null;
			}
		}
		for(int i=0; i<andText.Length; i++) {
			if(andText[i] != null) {
				groupbox1.Controls.Remove(andText[i]);			
				andText[i] = null;
			}
		}
		for(int i=0; i<andCombo.Length; i++) {
			if(andCombo[i] != null) {
				groupbox1.Controls.Remove(andCombo[i]);			
				andCombo[i] = null;
			}
		}
		// compare_buttons refills this. Other layouts leave it empty.
		visible.Clear();
	}

	// SCATTER
	public void scatter_buttons() {
		// Builds two column pickers and a Go button for the scatter chart. It returns early when
		// they are already shown, so the chosen columns persist across redraws.
		if(currentui == UItype.SCATTER) return;
		currentui = UItype.SCATTER;	
		remove_ui();

		int vpos = 16;
		int nopos = 0;

		andLabel[nopos] = new Label();
		andLabel[nopos].Left = 12;
		andLabel[nopos].Top = vpos;
		andLabel[nopos].Text = "X Axis";
		groupbox1.Controls.Add(andLabel[nopos]);
		vpos += andLabel[nopos].Height;
		nopos++;

		// Column 0 is skipped, so a list position is one less than its column number.
		// button_action_Click adds 1 back for the scatter chart.
		bool first = true;
		combobox1 = new ComboBox();
		foreach(string s in mydata[0].field) {
			if(first == false) {
				if(s != null) {
					combobox1.Items.Add(s);
				}
			}
			first = false;
		}
		combobox1.Left = 12;
		combobox1.Top = vpos;
		combobox1.Name = "combo_"+vpos;
		combobox1.Width = 150;
		combobox1.Text = "Choose";
		// A file of one column leaves the combo boxes empty, with nothing to select.
		if(combobox1.Items.Count > 0) combobox1.SelectedIndex = 0;
		combobox1.DropDownStyle = ComboBoxStyle.DropDownList;
		groupbox1.Controls.Add(combobox1);
		vpos += 24;
		andLabel[nopos] = new Label();
		andLabel[nopos].Left = 12;
		andLabel[nopos].Top = vpos;
		andLabel[nopos].Text = "Y Axis";
		groupbox1.Controls.Add(andLabel[nopos]);
		vpos += andLabel[nopos].Height;
		nopos++;
		first = true;
		combobox2 = new ComboBox();
		foreach(string s in mydata[0].field) {
			if(first == false) {
				if(s != null) {
					combobox2.Items.Add(s);
				}
			}
			first = false;
		}
		combobox2.Left = 12;
		combobox2.Top = vpos;
		combobox2.Name = "combo_"+vpos;
		combobox2.Width = 150;
		combobox2.Text = "Choose";
		if(combobox2.Items.Count > 0) combobox2.SelectedIndex = 0;
		combobox2.DropDownStyle = ComboBoxStyle.DropDownList;
		groupbox1.Controls.Add(combobox2);
		vpos += 24;

		// button_action_Click splits this Name at '_'. "button" selects the branch that reads the
		// combo boxes, and the number after it must parse as an integer.
		fButton[0] = new Button();
		fButton[0].Left = 12;
		fButton[0].Top = vpos;
		fButton[0].Name = "button_0";
		fButton[0].Width = 150;
        fButton[0].Text = "Go!";
        fButton[0].Click += new System.EventHandler(button_action_Click);
        groupbox1.Controls.Add(fButton[0]);
		// Shrinks or grows the group box to end 16 px below the button.
		groupbox1.Height = fButton[0].Top + fButton[0].Height + 16;
	}

	/// <summary>
	/// Counts the distinct non-empty values in column fn over all rows, with the heading row
	/// included. For a heading "Colour" over "red", "red", "blue" and "", it returns 3. Each value
	/// is checked against a list, so the cost grows with rows times distinct values.
	/// </summary>
	public int unique_count(int fn) {
		List<string> lc = new List<string>();
		for(int i=0; i < mydata.Count; i++) {
			string s = mydata[i].field[fn];
			if( (s == null) || (s.Length == 0) ) continue;
			if(!lc.Contains(s)) lc.Add(s);
		}
		return(lc.Count);
	}

	/// <summary>
	/// Builds the Count column picker, one filter per non-empty heading, and a Go button. It
	/// returns early when this layout is already shown, so typed filters persist across redraws.
	/// </summary>
	public void field_buttons() {
		if(currentui == UItype.COUNT) return;
		currentui = UItype.COUNT;
		remove_ui();
		if(mydata.Count > 0) {
			Font fontsized = new Font(Control.DefaultFont, FontStyle.Bold);
			int nopos = 0;

			andLabel[nopos] = new Label();
			andLabel[nopos].Left = 12;
			andLabel[nopos].Top = 16;
			andLabel[nopos].Font = fontsized;
			andLabel[nopos].Text = "Count:";
			andLabel[nopos].Height = 14;
			groupbox1.Controls.Add(andLabel[nopos]);
			nopos++;

			// Lists every non-null heading from column 0, so a list position equals its column
			// number as long as no heading before it is null.
			combobox1 = new ComboBox();
			foreach(string s in mydata[0].field) {
				if(s != null) {
					combobox1.Items.Add(s);
				}
			}
			combobox1.Left = 12;
			combobox1.Top = andLabel[nopos-1].Top + andLabel[nopos-1].Height;
			combobox1.Name = "combo_0";
			combobox1.Width = 150;
			combobox1.Text = "Choose";
			// Column 0 is chosen first, which matches the xaxis of 0 set after a load.
			combobox1.SelectedIndex = 0;
			combobox1.DropDownStyle = ComboBoxStyle.DropDownList;
			groupbox1.Controls.Add(combobox1);

			andLabel[nopos] = new Label();
			andLabel[nopos].Left = 12;
			andLabel[nopos].Top = combobox1.Top + combobox1.Height + 16;
			andLabel[nopos].Font = fontsized;
			andLabel[nopos].Text = "Where:";
			groupbox1.Controls.Add(andLabel[nopos]);
			nopos++;

			// Filters start just below the "Where:" label.
			int vpos = andLabel[1].Top + andLabel[1].Height;
			int fieldi = 0;
			// An empty heading gets no filter, but searchi still goes up for it, so the filters
			// stay at the index of the column they are read by.
			int searchi = 0;
			foreach(string s in mydata[0].field) {
				if( (s != null) && (s.Length > 0) ) {
				andLabel[nopos] = new Label();
				andLabel[nopos].Left = 12;
				andLabel[nopos].Top = vpos;
				andLabel[nopos].Text = s;
				andLabel[nopos].AutoSize = true;
				groupbox1.Controls.Add(andLabel[nopos]);
				vpos += 24;
				bool usetext = true;
				// Column 0 always gets a text box. Any later column with fewer than 10 distinct
				// values, the heading included, gets a drop-down instead.
				if( (fieldi > 0) && (unique_count(fieldi) < 10) )  {
					usetext = false;
					andCombo[searchi] = new ComboBox();
					// The loop starts at row 0, so the first item is the heading itself. Selecting
					// it, which is SelectedIndex 0, means no filter.
					for(int y=0; y < mydata.Count; y++) {
						string se = mydata[y].field[fieldi];
						if( (se == null) || (se.Length == 0) ) continue;
						if(!andCombo[searchi].Items.Contains(se)) andCombo[searchi].Items.Add(se);
					}
					andCombo[searchi].Left = 12;
					andCombo[searchi].Top = andLabel[nopos].Top + andLabel[nopos].Height;
					andCombo[searchi].Name = "combo_"+vpos;
					andCombo[searchi].Width = 150;
					andCombo[searchi].Text = "Choose";
					andCombo[searchi].SelectedIndex = 0;
					andCombo[searchi].DropDownStyle = ComboBoxStyle.DropDownList;
					groupbox1.Controls.Add(andCombo[searchi]);
				}
				if(usetext) {
					andText[searchi] = new TextBox();
					andText[searchi].Left = 12;
					andText[searchi].Top = andLabel[nopos].Top + andLabel[nopos].Height;
					andText[searchi].Width = 150;
					andText[searchi].Text = "";
					groupbox1.Controls.Add(andText[searchi]);
				}
				// Together with the step above, each filter takes 48 px.
				vpos += 24;
				nopos++;
				}
				searchi++;
				fieldi++;
			}			

			// The Name's number is the count of labels made, and int.Parse in button_action_Click
			// only needs it to be an integer.
			fButton[0] = new Button();
			fButton[0].Left = 12;
			fButton[0].Top = vpos;
			fButton[0].Name = "button_"+nopos;
			fButton[0].Width = 150;
        	fButton[0].Text = "Go!";
       		fButton[0].Click += new System.EventHandler(button_action_Click);
        	groupbox1.Controls.Add(fButton[0]);
			groupbox1.Height = fButton[0].Top + fButton[0].Height + 16;
		}
	}

	// COMPARE
	public void compare_buttons() {
		// Builds one checkbox per non-null heading and an Update button. It returns early when
		// already shown, so the user's ticks survive redraws.
		if(currentui == UItype.COMPARE) return;
		currentui = UItype.COMPARE;
		remove_ui();
		if(mydata.Count > 0) {
			int nopos = 0;
			int li = 0;
			foreach(string s in mydata[0].field) {
				if(s != null) {
					fieldTick[nopos] = new CheckBox();
					fieldTick[nopos].Left = 12;
					fieldTick[nopos].Top = 16 + (nopos*32);
					fieldTick[nopos].Text = s;
					fieldTick[nopos].Name = "tick_"+nopos;
					fieldTick[nopos].AutoSize = true;
                    // Column 0 holds the row labels, so its box is shown but cannot be ticked, and
                    // it never enters visible.
                    if(nopos == 0) fieldTick[nopos].Enabled = false;
					if(nopos > 0) {
						fieldTick[nopos].Checked = true;
						// The colour index wraps after five. Columns 1 to 6 are coloured green,
						// magenta, blue, orange, red, then green again.
						fieldTick[nopos].ForeColor = linePen[li].Color;
						visible.Add(nopos);
						li++;
						if(li >= linePen.Length) li = 0;
					}
					groupbox1.Controls.Add(fieldTick[nopos]);
					nopos++;
				}
			}

			// The button is stored at index nopos, so remove_ui can find and remove it. fButton
			// has a slot past the last of a Row's 100 columns for it.
			fButton[nopos] = new Button();
			fButton[nopos].Left = 12;
			// Each checkbox takes 32 px, so the button sits one step below the last box.
			fButton[nopos].Top = 16 + (nopos*32);
			fButton[nopos].Name = "tickbutton_"+nopos;
			fButton[nopos].Width = 150;
			fButton[nopos].Text = "Update";
			fButton[nopos].Click += new System.EventHandler(button_action_Click);
			groupbox1.Controls.Add(fButton[nopos]);
			groupbox1.Height = fButton[nopos].Top + fButton[nopos].Height + 16;
		}
	}

	// as line chart but for vertical format
    public void line_vertical(int no) {
        // Plots each visible column as a line across the data rows in file order, with the x
        // labels taken from column 0.
        List<string> kw = new List<string>();
        // The labels and the title always come from column 0, whatever column is passed in.
        no = 0;
        bool first = true;
        // Column 0 of every data row is kept in file order, duplicates included, so each data row
        // has its own slot.
        foreach(Row r in mydata) {
            // not for the first row
            if(!first) kw.Add(r.field[no]);
            first = false;
        }    
        // draw line from counted values
        float maxf = 0;
        float minf = 0;
        first = true;
        foreach(Row r in mydata) {
            // we missed off the first row because this is where the headings are for the column data
            if(!first) {
                foreach(int fi in visible) {   
                    float w = 0;
                    bool result = float.TryParse(r.field[fi], out w);
                    if(result) {
                        if(w > maxf) maxf = w;
                        if(w < minf) minf = w;
                    }
                }
            } else {
                // Any visible percent column raises the top to 100 at the heading row, and a later
                // value above 100 still raises it further.
                foreach(int fi in visible) {
                    if(Row.unit[fi] == "%") maxf = 100;
                }
            }
            first = false;
        }
        // For cells 7.9 and -2.5, maxi is 8, and mini is truncated to -2 and then lowered to -3,
        // so both extremes fall inside the grid.
        int maxi = (int)maxf + 1;
        int mini = (int)minf;
        if(mini < 0) mini--;
        int graphwidth = bimage.Width;
        int graphheight = bimage.Height;
        Graphics g = Graphics.FromImage(bimage);
        g.Clear(Color.White);
        int kwc = kw.Count;
        // With mini -3 and maxi 8 this is 3+8+1 = 12 units.
        int maxvr = Math.Abs(mini) + Math.Abs(maxi) + 1;
        int textwidth = 0;
        // The y-label column is sized from the top value's text only.
        int tw = (int)g.MeasureString(maxi + "", drawFont).Width;
        if(tw > textwidth) textwidth = tw;
        int workspace = graphwidth - 20 - 20 - textwidth;
        List<int> poslist = new List<int>();
        // This divides by kwc, which is the number of data rows. A file that has only a heading
        // row makes this zero, and then no position is needed.
        for(int xc=0; (kwc > 0) && (xc < kwc + 1); xc++) {
            // With workspace 300 and three rows the boundaries are 0, 100, 200 and 300. Each point
            // is drawn at the middle of its slot.
            int thispos = (workspace * xc / kwc);
            poslist.Add(thispos);
        }
        int workspacevr = Math.Max(graphheight - margintop - marginbottom, 1);
        int bstep = 0;
        float bargap = 0;
        // This picks a value step so that gridlines are at least 20 px apart. If one unit already
        // gets more than 20 px, step is 1. Otherwise the smallest step whose spacing reaches 20 px
        // is found, e.g. workspacevr=300, maxvr=50 gives step 4 at 24 px. The loop starts at 0,
        // and the 0 case always yields g1=0, so step 0 is never chosen. workspacevr is kept at 1
        // px or more here and in the other charts, so a window too small for the plot cannot
        // stop the loop from ending.
        if(workspacevr / maxvr > 20) {
            bargap = workspacevr / maxvr;
            bstep = 1;
        } else {
            for(;; bstep++) {
                int g1 = workspacevr * bstep / maxvr;
                if(g1 >= 20) {
                    bargap = g1; 
                    break;
                }
            }
        }
        
        {
            // guidelines
            int cp = 0;
            // Gridlines run from mini up in steps of bstep. The zero line is taken from the
            // gridline that lands on 0, if any.
            int p = mini;
            bool found = false;
            int zeroy = 0;
            for(; p <= maxi; p+=bstep) {
                int y1 = graphheight - marginbottom - (int)(bargap * cp);
                g.DrawLine(grayPen, 15+textwidth, y1, graphwidth-20, y1);
                g.DrawLine(blackPen, 15+textwidth, y1, 20+textwidth, y1);
                g.DrawString(p + "", drawFont, yBrush, 5, y1 - 9);
                if(p == 0) {
                    zeroy = y1;
                    found = true;
                }
                cp++;
            }
            // zero line
            cp = 0;
            if(!found) {
                // When stepping from mini skips 0, cp ends as |mini| units, and barsize turns that
                // into pixels. For mini -3, step 2 and gap 24, the zero line sits 36 px above the
                // bottom margin.
                for(p = mini; p < maxi; p++) {
                    if(p == 0) {
                        zeroy = graphheight - marginbottom - barsize(cp, bstep, bargap);
                        break;
                    }
                    cp++;
                }
            }
            g.DrawLine(bluePen, 20+textwidth, zeroy, graphwidth-20, zeroy);

            // x labels goes here
            {
                // Each row gets a vertical gray line at the middle of its slot, a tick at the zero
                // line and its label under that line.
                for(int bar=0; bar < kwc; bar++) {       
                    int half = (poslist[bar+1] - poslist[bar])/2;
                    int dx = poslist[bar] + half + textwidth + 20;
                    g.DrawLine(grayPen, dx, margintop, dx, graphheight-marginbottom);
                    g.DrawLine(blackPen, dx, zeroy, dx, zeroy+5);
                    if(bar < kwc) {
                        string s = kw[bar];
                        int xsize = (int)g.MeasureString(s, drawFont).Width / 2;
                        g.DrawString(s, drawFont, xBrush, dx - xsize, zeroy+5);
                    }
                }
                g.DrawLine(blackPen, textwidth+20, margintop, textwidth+20, graphheight-marginbottom);
                g.DrawLine(blackPen, textwidth+20, zeroy, graphwidth-20, zeroy);

                // actual lines
                {   
                    // Each visible column takes the next pen, wrapping after five, the same way
                    // compare_buttons coloured the tick labels.
                    int pwn = 0;
                    foreach(int n in visible) {  
                        // A cell that fails to parse stays 0.
                        float[] yfa = new float[kwc];
                        first = true;
                        int ac = 0;
                        foreach(Row r in mydata) {
                            if(!first) { 
                                float num = 0;
                                bool result = float.TryParse(r.field[n], out num);
                                if(result) yfa[ac] = num;
                                ac++;
                            }  
                            first = false;
                        }

                        // lines  
                        for(int bar=1; bar < kwc; bar++) {
                            int xsize = ((poslist[bar] - poslist[bar-1])/2);                            
                            if(bar > 0) {
                                int dx = poslist[bar-1] + textwidth + xsize + 20;
                                int dx2 = poslist[bar] + textwidth + xsize + 20;
                                int y1 = 0;
                                int y2 = 0;
                                // barsize ignores the sign, so the sign decides whether the point
                                // goes up from the zero line or down from it.
                                if(yfa[bar-1] > 0) {
                                    y1 = zeroy - barsize(yfa[bar-1], bstep, bargap);
                                } else {
                                    y1 = zeroy + barsize(yfa[bar-1], bstep, bargap);
                                }
                                if(yfa[bar] > 0) {
                                    y2 = zeroy - barsize(yfa[bar], bstep, bargap);
                                } else {
                                    y2 = zeroy + barsize(yfa[bar], bstep, bargap);
                                }
                                g.DrawLine(linePen[pwn], dx, y1, dx2, y2);
                            }
                        }

                        // data
                        for(int bar=0; bar < kwc; bar++) {
                            int xsize = ((poslist[bar+1] - poslist[bar])/2);
                            int dx = poslist[bar] + textwidth + xsize + 20;
                            int y1 = 0;
                            if(yfa[bar] > 0) {
                                // The text is placed 20 px above the point, and the dot below adds
                                // the 20 back so it sits on the point itself.
                                y1 = zeroy - barsize(yfa[bar], bstep, bargap) - 20;
                            } else {
                                y1 = zeroy + barsize(yfa[bar], bstep, bargap) - 20;
                            }
                            // The unit found for this column in open_media follows each value.
                            g.DrawString(yfa[bar]+Row.unit[n], drawFont, topBrush, dx-8, y1);
                            Rectangle rx = new Rectangle(dx-2, 20+y1-2, 5, 5);
                            g.FillRectangle(dotBrush[pwn], rx);
                        }
                        pwn++;
                        if(pwn >= linePen.Length) pwn = 0;
                    }

                    // title
                    {
                        string title = mydata[0].field[no] + " Comparison";
                        int titlepos = (bimage.Width - (int)g.MeasureString(title, drawFont).Width) / 2;
                        g.DrawString(title, drawFont, titleBrush, titlepos, 20);
                        watermark(g);
                    }
                }
            }
        }
    }
	// single line vertical
    public void single_line_vertical(int no) {
        // Counts how often each distinct value of column no appears among data rows that pass the
        // filters, and draws the counts as one line over the sorted values.
        List<string> kw = new List<string>();
        bool first = true;
        foreach(Row r in mydata) {
            // not for the first row
            if( (!first) && (!kw.Contains(r.field[no])) ) {
                // check find/or
				bool process = true;
				// A row passes only if, for every column where it has a non-null cell, a non-empty
				// text box equals the cell and a drop-down past its heading item equals the cell.
				// A single mismatch clears process. The matching is exact and case-sensitive, so
				// "Red" fails a filter of "red".
				for(int f=0; f < r.field.Length; f++) {
					if(r.field[f] != null) { // for each field
						if( (andText[f] != null) && (andText[f].Text != "") ) {
							if(andText[f].Text != r.field[f]) process = false;
						}
						if( (andCombo[f] != null) && (andCombo[f].SelectedIndex > 0) ) {
							if(andCombo[f].Text != r.field[f]) process = false;
						}
					}
				} 
			   if(process) kw.Add(r.field[no]);

            }
            first = false;
        }    
        // title
		string q = "";
		// Adds a " where heading matches value" phrase for each active filter, in column order, to
		// be appended to the title.
		for(int f=0; f < mydata[0].field.Length; f++) {
			Row r = mydata[0];
			if(r.field[f] != null) { // for each field
				if( (andText[f] != null) && (andText[f].Text != "") ) {
					q += " where " + r.field[f] + " matches " + andText[f].Text;
				}
				if( (andCombo[f] != null) && (andCombo[f].SelectedIndex > 0) ) {
					q += " where " + r.field[f] + " matches " + andCombo[f].Text;
				}
			}
		} 
        // draw line from counted values
        kw.Sort();
        // kwc[i] counts passing rows whose cell equals kw[i]. All rows are rescanned for each
        // value, so the cost grows with values times rows.
        int[] kwc = new int[kw.Count];
        int kwi = 0;
        foreach(string s in kw) {
            first = true;
            foreach(Row r in mydata) {
                // we missed off the first row because this is where the headings are for the column data
                if(!first) {
					bool process = true;
					for(int f=0; f < r.field.Length; f++) {
						if(r.field[f] != null) { // for each field
							if( (andText[f] != null) && (andText[f].Text != "") ) {
								if(andText[f].Text != r.field[f]) process = false;
							}
							if( (andCombo[f] != null) && (andCombo[f].SelectedIndex > 0) ) {
								if(andCombo[f].Text != r.field[f]) process = false;
							}
						}
					} 
					if( (process) && (r.field[no] == s) ) kwc[kwi]++;
                }
                first = false;
            }
            kwi++;
        }  
        int maxi = 0;
        foreach(int w in kwc) {
            if(w > maxi) maxi = w;
        }
        int graphwidth = bimage.Width;
        int graphheight = bimage.Height;
        
        Graphics g = Graphics.FromImage(bimage);
        g.Clear(Color.White);
        SolidBrush sg = new SolidBrush(Color.Red);
        string title = mydata[0].field[no] + " Count" + q;

        // When nothing passes, only a message, the title and the watermark are drawn, and the
        // method returns before the divisions by the value count below.
        if(kw.Count == 0) {
            g.DrawString("No Matches...", drawFont, sg, 20, margintop);
            int titlepos = (bimage.Width - (int)g.MeasureString(title, drawFont).Width) / 2;
            g.DrawString(title, drawFont, titleBrush, titlepos, 20);
            watermark(g);
            return;
        }

        int textwidth = 0;
        int tw = (int)g.MeasureString(maxi + "", drawFont).Width;
        if(tw > textwidth) textwidth = tw;
        int kwco = kw.Count;
        // One more unit than the largest count keeps the top point below the top of the plot.
        int maxvr = maxi + 1;
        int workspace = graphwidth - 20 - 20 - textwidth;
        List<int> poslist = new List<int>();
        for(int xc=0; xc < kwco+1; xc++) {
            int thispos = (workspace * xc / kwco);
            poslist.Add(thispos);
        }
        int workspacevr = Math.Max(graphheight - marginbottom - margintop, 1);
        int bstep = 0;
        int bargap = 0;
        // For example, a plot 280 px tall with a largest count of 5 gives maxvr 6 and 280/6 = 46
        // px per unit, so step 1 with a 46 px gap.
        if(workspacevr / maxvr > 20) {
            bargap = workspacevr / maxvr;
            bstep = 1;
        } else {
            for(;; bstep++) {
                int g1 = workspacevr * bstep / maxvr;
                if(g1 >= 20) {
                    bargap = g1; 
                    break;
                }
            }
        }
        
        {
            // guidelines
            int cp = 0;
            // Gridlines are drawn upward until the next one would rise above margintop, so the
            // labels can go past the largest count when there is room.
            for(int p=0;; p+=bstep) {
                int y1 = graphheight - marginbottom - (bargap * cp);
                if(y1 < margintop) break;
                g.DrawLine(grayPen, 15+textwidth, y1, graphwidth-20, y1);
                g.DrawLine(blackPen, 15+textwidth, y1, 20+textwidth, y1);
                g.DrawString(p + "", drawFont, yBrush, 5, y1 - 9);
                cp++;
            }
        
            // The baseline for counts is the bottom of the plot, as counts are never negative.
            int ypos = graphheight-marginbottom;

            // draw x markers instead
            for(int xc=0; xc < kwco; xc++) {       
                int half = (poslist[xc+1] - poslist[xc])/2;
                int dx = 20 + textwidth + poslist[xc] + half;
                g.DrawLine(blackPen, dx, ypos, dx, ypos+5);
                g.DrawLine(grayPen, dx, ypos, dx, margintop);
                if(xc < kwco) {
                    string s = kw[xc];
                    int xsize = (int)g.MeasureString(s, drawFont).Width / 2;
                    g.DrawString(s, drawFont, xBrush, dx - xsize, ypos+5);
                }
            }
            g.DrawLine(blackPen, textwidth+20, margintop, textwidth+20, graphheight-marginbottom);
            g.DrawLine(blackPen, textwidth+20, graphheight-marginbottom, graphwidth-20, graphheight-marginbottom);

            // lines  
            for(int bar=1; bar < kwco; bar++) {
                int xsize = ((poslist[bar] - poslist[bar-1])/2);
                if(bar > 0) {
                    int dx = poslist[bar-1] + textwidth + xsize + 20;
                    int y1 = ypos - barsize(kwc[bar-1], bstep, bargap);
                    int dx2 = poslist[bar] + textwidth + xsize + 20;
                    int y2 = ypos - barsize(kwc[bar], bstep, bargap);
                    g.DrawLine(linePen[0], dx, y1, dx2, y2);
                }
            }

            // data
            for(int bar=0; bar < kwco; bar++) {
                int xsize = ((poslist[bar+1] - poslist[bar])/2);
                int dx = poslist[bar] + textwidth + xsize + 20;
                int y1 = ypos - barsize(kwc[bar], bstep, bargap);
                g.DrawString(kwc[bar]+"", drawFont, topBrush, dx-8, y1 - 20);
                Rectangle r = new Rectangle(dx-2, y1-2, 5, 5);
                g.FillRectangle(dotBrush[0], r);
            }

            // x axis
            {
                // The column's heading is centred under the plot width.
                string s = mydata[0].field[no];
                int xsize = (int)g.MeasureString(s, drawFont).Width;
                int barsize1 = (graphwidth-20-textwidth-20);
                int dx1 = (barsize1-xsize)/2;
                g.DrawString(s, drawFont, titleBrush, 20+textwidth+dx1, graphheight-marginbottom+20);

                // title
                int titlepos = (bimage.Width - (int)g.MeasureString(title, drawFont).Width) / 2;
                g.DrawString(title, drawFont, titleBrush, titlepos, 20);
                watermark(g);
            }
        }
    }
   // fully custom for a bar chart, see bar_horizontal for a more normal implementation
   // the problem is that the axis line won't jump around, but more like just be stuck between segments
    public void bar_vertical(int no) {
        // Counts each distinct value of column no among rows that pass the filters, in the same
        // way as single_line_vertical, and draws the counts as vertical bars in sorted order.
        List<string> kw = new List<string>();
        bool first = true;
        foreach(Row r in mydata) {
            // not for the first row
            if( (!first) && (!kw.Contains(r.field[no])) ) {
				// over riding field
				bool process = true;
				for(int f=0; f < r.field.Length; f++) {
					if(r.field[f] != null) { // for each field
						if( (andText[f] != null) && (andText[f].Text != "") ) {
							if(andText[f].Text != r.field[f]) process = false;
						}
						if( (andCombo[f] != null) && (andCombo[f].SelectedIndex > 0) ) {
							if(andCombo[f].Text != r.field[f]) process = false;
						}
					}
				} 
			   if(process) kw.Add(r.field[no]);
            }
            first = false;
        }    
        // title
		string q = "";
		for(int f=0; f < mydata[0].field.Length; f++) {
			Row r = mydata[0];
			if(r.field[f] != null) { // for each field
				if( (andText[f] != null) && (andText[f].Text != "") ) {
					q += " where " + r.field[f] + " matches " + andText[f].Text;
				}
				if( (andCombo[f] != null) && (andCombo[f].SelectedIndex > 0) ) {
					q += " where " + r.field[f] + " matches " + andCombo[f].Text;
				}
			}
		} 
        // draw bar chart from counted values
        kw.Sort();
        int[] kwc = new int[kw.Count];
        int kwi = 0;
        foreach(string s in kw) {
            first = true;
            foreach(Row r in mydata) {
                if(!first) {
					bool process = true;
					for(int f=0; f < r.field.Length; f++) {
						if(r.field[f] != null) { // for each field
							if( (andText[f] != null) && (andText[f].Text != "") ) {
								if(andText[f].Text != r.field[f]) process = false;
							}
							if( (andCombo[f] != null) && (andCombo[f].SelectedIndex > 0) ) {
								if(andCombo[f].Text != r.field[f]) process = false;
							}
						}
					} 
					if( (process) && (r.field[no] == s) ) kwc[kwi]++;
                }
                first = false;
            }
            kwi++;
        }
        int maxi = 0;
        foreach(int w in kwc) {
            if(w > maxi) maxi = w;
        }
        // With counts 4, 2 and 4 the two 4s are green and the 2 red. When all counts are equal,
        // every bar is green, because the maximum is tested first.
        int mini = maxi;
        foreach(int w in kwc) {
            if(w < mini) mini = w;
        }
        int graphwidth = bimage.Width;
        int graphheight = bimage.Height;
        
        Graphics g = Graphics.FromImage(bimage);
        g.Clear(Color.White);
        SolidBrush sg = new SolidBrush(Color.Red);
        string title = mydata[0].field[no] + " Count" + q;

        if(kw.Count == 0) {
            g.DrawString("No Matches...", drawFont, sg, 20, margintop);
            int titlepos = (bimage.Width - (int)g.MeasureString(title, drawFont).Width) / 2;
            g.DrawString(title, drawFont, titleBrush, titlepos, 20);
            watermark(g);
            return;
        }

        int textwidth = 0;
        int tw = (int)g.MeasureString(maxi + "", drawFont).Width;
        if(tw > textwidth) textwidth = tw;
        g.DrawLine(blackPen, 20+textwidth, margintop, 20+textwidth, graphheight-marginbottom);
        g.DrawLine(blackPen, 20+textwidth, graphheight-marginbottom, graphwidth-20, graphheight-marginbottom);
        int kwco = kw.Count;
        int maxvr = maxi + 1;
        int workspacevr = Math.Max(graphheight - marginbottom - margintop, 1);
        int bstep = 0;
        int bargap = 0;
        if(workspacevr / maxvr > 20) {
            bargap = workspacevr / maxvr;
            bstep = 1;
        } else {
            for(;; bstep++) {
                int g1 = workspacevr * bstep / maxvr;
                if(g1 >= 20) {
                    bargap = g1; 
                    break;
                }
            }
        }
        
        {
            // guidelines
            int cp = 0;
            for(int p=0;; p+=bstep) {
                int y1 = graphheight - marginbottom - (bargap * cp);
                if(y1 < margintop) break;
                g.DrawLine(grayPen, 15+textwidth, y1, graphwidth-20, y1);
                g.DrawLine(blackPen, 15+textwidth, y1, 20+textwidth, y1);
                g.DrawString(p + "", drawFont, yBrush, 5, y1 - 9);
                cp++;
            }
         
            // bar
            int ypos = graphheight-marginbottom;
            int workspace = graphwidth - 20 - 20 - textwidth;
            List<int> poslist = new List<int>();
            // The boundaries divide the plot width evenly among the values, one slot per value.
            for(int xc=0; xc < kwco+1; xc++) {
                int thispos = (workspace * xc / kwco);
                poslist.Add(thispos);
            }
            // There is one tick at each of the value-count-plus-one boundaries, and each label is
            // centred in its slot.
            for(int xc=0; xc < kwco+1; xc++) {       
                int pc1 = (poslist[xc]);
                int dx = pc1 + textwidth + 20;
                g.DrawLine(blackPen, dx, ypos, dx, ypos+5);
                if(xc < kwco) {
                    string s = kw[xc];
                    int xsize = (int)g.MeasureString(s, drawFont).Width;

                    int barsize1 = ((poslist[xc+1] - poslist[xc]) - xsize) / 2;

                    g.DrawString(s, drawFont, xBrush, dx + barsize1, ypos+5);
                }
            }
            g.DrawLine(blackPen, 20+textwidth, graphheight-marginbottom, graphwidth-20, graphheight-marginbottom);
            for(int bar=0; bar < kwco; bar++) {
                int pc = poslist[bar] + textwidth;
                int w = barsize(kwc[bar], bstep, bargap);
                // Every bar takes the first slot's width less 10 px, leaving 5 px at each side.
                // With a 300 px workspace and four values, the slots are 75 px and the bars 65 px
                // wide.
                Rectangle r = new Rectangle(20+pc+5, graphheight-marginbottom-w, poslist[1] - 10, w);
                if(kwc[bar] == maxi) {
                    g.FillRectangle(greenBrush, r);
                } else if(kwc[bar] == mini) {
                    g.FillRectangle(redBrush, r);
                } else {
                    g.FillRectangle(yellowBrush, r);
                }
                g.DrawRectangle(blackPen, r);
                string n = kwc[bar] + "";
                int xsize = (int)g.MeasureString(n, drawFont).Width;
                int barsize1 = ((poslist[bar+1] - poslist[bar]) - xsize) / 2;
                // The count is centred in the slot, 20 px above the top of its bar.
                g.DrawString(n, drawFont, xBrush, 20+pc+barsize1, graphheight-marginbottom-w-20);
            }

            // x axis
            {
                string s = mydata[0].field[no];
                int xsize = (int)g.MeasureString(s, drawFont).Width;
                int barsize1 = (graphwidth-20-textwidth-20);
                int dx1 = (barsize1-xsize)/2;
                g.DrawString(s, drawFont, titleBrush, 20+textwidth+dx1, graphheight-marginbottom+20);

                // title
                int titlepos = (bimage.Width - (int)g.MeasureString(title, drawFont).Width) / 2;
                g.DrawString(title, drawFont, titleBrush, titlepos, 20);
                watermark(g);
            }
        }
    }

    /// <summary>
    /// Counts each distinct value of column no among rows that pass the filters, as the other
    /// counting charts do, and draws one horizontal bar per value growing right from x=20, using
    /// the height that bar_horizontal_height gave the bitmap.
    /// </summary>
    public void bar_horizontal(int no) {
        List<string> kw = new List<string>();
        bool first = true;
        foreach(Row r in mydata) {
            // not for the first row
            if( (!first) && (!kw.Contains(r.field[no])) ) {
				// over riding field
				bool process = true;
				for(int f=0; f < r.field.Length; f++) {
					if(r.field[f] != null) { // for each field
						if( (andText[f] != null) && (andText[f].Text != "") ) {
							if(andText[f].Text != r.field[f]) process = false;
						}
						if( (andCombo[f] != null) && (andCombo[f].SelectedIndex > 0) ) {
							if(andCombo[f].Text != r.field[f]) process = false;
						}
					}
				} 
			   if(process) kw.Add(r.field[no]);
            }
            first = false;
        }    
        // title
		string q = "";
		for(int f=0; f < mydata[0].field.Length; f++) {
			Row r = mydata[0];
			if(r.field[f] != null) { // for each field
				if( (andText[f] != null) && (andText[f].Text != "") ) {
					q += " where " + r.field[f] + " matches " + andText[f].Text;
				}
				if( (andCombo[f] != null) && (andCombo[f].SelectedIndex > 0) ) {
					q += " where " + r.field[f] + " matches " + andCombo[f].Text;
				}
			}
		} 
        // draw bar chart from counted values
        kw.Sort();
        int[] kwc = new int[kw.Count];
        int kwi = 0;
        foreach(string s in kw) {
            first = true;
            foreach(Row r in mydata) {
                if(!first) {
					bool process = true;
					for(int f=0; f < r.field.Length; f++) {
						if(r.field[f] != null) { // for each field
							if( (andText[f] != null) && (andText[f].Text != "") ) {
								if(andText[f].Text != r.field[f]) process = false;
							}
							if( (andCombo[f] != null) && (andCombo[f].SelectedIndex > 0) ) {
								if(andCombo[f].Text != r.field[f]) process = false;
							}
						}
					} 
					if( (process) && (r.field[no] == s) ) kwc[kwi]++;
                }
                first = false;
            }
            kwi++;
        }
        int maxi = 0;
        foreach(int w in kwc) {
            if(w > maxi) maxi = w;
        }
        int mini = maxi;
        foreach(int w in kwc) {
            if(w < mini) mini = w;
        }
        int graphwidth = bimage.Width;
        int graphheight = bimage.Height;
        
        Graphics g = Graphics.FromImage(bimage);
        g.Clear(Color.White);
        SolidBrush sg = new SolidBrush(Color.Red);
        string title = mydata[0].field[no] + " Count" + q;

        if(kw.Count == 0) {
            g.DrawString("No Matches...", drawFont, sg, 20, margintop);
            int titlepos = (bimage.Width - (int)g.MeasureString(title, drawFont).Width) / 2;
            g.DrawString(title, drawFont, titleBrush, titlepos, 20);
            watermark(g);
            return;
        }

        int maxvr = maxi + 1;
        // The value axis spans the width less 20 px on each side. For a 360 px bitmap and a
        // largest count of 9, this is 320 px and 320/10 = 32 px per unit at step 1.
        int workspacevr = Math.Max(graphwidth - 20 - 20, 1);
        int bstep = 0;
        int bargap = 0;
        if(workspacevr / maxvr > 20) {
            bargap = workspacevr / maxvr;
            bstep = 1;
        } else {
            for(;; bstep++) {
                int g1 = workspacevr * bstep / maxvr;
                if(g1 >= 20) {
                    bargap = g1; 
                    break;
                }
            }
        }
        
        {
            // guidelines
            int cp = 0;
            int p = 0;
            int xpos = 20;
            // Each tick is drawn before the test, so the loop stops after the first label past
            // maxi. With maxi 9 and step 1, labels 0 to 10 appear.
            for(;;) {
                g.DrawLine(grayPen, xpos, margintop-8, xpos, graphheight-marginbottom);
                g.DrawString(p + "", drawFont, xBrush, xpos-4, margintop-24);
                g.DrawLine(blackPen, xpos, margintop-8, xpos, margintop+8);
                xpos += bargap;
                if(p > maxi) break;
                cp++;
                p += bstep;
            }

            // xpos has already moved one gap past the last tick, so the axis ends at that tick.
            g.DrawLine(blackPen, 20, margintop, xpos-bargap, margintop);

            // Each value takes 18 px for its label and 24 px for its bar row, which is the 42 px
            // that bar_horizontal_height reserves per value.
            int ypos = margintop;
            ypos += 16;

            {
                // label
                int count = 0;
                foreach(string s in kw) {
                    g.DrawString(s, drawFont, yBrush, 20, ypos);
                    ypos += 18;
                    int barsize1 = barsize(kwc[count], bstep, bargap);
                    Rectangle r = new Rectangle(20, ypos, barsize1, 20);
                    if(kwc[count] == maxi) {
                        g.FillRectangle(greenBrush, r);
                    } else if(kwc[count] == mini) {
                        g.FillRectangle(redBrush, r);
                    } else {
                        g.FillRectangle(yellowBrush, r);
                    }
                    g.DrawRectangle(blackPen, r);
                    // The count is written just inside the left end of its bar.
                    g.DrawString(kwc[count] + "", drawFont, titleBrush, 24, ypos+2);
                    ypos += 24;
                    count++;
                }

                // title
                int titlepos = (bimage.Width - (int)g.MeasureString(title, drawFont).Width) / 2;
                g.DrawString(title, drawFont, titleBrush, titlepos, 20);
                watermark(g);
            }
        }
    }

    // common with bar horizontal
    public int bar_horizontal_height(int no) {
        // Repeats the value collection and filters of bar_horizontal, which must stay in step with
        // it, to size the bitmap before drawing. For 5 values it returns 60+16+5*42+32 = 318.
        bool first = true;
        List<string> kw = new List<string>();
        foreach(Row r in mydata) {
            // not for the first row
            if( (!first) && (!kw.Contains(r.field[no])) ) {
				// over riding field
				bool process = true;
				for(int f=0; f < r.field.Length; f++) {
					if(r.field[f] != null) { // for each field
						if( (andText[f] != null) && (andText[f].Text != "") ) {
							if(andText[f].Text != r.field[f]) process = false;
						}
						if( (andCombo[f] != null) && (andCombo[f].SelectedIndex > 0) ) {
							if(andCombo[f].Text != r.field[f]) process = false;
						}
					}
				} 
			   if(process) kw.Add(r.field[no]);
            }
            first = false;
        }    
        int graphheight = margintop + 16;
        graphheight += (42 * kw.Count);
        graphheight += 32; // margin
        return(graphheight);
    }

    /// <summary>
    /// Turns a value into pixels, given how many units each gridline step covers and how many
    /// pixels apart the gridlines are. The sign is ignored. With step 1 it is value times gap.
    /// Otherwise whole steps are counted until they reach or pass the value, and the last part step
    /// is scaled. For value 7, step 2 and gap 30, the steps stop at 8 with count 4, leftover 1 and
    /// fraction 15, so 3*30+15 = 105. step must be at least 1, which the callers' step loops
    /// ensure.
    /// </summary>
    public int barsize(float w, int step, float gap) {
        float w2 = Math.Abs(w);
        if(step == 1) return (int)(w2 * gap);
        int count = 0;
        int wi;
        for(;;) {
            wi = count * step;
            if(wi == w2) return (int)(count * gap);
            if(wi > w2) break;
            count++;
        }
        float leftover = step - (wi - w2);
        float fraction = leftover * gap / step;
        float size = (count - 1) * gap + fraction;
        return (int)(size);
    }

    // the main one for comparing using a horizontal orientation
	public void compare_horizontal() {
		// For each data row it draws a block with the column 0 label, then one horizontal bar per
		// visible column, measured from a shared zero line. The value axis covers the smallest to
		// the largest cell of all visible columns.
		float maxi = 0;
		float mini = 0;
		bool first = true;
		foreach(Row r in mydata) {
			if(first == false) {
				foreach(int f in visible) {
					float w = 0;
					bool result = float.TryParse(r.field[f], out w);
					if(result) {
						if(w > maxi) maxi = w;
						if(w < mini) mini = w;
					}
				}
			} else {
				foreach(int f in visible) {
					// Any visible percent column sets the top to 100, as in line_vertical.
					if(Row.unit[f] == "%") maxi = 100;
				}
			}
			first = false;
		}
		int maxr = (int)maxi + 1;
		int minr = (int)mini;
		if(minr < 0) minr--;
        Graphics g = Graphics.FromImage(bimage);
        g.Clear(Color.White);
        // calculate the boundary for each of the axis
        int maxwidth = 0;
        foreach(Row r in mydata) {
            string kw = r.field[0];
            SizeF stringSize = g.MeasureString(kw, drawFont);
            int textwidth = (int)stringSize.Width;
            if(textwidth > maxwidth) maxwidth = textwidth;
        }  

        int graphwidth = bimage.Width;
        int graphheight = bimage.Height;
        // count total range
        int maxvr = Math.Abs(minr) + Math.Abs(maxr);
        maxvr += (int)((maxvr * 0.1));
        if(maxvr == 0) return; // div 0 pain if its not there ...
        int workspacevr = Math.Max(graphwidth - 20 - 20 - maxwidth, 1);
        // The integer division happens before the float conversion. For workspacevr 300 and maxvr
        // 12 this is 25, more than 20, so each unit gets 25 px.
        float bstep = workspacevr / maxvr;
        int bstep1 = 0;
        int bargap = 0;
        if(bstep > 20) {
            bargap = (int)bstep;
            bstep1 = 1;
        } else {
            for(;; bstep1++) {
                int g1 = workspacevr * bstep1 / maxvr;
                if(g1 >= 20) {
                    bargap = g1; 
                    break;
                }
            }
        }
        
        int xpos = 20 + maxwidth;
        {
            // guidelines
            int p = minr;
            bool found = false;
            int zerox = 0;
            // The loop draws from minr in steps of bstep1, and it tests after drawing, so it ends
            // one tick past maxr. zerox is taken from the tick that lands on 0.
            for(;;) {
                if(p == 0) { zerox = xpos; found = true; }
                g.DrawLine(grayPen, xpos, margintop, xpos, graphheight-marginbottom);
                g.DrawString(p + "", drawFont, xBrush, xpos-4, margintop-24);
                g.DrawLine(blackPen, xpos, margintop-8, xpos, margintop+8);
                xpos += bargap;
                if(p > maxr) break;
                p += bstep1;
            }
            // The x of the last tick drawn, where the gray row lines end.
            int zeroendline = xpos - bargap;
            g.DrawLine(blackPen, 20+maxwidth, margintop, xpos-bargap, margintop);

            // zero line
            xpos = 20 + maxwidth;
            if(!found) {
                // When the ticks skip 0, zero sits |minr| units to the right of the axis start,
                // converted by barsize.
                zerox = xpos + barsize(minr, bstep1, bargap);
            }
            g.DrawLine(bluePen, zerox, margintop-8, zerox, graphheight-marginbottom);

            string title = mydata[0].field[0] + " Comparison";
            int titlepos = (bimage.Width - (int)g.MeasureString(title, drawFont).Width) / 2;
            g.DrawString(title, drawFont, titleBrush, titlepos, 20);

            int ypos = margintop;
            ypos += 16;
            first = true;
            int xmain = zeroendline;
            foreach(Row r in mydata) {
                if(first == false) {
                    g.DrawString(r.field[0], drawFont, titleBrush, 20, ypos);
                   ypos += 18;
                    foreach(int f in visible) {
                        g.DrawLine(grayPen, 20, ypos, xmain, ypos);
                        g.DrawLine(grayPen, 20, ypos+20, xmain, ypos+20);
                        float w = 0;
                        int i = 0;
                        // Integer text is parsed as an int and anything else as a float. A cell
                        // that parses as neither gets no bar, but its heading is still written.
                        bool result = int.TryParse(r.field[f], out i);
                        bool showit = false;
                        if(result) {
                            w = i;
                            showit = true;
                        } else {
                            float w2 = 0;
                            bool result2 = float.TryParse(r.field[f], out w2);
                            if(result2) {
                                w = w2;
                                showit = true;
                            }
                        }
                        if(showit) {
                            Rectangle r1;
                            // Negative bars run left from the zero line by the same pixel length
                            // that a positive value of that size would run right.
                            if(w >= 0) {
                                int val = barsize(w, bstep1, bargap);
                                r1 = new Rectangle(zerox, ypos, val, 20);
                            } else {
                                int val = barsize(w, bstep1, bargap);
                                r1 = new Rectangle(zerox-val, ypos, val, 20);
                            }
                            // maxi and mini cover all visible cells, and mini starts at 0. When
                            // every value is positive, only cells equal to 0 turn red, and only a
                            // cell equal to the overall top, 100 for a percent column, turns
                            // green.
                            if(w == maxi) {
                                g.FillRectangle(greenBrush, r1);
                            } else if(w == mini) {
                                g.FillRectangle(redBrush, r1);
                            } else {
                                g.FillRectangle(yellowBrush, r1);
                            }
                            g.DrawRectangle(blackPen, r1);
                            // The value and its column's unit are written just right of the zero
                            // line.
                            g.DrawString(w+Row.unit[f], drawFont, yBrush, zerox+4, ypos+2);
                        }
                        g.DrawString(mydata[0].field[f], drawFont, yBrush, 20, ypos+2);
                        ypos += 24;
                    }
                    ypos += 8;
                }
                first = false;
            }
            watermark(g);
        }
    }    

    /// <summary>
    /// Mirrors every vertical step of compare_horizontal so the bitmap fits all row blocks. With 10
    /// data rows and 3 visible columns, this is 76 + 10*(18+72+8) + 64 = 1120.
    /// </summary>
    public int compare_horizontal_height() {
        int ypos = margintop;
        ypos += 16;
        bool first = true;
        for(int p=0; p < mydata.Count; p++) {
            if(first == false) {
                ypos += 18;
                foreach(int f in visible) {
                    ypos += 24;
                }
                ypos += 8;
            }
            first = false;
        }
        ypos += marginbottom;
        return(ypos);
    }

	// scatter
	public void scatter(int colx, int coly) {
        // Plots one point per data row in which the cells of both colx and coly parse as numbers,
        // and labels each point with its column 0 text.
        float maxx = 0;
        float minx = 0;
        float maxy = 0;
        float miny = 0;
        bool first = true;
        foreach(Row r in mydata) {
            if(first == false) {
                float w = 0;
                bool result = float.TryParse(r.field[colx], out w);
                if(result) {
                    if(w > maxx) maxx = w;
                    if(w < minx) minx = w;
                }
                result = float.TryParse(r.field[coly], out w);
                if(result) {
                    if(w > maxy) maxy = w;
                    if(w < miny) miny = w;
                }
            }
            first = false;
        }  
        // Each top is raised by one, and each negative bottom lowered by one, so no point lands on
        // the edge. For x cells 0 to 9.5, maxx is 10.5 and maxhr becomes (int)10.5 = 10.
        maxx++;
        maxy++;
        if(miny < 0) miny --;
        if(minx < 0) minx --;
        
        int graphwidth = bimage.Width;
        int graphheight = bimage.Height;
        // count total range
        int maxvr = (int)(Math.Abs(miny) + Math.Abs(maxy));
        int maxhr = (int)(Math.Abs(minx) + Math.Abs(maxx));
        Graphics g = Graphics.FromImage(bimage);
        g.Clear(Color.White);
        int maxwidth = 0;
        {
            // width of the y labels
            SizeF stringSize = g.MeasureString(maxy + "", drawFont);
            int textwidth = (int)stringSize.Width;
            if(textwidth > maxwidth) maxwidth = textwidth;
        }
        g.Clear(Color.White);
        int workspace = Math.Max(graphwidth - 20 - 20 - maxwidth, 1);
        // Integer division, as in compare_horizontal, picks pixels per unit before the step
        // search.
        float bstep = workspace / maxhr;
        int bstep1 = 0;
        int bargap = 0;
        if(bstep > 20) {
            bargap = (int)bstep;
            bstep1 = 1;
        } else {
            for(;; bstep1++) {
                int g1 = workspace * bstep1 / maxhr;
                if(g1 >= 20) {
                    bargap = g1; 
                    break;
                }
            }
        }
        
        int xpos = 20 + maxwidth;
        int zerox = 0;
        {
            // x guidelines
            int p = (int)minx;
            bool found = false;
            // Unlike the bar charts, this loop tests before drawing, so the last x tick is the
            // last one not past maxx.
            for(;;) {
                if(p == 0) { zerox = xpos; found = true; }
                if(p > maxx) break;
                g.DrawLine(grayPen, xpos, margintop, xpos, graphheight-marginbottom);
                g.DrawString(p + "", drawFont, xBrush, xpos-4, graphheight-marginbottom+4);
                g.DrawLine(blackPen, xpos, graphheight-marginbottom, xpos, graphheight-marginbottom+4);
                xpos += bargap;
                p += bstep1;
            }

            // x zero line
            if(!found) {
                // When the ticks skip 0, the zero line is |minx| units right of the axis start.
                zerox = 20 + maxwidth + barsize((int)minx, bstep1, bargap);
            }
        }

        int zeroy = 0;
        int bstep1vr = 0;
        int bargapvr = 0;
        {
            // y guidelines
            workspace = Math.Max(graphheight - margintop - marginbottom, 1);
            float bstepvr = workspace / maxvr;
            if(bstepvr > 20) {
                bargapvr = (int)bstepvr;
                bstep1vr = 1;
            } else {
                for(;; bstep1vr++) {
                    int g1 = workspace * bstep1vr / maxvr;
                    if(g1 >= 20) {
                        bargapvr = g1; 
                        break;
                    }
                }
            }
            
            xpos = 20 + maxwidth;
            int ypos = graphheight - marginbottom;
            int p = (int)miny;
            bool found = false;
            for(;;) {
                // The y ticks climb from the bottom of the plot in steps of bstep1vr, and the zero
                // row is taken from the tick that lands on 0.
                if(p == 0) { zeroy = ypos; found = true; }
                if(p > maxy) break;
                g.DrawLine(grayPen, xpos, ypos, graphwidth-20, ypos);
                g.DrawString(p + "", drawFont, xBrush, 10, ypos-9);
                g.DrawLine(blackPen, xpos, ypos, xpos-4, ypos);
                ypos -= bargapvr;
                p += bstep1vr;
            }

            // y zero line
            if(!found) {
                // When the ticks skip 0, the zero row is |miny| units above the bottom of the
                // plot.
                zeroy = graphheight - marginbottom - barsize((int)miny, bstep1vr, bargapvr);
            }
            g.DrawLine(bluePen, zerox, margintop, zerox, graphheight-marginbottom);
            g.DrawLine(bluePen, 20+maxwidth, zeroy, graphwidth-20, zeroy);
        }

        g.DrawLine(blackPen, 20+maxwidth, margintop, 20+maxwidth, graphheight-marginbottom);
        g.DrawLine(blackPen, 20+maxwidth, graphheight-marginbottom, graphwidth-20, graphheight-marginbottom);
        
        {
            // x axis title
            string s = mydata[0].field[colx];
            SizeF stringSize = g.MeasureString(s, drawFont);
            int xsize = (int)stringSize.Width;
            int barsize1 = (graphwidth-20-maxwidth-20);
            int dx1 = (barsize1-xsize)/2;
            g.DrawString(s, drawFont, titleBrush, 20+maxwidth+dx1, graphheight-marginbottom+20);
        }

        {
            first = true;
            foreach(Row r in mydata) {
                if( (!first) ) {
                    float xval = 0;
                    float yval = 0;
                        bool result1 = false, result2 = false;
                        // x
                        float w = 0;
                        result1 = float.TryParse(r.field[colx], out w);
                        if(result1) xval = w;
                        // y
                        result2 = float.TryParse(r.field[coly], out w);
                        if(result2) yval = w;

                        if(result1 && result2)
                        {
                        // barsize drops the sign, so the signs below pick which side of each zero
                        // line the point goes.
                        int x = barsize(xval, bstep1, bargap);
                        int y = barsize(yval, bstep1vr, bargapvr);
                        // x and y
                        Rectangle r1;
                        if(xval >= 0) {
                            // The 5 px square is centred on the point, and its Y is filled in
                            // below.
                            r1 = new Rectangle(zerox+x-2, -2, 5, 5);
                        } else {
                            r1 = new Rectangle(zerox-x-2, -2, 5, 5); 
                        }
                        if(yval >= 0) {
                            r1.Y = zeroy-y-2;                            
                        } else {
                            r1.Y = zeroy+y-2;                            
                        }
                            // The row's column 0 text is written to the right of its point.
                            g.DrawString(r.field[0], drawFont, xBrush, r1.X+15, r1.Y-9);
                            g.FillRectangle(topBrush, r1);
                    }
                }
                first = false;
            }
        }

        {
            // title
            string title = mydata[0].field[colx] + " by " + mydata[0].field[coly] + " Scattergraph";
            int titlepos = (bimage.Width - (int)g.MeasureString(title, drawFont).Width) / 2;
            g.DrawString(title, drawFont, titleBrush, titlepos, 20);
            watermark(g);
        }
	}

    /// <summary>
    /// Writes the program's name line in light gray at the bottom right, 20 px above the bottom
    /// edge. The charts call it after their other drawing, so it lies on top.
    /// </summary>
    private void watermark(Graphics g) {
        // watermark!
        int graphwidth = bimage.Width;
        int graphheight = bimage.Height;
        string wmstr = "Created with " + prog_name + " " + prog_author + " (" + prog_url + ")";
        int wmstrw = (int)g.MeasureString(wmstr, drawFont).Width;
        g.DrawString(wmstr, drawFont, grayBrush, graphwidth - wmstrw - 2, graphheight-20);
    }

	/// <summary>
	/// Handles the generated buttons, telling them apart by the part of their Name before '_':
	/// "button" for the Go buttons and "tickbutton" for the Update button.
	/// </summary>
	private void button_action_Click(Object sender, EventArgs e) {
		Button b = (Button)sender;

		string[] fargs = b.Name.Split('_');
		// Every generated button Name carries an integer after the '_', so this parse succeeds.
		int id = int.Parse(fargs[1]);
		switch(fargs[0]) {
			case "button":
				if(combobox1 != null) {
					// The count combo box lists every heading, empty ones too, starting from column
					// 0, so its index is used directly as a column number.
					mysettings.xaxis = combobox1.SelectedIndex;
				}
				// Only the scatter layout creates a second combo box.
				if(combobox2 != null) {
					mysettings.yaxis = combobox2.SelectedIndex;
				}
				// The scatter lists leave out column 0, so 1 is added to turn list positions into
				// column numbers: the first entry, at index 0, becomes column 1.
				if(mysettings.graph == Graphtype.SCATTER) {
					mysettings.xaxis++;
					mysettings.yaxis++;
				}
				go_graph();
			break;
			case "tickbutton":
				int i=0;
				// visible is refilled in column order. Column 0's box is disabled and unticked, so
				// it is never added.
				visible.Clear();
				// i counts the checkboxes that exist, one for each column, so it is the column
				// index.
				foreach(CheckBox c in fieldTick) {
					if(c != null) {
						if(c.Checked) {
							visible.Add(i);
						}
						i++;
					}
				}
				go_graph();
			break;
		}
	}
        
	// CSV SPECIFIC HANDLING
	public bool open_media(String fn) {
		// A missing file leaves the data untouched and returns false. Otherwise the rows and units
		// are replaced, and each non-empty line becomes a Row, with the first line as headings.
		bool retval = false;
		if(File.Exists(fn)) {
			Text = fn + " - " + prog_name;
			mydata.Clear();
			Row.ClearUnits();
			// The finally block below closes the reader even when parsing throws.
			StreamReader sr = new StreamReader(fn);
			try {
			int rowno = 0;
			string line;
			// These unit symbols are taken out of cells. A heading or first data cell that holds
			// one records it as that column's unit.
			string[] seps = new[] { "%", "$", "£" };
			Stopwatch sw = new Stopwatch();
			sw.Start();
			StringBuilder sb = new StringBuilder();
			while((line = sr.ReadLine()) != null) {
				if(line.Length > 0) { // safety check
				// stick to " cos of the amount you have to do with this ratings
				int quotecount = 0;
				foreach(char c in line) {
					if(c == '"') quotecount++;	
				}
				// remove the units
				if(rowno > 1) {
					foreach(string sep in seps) {
						line = line.Replace(sep, "");
					}
				}
				Row r = new Row();
				if(quotecount == 0) {
					// no quote support, quick split
					string[] fields = line.Split(',');
					int fieldno = 0;
					foreach(string s in fields) {
						r.field[fieldno] = s;
						fieldno++;
					}
				} else {
					// quote support
					int fieldno = 0;
					bool inside = false;
					sb.Clear();
					// A quote toggles inside-quotes and is itself dropped. Commas inside quotes
					// are kept, and commas outside end a cell. So a,"1,200",b gives "a", "1,200"
					// and "b", and the comma removal below turns the middle cell into "1200".
					foreach(char c in line) {
                        // handling double " may not be needed now that units are stripped off
						if(c == '"') {
							if(!inside) {
								inside = true;
							} else {
								inside = false;
							}
						} else if(inside) {
							sb.Append(c);
						} else if(c == ',') {
							r.field[fieldno] = sb.ToString();
							fieldno++;
							sb.Clear();
						} else {
							sb.Append(c);
						}
					}
					// The last cell is stored only if it has text, so a line ending in a comma
					// leaves that cell null here, where the plain split stores an empty string.
					if(sb.Length > 0) {
						r.field[fieldno] = sb.ToString();
					}
				}
				// Stops at the first null cell, which marks the end of the row's cells.
				for(int i=0; i < r.field.Length; i++) {
					if(r.field[i] == null) break;
					r.field[i] = r.field[i].Replace(",","");
				}

				// data conversion stuff, could possibly do this outside
				switch(rowno) {
					case 0:
						// header rows, identify units
						for(int i=0; i < r.field.Length; i++) {
							if(r.field[i] == null) break;
							string s = r.field[i];
							foreach(string sep in seps) {
								if(s.Contains(sep)) {
									// When a heading holds more than one symbol, the last one
									// found in seps order wins.
									Row.unit[i] = sep;
								}
							}
						}
						break;
					case 1:
						// data rows
						for(int i=0; i < r.field.Length; i++) {
							if(r.field[i] == null) break;
							// headings
							string s = r.field[i];
							foreach(string sep in seps) {
								if(s.Contains(sep)) {
									// A unit found in the first data row is only used when the
									// heading gave none.
									if(Row.unit[i] == null) Row.unit[i] = sep;
									r.field[i] = r.field[i].Replace(sep, "");
								}
							}
						}
						break;
				}
				// The heading row is stored too, at index 0. rowno counts only non-empty lines, so
				// blank lines never take the heading or first-data-row role.
				mydata.Add(r);
				rowno++;
				}
			}
			sw.Stop();
			Console.WriteLine("Load time: {0}", sw.ElapsedMilliseconds);
			// enable some menus, once there is a row to use
			SetGraphMenu(mydata.Count > 0);
			// True even for a file with no rows. go_graph then returns early at its row count
			// check.
			return(true);
			} finally { sr.Close(); }
		}
		Console.WriteLine("File {0} not found! ", fn);
		return(retval);
	}

    /// <summary>
    /// The first command-line argument, if any, is the file to load. STAThread is needed by Windows
    /// Forms for the clipboard and for drag and drop.
    /// </summary>
    [STAThread]
	public static void Main(string[] args) {
		string f = "";
		if(args.Length > 0) {
			f = args[0];
		}
        System.Windows.Forms.Application.EnableVisualStyles();
		System.Windows.Forms.Application.Run(new DataBonder(f));

	}
}
