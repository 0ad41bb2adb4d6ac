/*
 * Drives the DataBonder window and its Merge dialog through their real menu items, buttons and
 * protected event methods, then checks the outcome by reading private fields through reflection
 * and by counting pixels of exact colours in the chart bitmap bimage. Each test writes its data
 * with Csv and builds a fresh DataBonder from that path, or from an empty string for a window
 * without data. Jobs that raise modal dialogs run inside Dialogs, whose timer hands each new modal
 * form to a callback that must close it. Within runs a job on its own STA thread under a time
 * limit. The assembly attribute runs tests one at a time, which the shared clipboard, Console.Out,
 * Application.OpenForms and the static Row.unit need.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One test a job of ../shared/JOBS.md, through the menus and handlers as the program joins them,
// then the rules those jobs rest on. Run under Xvfb: xvfb-run -a dotnet test tests
public class JobTests
{
    /// <summary>
    /// The quoted "1,200" under "Sales $" and the "%" cells exercise quote and unit handling; the
    /// tests expect them read back as 1200 and 5. Region holds North twice and South and East once
    /// each.
    /// </summary>
    const string Sample = "Name,Region,Sales $,Growth\nAlice,North,\"1,200\",5%\nBob,South,900,-3%\nCarol,North,1500,12%\nDan,East,700,8%\n";
    /// <summary>
    /// These are the exact bar colours the tests count; Color.Green and Color.Red are different
    /// ARGB values and mark other drawing.
    /// </summary>
    static readonly Color Green = Color.FromArgb(128, 255, 128), Red = Color.FromArgb(255, 128, 128), Yellow = Color.Yellow;

    static string Csv(string text)
    {
        // GetTempFileName creates an empty file, and appending ".csv" gives a second, distinct
        // path, so each call yields a new file.
        string p = Path.GetTempFileName() + ".csv";
        File.WriteAllText(p, text);
        return p;
    }

    static object Field(object o, string name)
    {
        // Reads an instance field, public or not, from the object's runtime type; a wrong name
        // makes GetField return null, so GetValue throws and the test fails.
        return o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
    }

    static object Call(object o, string name, params object[] args)
    {
        // Reaches protected methods such as OnClick, OnDragDrop and OnResizeEnd; an exception
        // inside them arrives wrapped in TargetInvocationException.
        return o.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(o, args);
    }

    // A button on a form that is not shown ignores PerformClick; OnClick runs its real handler.
    static void Press(Button b) { Call(b, "OnClick", EventArgs.Empty); }

    /// <summary>
    /// fButton may hold null slots; the first non-null one is the button the tests press to redraw.
    /// </summary>
    static Button FirstButton(DataBonder f) { return ((Button[])Field(f, "fButton")).First(b => b != null); }

    static ToolStripMenuItem Item(Form f, string menu, string item)
    {
        // Ampersands are stripped from top-level texts because they mark mnemonics; item texts
        // must match exactly, including any "...".
        var top = f.Controls.OfType<MenuStrip>().First().Items.OfType<ToolStripMenuItem>().First(m => m.Text.Replace("&", "") == menu);
        return top.DropDownItems.OfType<ToolStripMenuItem>().First(m => m.Text == item);
    }

    static int Pixels(Bitmap b, Color c)
    {
        // Counts pixels by exact ARGB match, so blended edge pixels never count and thresholds
        // such as > 100 are lower bounds.
        int n = 0;
        for (int x = 0; x < b.Width; x++)
            for (int y = 0; y < b.Height; y++)
                if (b.GetPixel(x, y).ToArgb() == c.ToArgb()) n++;
        return n;
    }

    // Runs open, which shows modal dialogs, and hands each dialog to act once it is up; act must
    // close it. After ten seconds every modal dialog is closed, so a broken job fails, not hangs.
    static List<Form> Dialogs(Action open, Action<Form> act)
    {
        var seen = new List<Form>();
        int ticks = 0;
        // A WinForms timer ticks only while a message loop runs on this thread, such as the modal
        // loop of ShowDialog or Application.Run, which is how it reaches dialogs opened inside
        // open.
        var t = new Timer { Interval = 100 };
        t.Tick += (s, e) => {
            var modal = Application.OpenForms.Cast<Form>().Where(d => d.Modal).ToList();
            // 100 ticks of 100 ms make the ten-second limit; from then on every tick closes all
            // modal forms.
            if (++ticks > 100) modal.ForEach(d => d.Close());
            foreach (Form d in modal)
                if (!seen.Contains(d)) { seen.Add(d); d.BeginInvoke(new Action(() => act(d))); return; }
        };
        t.Start();
        // The timer is stopped even when open throws, so it cannot fire during a later test.
        try { open(); } finally { t.Stop(); t.Dispose(); }
        return seen;
    }

    // Runs a job on a thread of its own, so that a hang fails the test instead of stopping the run.
    static void Within(int seconds, Action job)
    {
        Exception error = null;
        // The background flag lets the process exit even if the job never returns; any exception
        // is kept for the assertion below.
        var t = new System.Threading.Thread(() => { try { job(); } catch (Exception e) { error = e; } }) { IsBackground = true };
        // STA is needed for WinForms controls and the clipboard.
        t.SetApartmentState(System.Threading.ApartmentState.STA);
        t.Start();
        Assert.True(t.Join(seconds * 1000), "still running after " + seconds + " s");
        Assert.Null(error);
    }

    // Types the path into a file dialog and presses its Open button.
    static void Choose(Form dialog, string path)
    {
        // The first ComboBox with empty text is taken as the file-name box; First throws if the
        // dialog has no such box or no Open button.
        dialog.Controls.OfType<ComboBox>().First(c => c.Text == "").Text = path;
        dialog.Controls.OfType<Button>().First(c => c.Text == "Open").PerformClick();
    }

    [Fact]
    public void Job01_StartWithFileDrawsCompareChartThenWelcome()
    {
        // A path given to the constructor loads and draws the Compare horizontal bar chart before
        // the form is shown.
        var f = new DataBonder(Csv(Sample));
        Assert.True(Item(f, "Compare", "Bar (Horizontal)").Checked);
        Assert.True(Pixels(f.bimage, Green) > 100);
        // The callback closes the welcome dialog, then queues Close on the main form so
        // Application.Run returns; Single demands exactly one dialog.
        var seen = Dialogs(() => Application.Run(f), d => { d.Close(); f.BeginInvoke(new Action(f.Close)); });
        Assert.IsType<Intro>(Assert.Single(seen));
    }

    [Fact]
    public void Job02_OpenLoadsFileAndDrawsCountChart()
    {
        string path = Csv(Sample);
        var f = new DataBonder("");
        // Without data the title carries the version, and View stays disabled.
        Assert.StartsWith("Data Bonder 0.4c", f.Text);
        Assert.False(Item(f, "Tools", "View").Enabled);
        // An empty file gives nothing to chart or view.
        Dialogs(() => Item(f, "File", "Open...").PerformClick(), d => Choose(d, Csv("")));
        Assert.False(Item(f, "Tools", "View").Enabled);
        Dialogs(() => Item(f, "File", "Open...").PerformClick(), d => Choose(d, path));
        Assert.Equal(path + " - Data Bonder", f.Text);
        // Five rows: the heading row plus four data rows.
        Assert.Equal(5, ((List<Row>)Field(f, "mydata")).Count);
        // Opening through the menu selects the Count horizontal chart, unlike the constructor and
        // a drop, which select Compare.
        Assert.True(Item(f, "Count", "Bar (Horizontal)").Checked);
        Assert.True(Item(f, "Tools", "View").Enabled);
        Assert.True(Pixels(f.bimage, Green) > 100);
    }

    [Fact]
    public void Job03_DropLoadsFileAndDrawsCompareChart()
    {
        string path = Csv(Sample);
        var f = new DataBonder("");
        var data = new DataObject(DataFormats.FileDrop, new[] { path });
        // Arguments after the data are key state, x, y, allowed effects and effect.
        Call(f, "OnDragDrop", new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
        Assert.Equal(path + " - Data Bonder", f.Text);
        Assert.True(Item(f, "Compare", "Bar (Horizontal)").Checked);
    }

    [Fact]
    public void Job04_CountChartsCountTheChosenColumn()
    {
        var f = new DataBonder(Csv(Sample));
        foreach (string chart in new[] { "Bar (Vertical)", "Bar (Horizontal)" }) {
            Item(f, "Count", chart).PerformClick();
            ((ComboBox)Field(f, "combobox1")).SelectedIndex = 1;
            // Index 1 of combobox1 picks Region; pressing the first button redraws with it.
            Press(FirstButton(f));
            // Region: North twice, South and East once each.
            Assert.True(Item(f, "Count", chart).Checked);
            Assert.True(Pixels(f.bimage, Green) > 100);
            // Red must pass a higher bar than Green, since South and East each get a red bar.
            Assert.True(Pixels(f.bimage, Red) > 200);
        }
        Item(f, "Count", "Single Line").PerformClick();
        Assert.True(Item(f, "Count", "Single Line").Checked);
        // The single line draws no bar Green, only Color.Green.
        Assert.Equal(0, Pixels(f.bimage, Green));
        Assert.True(Pixels(f.bimage, Color.Green) > 50);
    }

    [Fact]
    public void Job05_CompareChartsRedrawOnUpdate()
    {
        var f = new DataBonder(Csv(Sample));
        int tall = f.bimage.Height;
        var ticks = (CheckBox[])Field(f, "fieldTick");
        // fieldTick is indexed by column, so this unticks Region; fewer compared columns must give
        // a shorter bitmap.
        ticks[1].Checked = false;
        Press(FirstButton(f));
        Assert.True(f.bimage.Height < tall);
        Assert.True(Pixels(f.bimage, Green) > 100);

        Item(f, "Compare", "Line").PerformClick();
        Press(FirstButton(f));
        Assert.True(Item(f, "Compare", "Line").Checked);
        // The line chart draws neither bar Green nor Yellow; magenta marks a line.
        Assert.Equal(0, Pixels(f.bimage, Green) + Pixels(f.bimage, Yellow));
        Assert.True(Pixels(f.bimage, Color.Magenta) > 50);
    }

    [Fact]
    public void Job06_ScatterPlotsRowsWhoseCellsAreNumbers()
    {
        // Row B has "x" in Y, so only A and C are numeric in both axes.
        var f = new DataBonder(Csv("Name,X,Y\nA,1,2\nB,3,x\nC,5,1\n"));
        Item(f, "Compare", "Scatter").PerformClick();
        ((ComboBox)Field(f, "combobox2")).SelectedIndex = 1;
        Press(FirstButton(f));
        // The exact count of 50 ties the drawing to the two numeric rows.
        Assert.Equal(50, Pixels(f.bimage, Color.Red));
        // A file of one column has no axis to offer, and draws no point.
        var one = new DataBonder(Csv("Name\nA\n"));
        Item(one, "Compare", "Scatter").PerformClick();
        Assert.Equal(0, Pixels(one.bimage, Color.Red));
    }

    [Fact]
    public void Job07_CopyPutsChartOnClipboard()
    {
        var f = new DataBonder(Csv(Sample));
        // Clearing first means ContainsImage can only be true because of Copy.
        Clipboard.Clear();
        Item(f, "Edit", "Copy").PerformClick();
        Assert.True(Clipboard.ContainsImage());
    }

    [Fact]
    public void Job08_ViewShowsHeadingsWithFirstRow()
    {
        var f = new DataBonder(Csv(Sample));
        string text = null;
        var seen = Dialogs(() => Item(f, "Tools", "View").PerformClick(), d => { text = d.Controls[0].Text; d.Close(); });
        Assert.Equal("View First Row", Assert.Single(seen).Text);
        // Each heading is paired with its first-row cell, with units and thousands commas removed,
        // one line per column and a trailing newline.
        Assert.Equal("Name: Alice\nRegion: North\nSales $: 1200\nGrowth: 5\n", text);
    }

    [Fact]
    public void Job09_MergeAppendsColumnsOnEqualKeys()
    {
        var f = new DataBonder(Csv(Sample));
        // Carol and Alice match Sample names, Zed matches none; the key column Who is not expected
        // among the appended columns.
        string merge = Csv("Who,Score,Team\nCarol,7,Red\nAlice,3,Blue\nZed,1,Gold\n");
        string check = null, message = null;
        // One callback serves three dialogs: the file dialog (text "Open"), the Merge form, and
        // the message box whose text is read from msgbox_text.
        Dialogs(() => Item(f, "Tools", "Merge").PerformClick(), d => {
            var m = d as Merge;
            if (d.Text == "Open") Choose(d, merge);
            else if (m == null) { message = (string)Field(d, "msgbox_text"); d.Close(); }
            if (m == null) return;
            var buttons = (Button[])Field(m, "mButton");
            // Button 0 opens the file dialog, which the running timer picks up; button 1 counts
            // matches; button 2 merges and raises the message box.
            buttons[0].PerformClick();
            buttons[1].PerformClick();
            check = ((Label)Field(m, "infoLabel")).Text;
            buttons[2].PerformClick();
        });
        // Two of the four data rows find a key.
        Assert.Equal("2 of 4 matches", check);
        Assert.Equal("Data merge complete!", message);
        var rows = (List<Row>)Field(f, "mydata");
        Assert.Equal(new[] { "Name", "Region", "Sales $", "Growth", "Score", "Team", null }, rows[0].field.Take(7));
        Assert.Equal(new[] { "Alice", "3", "Blue" }, new[] { rows[1].field[0], rows[1].field[4], rows[1].field[5] });
        // Bob, with no match, gets empty strings in the appended columns.
        Assert.Equal(new[] { "", "" }, rows[2].field.Skip(4).Take(2));
    }

    [Fact]
    public void Job10_AboutShowsWelcomeWithPicture()
    {
        var f = new DataBonder("");
        Button picture = null;
        var seen = Dialogs(() => Item(f, "Help", "About").PerformClick(), d => {
            picture = d.Controls.OfType<Button>().FirstOrDefault(b => b.BackgroundImage != null);
            d.Close();
        });
        Assert.Equal("Data Bonder - Welcome", Assert.Single(seen).Text);
        Assert.NotNull(picture);
    }

    [Fact]
    public void Job11_InformationPrintsEveryRow()
    {
        var f = new DataBonder(Csv(Sample));
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try { Item(f, "Debug", "Information").PerformClick(); } finally { Console.SetOut(console); }
        // Every cell is printed with a leading space and a trailing " \t", units already stripped.
        Assert.Contains(" Name \t Region \t Sales $ \t Growth \t", output.ToString());
        Assert.Contains(" Dan \t East \t 700 \t 8 \t", output.ToString());
    }

    [Fact]
    public void Job12_ResizeRedrawsToNewSize()
    {
        var f = new DataBonder(Csv(Sample));
        f.ClientSize = new Size(900, 700);
        Call(f, "OnResizeEnd", EventArgs.Empty);
        // 900 - 200 - 40 - 40 = 620 pixels of bitmap width.
        Assert.Equal(900 - 200 - 40 - 40, f.bimage.Width);
    }

    [Fact]
    public void Job13_QuitClosesTheWindow()
    {
        var f = new DataBonder("");
        Item(f, "File", "Quit").PerformClick();
        // Quit must close and dispose the form even though it was never shown.
        Assert.True(f.IsDisposed);
    }

    [Fact]
    public void Rules_OpenReadsQuotesCommasAndUnits()
    {
        var f = new DataBonder("");
        // Holds a pound sign before 5, a "%" after 7, a quoted cell with a comma, and "$3%" with
        // two units.
        Assert.True(f.open_media(Csv("Name,Cost $,Rate,Note\nA,\u00a35,7%,\"x, y\"\nB,\"1,200\",$3%,z\n")));
        var rows = (List<Row>)Field(f, "mydata");
        Assert.Equal("Cost $", rows[0].field[1]);
        // The comma inside the quoted cell is dropped, giving "x y"; fields past the last column
        // are null.
        Assert.Equal(new[] { "A", "5", "7", "x y", null }, rows[1].field.Take(5));
        Assert.Equal(new[] { "B", "1200", "3", "z", null }, rows[2].field.Take(5));
        // The heading's unit wins over the first data row's; the first data row names the rest.
        Assert.Equal(new[] { null, "$", "%", null }, Row.unit.Take(4));
        // A missing file makes open_media return false rather than throw.
        Assert.False(f.open_media("/nonexistent.csv"));
    }

    [Fact]
    public void Rules_MergeReadsQuotesCommasAndUnits()
    {
        var f = new DataBonder(Csv("Code,Val\n12,x\n123,y\n"));
        var rows = (List<Row>)Field(f, "mydata");
        var m = new Merge(rows);
        var buttons = (Button[])Field(m, "mButton");
        // The merge file puts "%" in a heading, quotes "1,200", and writes the pound sign both
        // before and after a number.
        Dialogs(() => Press(buttons[0]), d => Choose(d, Csv("Key,Score %,Cost\n12,\"1,200\",\u00a34\n1,5,6\u00a3\n")));
        // Val holds no merge key: red, and Merge stays off. Code 12 links, 123 only contains one.
        var combo = (ComboBox[])Field(m, "combobox");
        var info = (Label)Field(m, "infoLabel");
        // Index 1 is Val, whose text cells match no key.
        combo[0].SelectedIndex = 1;
        Press(buttons[1]);
        Assert.Equal("0 of 2 matches", info.Text);
        Assert.Equal(Color.Red, info.ForeColor);
        Assert.False(buttons[2].Enabled);
        // With Code as the key, 12 matches exactly, while 123 only contains a key and must not
        // link.
        combo[0].SelectedIndex = 0;
        Press(buttons[1]);
        Assert.Equal("1 of 2 matches", info.Text);
        Assert.Equal(Color.Green, info.ForeColor);
        Press(buttons[2]);
        Assert.True(m.success);
        // Score % and Cost are appended after Val; the key column Key is not.
        Assert.Equal(new[] { "Code", "Val", "Score %", "Cost", null }, rows[0].field.Take(5));
        Assert.Equal(new[] { "12", "x", "1200", "4" }, rows[1].field.Take(4));
        // Code 123 has no partner, so its new cells are empty strings.
        Assert.Equal(new[] { "123", "y", "", "" }, rows[2].field.Take(4));
        // Score takes "%" from its heading, Cost the pound sign from its first data row.
        Assert.Equal(new[] { "%", "\u00a3" }, Row.unit.Skip(2).Take(2));
    }

    [Fact]
    public void Rules_BarsizeScalesByStepAndDropsTheSign()
    {
        var f = new DataBonder("");
        // The results fit |value| / step × the third argument: 3 / 1 × 25 = 75, 10 / 5 × 20 = 40,
        // 7 / 5 × 20 = 28.
        Assert.Equal(75, f.barsize(3, 1, 25));
        Assert.Equal(75, f.barsize(-3, 1, 25));
        Assert.Equal(40, f.barsize(10, 5, 20));
        Assert.Equal(28, f.barsize(7, 5, 20));
    }

    [Fact]
    public void Rules_FiltersNarrowTheCount()
    {
        var f = new DataBonder(Csv(Sample));
        Item(f, "Count", "Bar (Horizontal)").PerformClick();
        ((ComboBox)Field(f, "combobox1")).SelectedIndex = 1;
        var text = (TextBox[])Field(f, "andText");
        var combo = (ComboBox[])Field(f, "andCombo");
        // Column 0 has no filter combo; text[0] filters Name instead, and each combo lists the
        // heading first as its no-filter entry.
        Assert.Null(combo[0]);
        Assert.Equal("Region", combo[1].Items[0]);

        // Region counted alone has a red bar (South, East); a filter that leaves one value has none.
        combo[1].SelectedItem = "South";
        Press(FirstButton(f));
        Assert.True(Pixels(f.bimage, Green) > 100);
        Assert.Equal(0, Pixels(f.bimage, Red));

        // Index 0 clears the Region filter before the Name filter is set.
        combo[1].SelectedIndex = 0;
        text[0].Text = "Alice";
        Press(FirstButton(f));
        Assert.True(Pixels(f.bimage, Green) > 100);
        Assert.Equal(0, Pixels(f.bimage, Red));

        // No row is left, so no bar Green appears.
        text[0].Text = "Nobody";
        Press(FirstButton(f));
        Assert.Equal(0, Pixels(f.bimage, Green));
        Assert.True(Pixels(f.bimage, Color.Red) > 20);

        // A new file rebuilds the filters before the chart's height is counted: four Name bars.
        string path = Csv(Sample);
        Dialogs(() => Item(f, "File", "Open...").PerformClick(), d => Choose(d, path));
        // 60 + 16 + 4 × 42 + 32 = 276: one 42-pixel bar per Name value.
        Assert.Equal(60 + 16 + 4 * 42 + 32, f.bimage.Height);
    }

    [Fact]
    public void Rules_CountChartsLeaveTheHeadingRowOut()
    {
        // Kind once, Dog twice: a red bar, unless the heading "Kind" is counted as a second Kind.
        var f = new DataBonder(Csv("Name,Kind\nA,Kind\nB,Dog\nC,Dog\n"));
        foreach (string chart in new[] { "Bar (Vertical)", "Bar (Horizontal)" }) {
            Item(f, "Count", chart).PerformClick();
            ((ComboBox)Field(f, "combobox1")).SelectedIndex = 1;
            Press(FirstButton(f));
            // Counting the heading row would give Kind twice and Dog twice, and no red bar.
            Assert.True(Pixels(f.bimage, Red) > 100);
        }
    }

    [Fact]
    public void Rules_LineChartDrawsATextColumnAtZero()
    {
        var f = new DataBonder(Csv("Name,Val,Word\nA,5,x\nB,9,y\nC,2,z\n"));
        Item(f, "Compare", "Line").PerformClick();
        var b = f.bimage;
        // top and bottom track the highest and lowest magenta rows.
        int top = b.Height, bottom = 0;
        for (int x = 0; x < b.Width; x++)
            for (int y = 0; y < b.Height; y++)
                if (b.GetPixel(x, y).ToArgb() == Color.Magenta.ToArgb()) { top = Math.Min(top, y); bottom = Math.Max(bottom, y); }
        // Word, the second visible column, is magenta: its line and dots lie on the zero line.
        Assert.InRange(bottom - top, 0, 4);
    }

    [Fact]
    public void Rules_ChartsEndInAWindowTooSmallForThem()
    {
        // 320x196 leaves the plots no room at all; 250x100 leaves the panel under the 40 px that
        // the horizontal charts take off its width.
        Within(30, () => {
            var f = new DataBonder(Csv(Sample));
            // The first size lets no chart fit, and the second makes the panel narrower than the
            // horizontal margin.
            foreach (var size in new[] { new Size(320, 196), new Size(250, 100) }) {
                f.ClientSize = size;
                foreach (var chart in new[] { new[] { "Count", "Bar (Vertical)" }, new[] { "Count", "Bar (Horizontal)" }, new[] { "Count", "Single Line" },
                                             new[] { "Compare", "Line" }, new[] { "Compare", "Bar (Horizontal)" }, new[] { "Compare", "Scatter" } }) {
                    Item(f, chart[0], chart[1]).PerformClick();
                    // Checked after each click shows the handler returned; a hang is caught by
                    // Within.
                    Assert.True(Item(f, chart[0], chart[1]).Checked);
                }
            }
        });
    }

    [Fact]
    public void Rules_PanelsHoldEveryColumnOfAWideFile()
    {
        // Builds headings C1 to C24 after Name, and rows R1 to R3 whose column i holds i × r.
        string wide = "Name," + string.Join(",", Enumerable.Range(1, 24).Select(i => "C" + i)) + "\n";
        for (int r = 1; r <= 3; r++) wide += "R" + r + "," + string.Join(",", Enumerable.Range(1, 24).Select(i => i * r)) + "\n";
        var f = new DataBonder(Csv(wide));
        Assert.Equal("C24", ((CheckBox[])Field(f, "fieldTick"))[24].Text);
        Item(f, "Count", "Bar (Horizontal)").PerformClick();
        var combo = (ComboBox[])Field(f, "andCombo");
        // Column 24 holds 24, 48 and 72, so "48" leaves only R2.
        combo[24].SelectedItem = "48";
        Press(FirstButton(f));
        // One bar: 60 + 16 + 42 + 32 = 150.
        Assert.Equal(60 + 16 + 42 + 32, f.bimage.Height);
    }

    [Fact]
    public void Rules_EmptyHeadingKeepsTheColumnsInPlace()
    {
        var f = new DataBonder(Csv("Name,,Sales,Growth\nA,x,5,1\nB,y,9,2\n"));
        // Column 1 stays visible despite its empty heading.
        Assert.Equal(new[] { 1, 2, 3 }, (List<int>)Field(f, "visible"));
        Item(f, "Count", "Bar (Horizontal)").PerformClick();
        // Item positions follow column numbers, so the empty heading still holds a slot and Sales
        // is at index 2.
        Assert.Equal(2, ((ComboBox)Field(f, "combobox1")).Items.IndexOf("Sales"));
        Assert.Equal("Growth", ((ComboBox[])Field(f, "andCombo"))[3].Items[0]);
        Item(f, "Compare", "Scatter").PerformClick();
        Assert.Equal(2, ((ComboBox)Field(f, "combobox2")).Items.IndexOf("Growth"));
    }

    [Fact]
    public void Rules_MergeKeysByColumnAndLoadsNoEmptyFile()
    {
        // Both files hold blank cells in column 1, under an empty heading.
        var f = new DataBonder(Csv("Name,,Key\nA,,Bob\nB,,Zed\n"));
        var m = new Merge((List<Row>)Field(f, "mydata"));
        var buttons = (Button[])Field(m, "mButton");
        // An empty merge file must leave the count button disabled.
        Dialogs(() => Press(buttons[0]), d => Choose(d, Csv("")));
        Assert.False(buttons[1].Enabled);
        // Each key sits after an empty heading; the blank cells there must not link.
        Dialogs(() => Press(buttons[0]), d => Choose(d, Csv("Note,,Who\nx,,Bob\n")));
        var combo = (ComboBox[])Field(m, "combobox");
        combo[0].SelectedItem = "Key";
        combo[1].SelectedItem = "Who";
        Press(buttons[1]);
        // Only Bob links; blank column-1 cells would otherwise match every row.
        Assert.Equal("1 of 2 matches", ((Label)Field(m, "infoLabel")).Text);
    }
}
