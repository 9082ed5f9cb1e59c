/*
 * Shows a frozen screenshot of the active monitor full screen and lets the user drag rectangles
 * over it. Each new selection released with the left button becomes a separate window holding a
 * blurred copy of that screen area. The constructor builds a ToolManager that hooks this form's
 * mouse and key events, then a RegionManager, an EditingControl and a RectangeSelectTool that
 * share them. The overrides below decide which input reaches the tools, since an event is raised
 * to ToolManager only when the override calls base. Escape or CloseCapture marks the capture
 * cancelled and finishes the task with null.
 */
#region

using BlurScreen.CaptureLib;
using BlurScreen.Properties;
using BlurScreen.Tools;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Windows.Forms;

#endregion

namespace BlurScreen.Forms;

public class CaptureScreenForm : Form {
    private static bool isedit { get; set; }
    private bool p_EditMode = false;
    private int p_ClickCount; 
    private bool is1stTime = true;
    private IContainer components = null;
    private ToolTip toolTip1;
    private SaveFileDialog saveFileDialog1;
    private ColorDialog colorDialog1;
    private FontDialog fontDialog1;

    /// <summary>
    /// ToolMan must exist before EditControl and RectangeTool are built, because both take it as an
    /// argument.
    /// </summary>
    public CaptureScreenForm(CaptureByFormTask task) {
        InitializeComponent();
        DoubleBuffered = true;
        KeyPreview = true;
        ToolMan = new(this);
        FormBorderStyle = FormBorderStyle.None;
        BackgroundImageLayout = ImageLayout.None;
        // In the designer the constructor stops here, so no screenshot, tools or task are set up
        // and BackgroundImage stays null.
        if (DesignMode) return;

        // The screenshot becomes the background that base.OnPaint draws. With ImageLayout.None it
        // sits at the top-left at its own pixel size, and OnShown sizes the form from it.
        BackgroundImage = CaptureScreen.Instance.CaptureActiveMonitor();

        AutoScaleMode = AutoScaleMode.Dpi;

        EditControl = new(ToolMan, isedit) {
            IsInEditMode = false
        };

        RegionMan = new();
        RectangeTool = new(ToolMan, RegionMan, EditControl);

        // Only registered tools are drawn by DrawTool and receive events as non-active tools;
        // nothing here makes RectangeTool the ActiveTool.
        ToolMan.RegisterTool(RectangeTool);
        CaptureTask = task;
    }

    public RectangeSelectTool CurrentShape => RectangeTool;

    public RegionManager RegionMan { get; }

    public RectangeSelectTool RectangeTool { get; }

    public EditingControl EditControl { get; }

    public ToolManager ToolMan { get; }

    public CaptureByFormTask CaptureTask { get; }

    public Control ContainerControl => this;

    /// <summary>
    /// Cursor position in this form's client coordinates, which ToolManager uses for its hit tests.
    /// </summary>
    public Point GetCursorPos() {
        return PointToClient(Cursor.Position);
    }

    public void InvalidUI() {
        Invalidate();
    }

    protected override void OnShown(EventArgs e) {
        base.OnShown(e);
        if (DesignMode) return;
        Focus();

        // Bounds are set while the state is Normal so that they match the screenshot's pixel size;
        // the window is maximized only after that.
        WindowState = FormWindowState.Normal;
        SetBounds(0, 0, BackgroundImage.Width, BackgroundImage.Height);
        WindowState = FormWindowState.Maximized;
    }

    #region Event Processing

    /// <summary>
    /// base.OnKeyDown raises KeyDown, which ToolManager passes to the tools first; a tool that sets
    /// Handled keeps Escape from cancelling here.
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs e) {
        base.OnKeyDown(e);

        if (e.Handled) return;

        switch (e.KeyCode) {
            case Keys.Escape:
                // Escape cancels the whole capture: the flag is set before FinishTask(null) runs,
                // and the form closes last.
                CaptureScreen.Instance.Canceled = true;
                CaptureTask.FinishTask(null);

                Close();
                break;
        }
    }

    protected override void OnLoad(EventArgs e) {
        base.OnLoad(e);

    }

    protected override void OnMouseClick(MouseEventArgs e) {

        try {
            p_ClickCount++;
            if (ToolMan.ActiveTool == null || RegionMan.SelectedPath == null) return;
        }
        catch {
        }

        base.OnMouseClick(e);

    }

    protected override void OnMouseDown(MouseEventArgs e) {
        // Only a left press calls base, which raises MouseDown to ToolManager. Right, middle and
        // extra buttons never reach the tools.
        if (e.Button.Equals(MouseButtons.Right)) return;

        if (p_ClickCount.Equals(0)) {
            ++p_ClickCount;
        }

        if (e.Button.Equals(MouseButtons.Left))
            base.OnMouseDown(e);
    }

    protected override void OnMouseMove(MouseEventArgs e) {
        // base raises MouseMove to the tools first, so the repaint below draws the state they have
        // just updated.
        base.OnMouseMove(e);

        if (e.Button.Equals(MouseButtons.None) && !RegionMan.RegionBound.IsEmpty) {
            p_EditMode = EditControl.IsInEditMode;
        }

        // The form repaints on every move, even with no button held, so the drawn tool state
        // follows the cursor.
        Invalidate();
    }

    /// <summary>
    /// Copies a rectangle of the window behind handle into a new bitmap of rect's size. Returns
    /// null when either side is 0.
    /// </summary>
    public static Image CaptureRectangleNativeMJ(IntPtr handle, Rectangle rect)
    {
        if (rect.Width == 0 || rect.Height == 0)
        {
            return null;
        }

        // The source is read at the scaled size and shrunk back below. For example, a 100x50 rect
        // at factor 1.5 reads 150x75 pixels starting at rect.X, rect.Y and is drawn down to
        // 100x50.
        var scalingFactor = Program.GetScalingFactor();
        int nWidth = (int)(rect.Width * scalingFactor);
        int nHeight = (int)(rect.Height * scalingFactor);

        // The factor also sets Program.screenDPI for SetResolution: a factor of 1.5 gives 144. At
        // 1.2 or below, the previous value is kept.
        if (scalingFactor > 1.9f)
        {
            // 192 dpi
            Program.screenDPI = 192;
        }
        else if (scalingFactor > 1.7f)
        {
            // 168 dpi
            Program.screenDPI = 168;
        }
        else if (scalingFactor > 1.4f)
        {
            // 144 dpi
            Program.screenDPI = 144;
        }
        else if (scalingFactor > 1.2f)
        {
            // 120 dpi
            Program.screenDPI = 120;
        }

        var hscrdc = Win32.GetWindowDC(handle);
        var hmemdc = Win32.CreateCompatibleDC(hscrdc);
        var hBitmap = Win32.CreateCompatibleBitmap(hscrdc, nWidth, nHeight);
        var hOld = Win32.SelectObject(hmemdc, hBitmap);
        // CaptureBlt also copies layered windows, not only the plain desktop.
        Win32.BitBlt(hmemdc, 0, 0, nWidth, nHeight, hscrdc, rect.X, rect.Y, CopyPixelOperation.SourceCopy | CopyPixelOperation.CaptureBlt);
        // The old bitmap is selected back into the memory DC before that DC is deleted, which
        // frees hBitmap for FromHbitmap and for DeleteObject later.
        Win32.SelectObject(hmemdc, hOld);
        Win32.DeleteDC(hmemdc);
        Win32.ReleaseDC(handle, hscrdc);

        var bitmap = new Bitmap(rect.Width, rect.Height);
        using (var image = Image.FromHbitmap(hBitmap))
        {
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.SmoothingMode = SmoothingMode.HighSpeed;
                graphics.DrawImage(image, 0, 0, rect.Width, rect.Height);
            }
            Win32.DeleteObject(hBitmap);
        }
        bitmap.SetResolution(Program.screenDPI, Program.screenDPI);
        return bitmap;
    }

    /// <summary>
    /// The patch is built before base.OnMouseUp, so RegionMan is read before the tools handle this
    /// release.
    /// </summary>
    protected override void OnMouseUp(MouseEventArgs e) {
        if (e.Button.Equals(MouseButtons.Left)) {
            // Only a selection that a drag is still changing is new; a committed one already has
            // its patch, and a plain click or a cancelled drag leaves one.
            var isSelected = RegionMan.SelectedPath != null && !RegionMan.IsCommited;
            if (!isSelected) {
                return;
            }

            var blurForm = new FormBlurArea();
            // -1 is HWND_TOPMOST, used as the insert-after window in SetWindowPos below.
            IntPtr InsertAfterHandle = new IntPtr(-1);

            blurForm.FormBorderStyle = FormBorderStyle.None;
            blurForm.MaximizeBox = false;
            blurForm.MinimizeBox = false;
            blurForm.ShowInTaskbar = false;
            blurForm.StartPosition = FormStartPosition.Manual;
            // The selection's bounds are client coordinates of this form, used unchanged as screen
            // positions for both the patch and the capture below.
            blurForm.Location = new Point(RegionMan.RegionBound.X, RegionMan.RegionBound.Y);
            blurForm.MinimumSize = new Size(1, 1);
            blurForm.Size = new Size(RegionMan.RegionBound.Width, RegionMan.RegionBound.Height);


            var rcBlur = new Rectangle(RegionMan.RegionBound.X, RegionMan.RegionBound.Y, RegionMan.RegionBound.Width,
                RegionMan.RegionBound.Height);
            Bitmap blurImg;
            using (var captured = CaptureRectangleNativeMJ(Win32.GetDesktopWindow(), rcBlur))
                blurImg = new Bitmap(captured);
            // Patches of 10 pixels or less on a side keep the unblurred capture. BlurIntensity is
            // a user setting that defaults to 5.
            if (RegionMan.RegionBound.Width > 10 && RegionMan.RegionBound.Height > 10)
                Program.GaussianBlur(blurImg, Settings.Default.BlurIntensity);
            blurForm.BackgroundImage = blurImg;


            // The patch is added to the control panel's list before SetWindowPos and is removed
            // again only if that call fails.
            Program.g_ControlPanel.p_BlurForms.Add(blurForm);


            // NOMOVE and NOSIZE mean only the Z-order changes. Reading Handle creates the window.
            // If the call fails, the patch is closed and leaves the list.
            if (!Win32.SetWindowPos(blurForm.Handle, InsertAfterHandle, RegionMan.RegionBound.X, RegionMan.RegionBound.Y,
                    RegionMan.RegionBound.Width, RegionMan.RegionBound.Height,
                    SetWindowPosFlags.SWP_NOACTIVATE | SetWindowPosFlags.SWP_NOMOVE | SetWindowPosFlags.SWP_NOSIZE))
            {
                blurForm.Close();
                Program.g_ControlPanel.p_BlurForms.Remove(blurForm);
            }
            else
                Win32.ShowWindow(blurForm.Handle, 5);

            // DoEvents lets the new patch paint, and Focus takes keyboard focus back from it so
            // that Escape still reaches this form.
            Application.DoEvents();
            Focus();
        }

        Invalidate();

        base.OnMouseUp(e);
    }

    /// <summary>
    /// base paints the screenshot background, then the tools draw over it.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        ToolMan.DrawTool(e.Graphics);
    }

    #endregion

    #region Dialog Actions

    /// <summary>
    /// Gives the same result as Escape, except that the form closes before FinishTask(null) runs.
    /// </summary>
    public void CloseCapture() {
        CaptureScreen.Instance.Canceled = true;
        Close();
        CaptureTask.FinishTask(null);
    }

    #endregion

    private void Tool_DoubleClick(object sender, EventArgs e)
    {
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CaptureScreenForm));
        toolTip1 = new System.Windows.Forms.ToolTip(components);
        saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
        colorDialog1 = new System.Windows.Forms.ColorDialog();
        fontDialog1 = new System.Windows.Forms.FontDialog(); 
        SuspendLayout(); 
        // 
        // fontDialog1
        // 
        fontDialog1.AllowScriptChange = false;
        fontDialog1.AllowSimulations = false;
        fontDialog1.AllowVectorFonts = false;
        fontDialog1.AllowVerticalFonts = false;
        fontDialog1.FontMustExist = true;
        fontDialog1.MaxSize = 72;
        fontDialog1.MinSize = 7; 
        // 
        // CaptureScreenForm
        // 
        AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        ClientSize = new System.Drawing.Size(728, 461);
        Cursor = System.Windows.Forms.Cursors.Arrow;
        Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
        Margin = new System.Windows.Forms.Padding(4);
        Name = "CaptureScreenForm";
        Text = "CaptureScreenForm";
        TopMost = false; 
        ResumeLayout(false);
    }

    #endregion
}
