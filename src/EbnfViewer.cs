/*
 * Parses a grammar file through the static Scanner, Parser, Symbol and Node classes, then draws
 * the current rule's image into an auto-sized picture box inside a scrolling control. Left clicks
 * hit-test nonterminal nodes of the drawn graph and switch to that rule, pushing it onto a history
 * stack that right clicks pop. A folder watcher reports newer writes of the loaded file through
 * GrammarChanged on the UI thread, and settings changes re-measure and redraw. The image can be
 * copied to the clipboard or saved, with metafiles written through GDI calls. All graph data lives
 * in static state that LoadGrammar resets and rebuilds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.IO;

namespace EbnfVisualizer
{
	public class EbnfViewer : UserControl
	{
	  private System.ComponentModel.IContainer components = null;
	  private PictureBox pictureBox;

	  public EbnfViewer ()
	  {
	    //
	    // Erforderlich für die Windows Form-Designerunterstützung
	    //
	    InitializeComponent();

      Program.SettingsChanged += new EventHandler<EventArgs>(OnSettingsChanged);

      this.watcher.Changed += new FileSystemEventHandler (this.WatcherChanged);
	  }

	  /// <summary>
	  /// Rule currently drawn; the field is assigned directly wherever no RuleChanged event is
	  /// wanted.
	  /// </summary>
	  private Symbol ruleSymbol;
	  /// <summary>
	  /// Rules reached by clicks or SwitchToRule, with the shown one on top; right clicks pop back
	  /// through it.
	  /// </summary>
	  private Stack<Symbol> ruleHistory = new Stack<Symbol> ();

	  public Symbol RuleSymbol
	  {
	    get
	    {
	      return this.ruleSymbol;
	    }
	    // Each assignment redraws and raises RuleChanged, even when the same rule is set again;
	    // ruleHistory is not touched here, so callers push afterwards.
	    set
	    {
	      this.ruleSymbol = value;
	      this.DrawRuleImage ();
	      this.RaiseRuleChanged (new RuleChangedEventArgs (value));
	    }
	  }

	  public event EventHandler<RuleChangedEventArgs> RuleChanged;
	  public event EventHandler<EventArgs> GrammarChanged;

	  private string fileName;
	  /// <summary>
	  /// Write time last seen, so repeated watcher events for one save raise GrammarChanged only
	  /// once.
	  /// </summary>
	  private DateTime lastWriteTime;
	  /// <summary>
	  /// Watches the whole folder of the grammar; WatcherChanged picks out the loaded file.
	  /// </summary>
	  private FileSystemWatcher watcher = new FileSystemWatcher ();
	  
	  public string FileName
	  {
	    get { return this.fileName; }
	  }

	  public void LoadGrammar (string fileName)
	  {
	    this.fileName = fileName;
	    // Recorded before loading, so only later writes count as changes.
	    this.lastWriteTime = System.IO.File.GetLastWriteTime (fileName);
	    // No filter is set, so events for every file in the folder arrive and are filtered by
	    // path.
	    this.watcher.Path = System.IO.Path.GetDirectoryName (fileName);
	    this.watcher.EnableRaisingEvents = true;

	    this.LoadGrammar ();
	  }

	  /// <summary>
	  /// Re-reads the file named in fileName; the static symbol and node tables are emptied first
	  /// so a reload does not mix old and new rules.
	  /// </summary>
	  public void LoadGrammar ()
	  {
		Symbol.Clear();
	    Node.nodes = new ArrayList();
	    // Cleared through the field, so no redraw or RuleChanged happens here and the old image
	    // stays until a rule is set.
	    this.ruleSymbol = null;
	    this.ruleHistory.Clear ();
	    // The scanner must be set to the file before Parser.Parse reads from it.
	    Scanner.Init(this.fileName);
	    Parser.Parse();
	    Node.Optimize();
	    Node.CalcGraphSizes();
      //das muss nocheinmal gemacht werden, 
      //damit nach dem optimieren die groessen auch stimmen!
	    Node.CalcGraphSizes();
	  }

      /// <summary>
      /// Does nothing unless the shown image is a metafile.
      /// </summary>
      public void CopyImageToClipboard()
      {
        Metafile metafile = this.pictureBox.Image as Metafile;

        if (metafile != null)
        {
          // Cloned because obtaining the handle leaves a Metafile unusable, and the displayed
          // image must stay drawable.
          using (metafile = (Metafile)metafile.Clone())
          {
            IntPtr hEnhMF = metafile.GetHenhmetafile();

            if (!hEnhMF.Equals(IntPtr.Zero))
            {
              // A separate copy is made because the clipboard takes ownership of the handle it is
              // given; the local handle is deleted below either way.
              IntPtr hEMF = NativeMethods.CopyEnhMetaFile(hEnhMF, IntPtr.Zero);

              if (!hEMF.Equals(IntPtr.Zero))
              {
                // If the clipboard cannot be opened or emptied, nothing is placed on it.
                if (NativeMethods.OpenClipboard(this.Handle))
                {
                  if (NativeMethods.EmptyClipboard())
                  {
                    NativeMethods.SetClipboardData(14, hEMF);
                    NativeMethods.CloseClipboard();
                  }
                }
              }

              // Eigene MetaDatei wieder löschen
              NativeMethods.DeleteEnhMetaFile(hEnhMF);
            }
          }
        }
      }

      /// <summary>
      /// EMF output is written from raw metafile bits; every other format goes through Image.Save
      /// on the shown image.
      /// </summary>
      public void SaveImage(string fileName, ImageFormat format)
      {
        if (format == ImageFormat.Emf)
        {
          this.SaveEnhancedMetafile(fileName);
          return;
        }
        else
          this.pictureBox.Image.Save(fileName, format);
      }

      private void SaveEnhancedMetafile(string fileName)
      {
        Metafile metafile = this.pictureBox.Image as Metafile;

        if (metafile != null)
        {
          using (metafile = (Metafile)metafile.Clone())
          {
            IntPtr hEnhMF = metafile.GetHenhmetafile();
            // The first call with zero size and a null buffer returns the byte count; the second
            // fills a buffer of that size.
            uint size = NativeMethods.GetEnhMetaFileBits(hEnhMF, 0, null);
            byte[] buffer = new byte[size];
            NativeMethods.GetEnhMetaFileBits(hEnhMF, size, buffer);
            // The handle is deleted once its bytes are copied; if the image is not a metafile, no
            // file is created.
            NativeMethods.DeleteEnhMetaFile(hEnhMF);

            using (FileStream fs = File.Create(fileName))
            {
              fs.Write(buffer, 0, buffer.Length);
            }
          }
        }
      }

      /// <summary>
      /// Writes one file per rule, named after the rule, e.g. rule Expr in folder out becomes
      /// out\Expr.emf; File.Create overwrites existing files.
      /// </summary>
      public void SaveImages(string folderName)
      {
        Symbol oldRuleSymbol = this.ruleSymbol;
        foreach (Symbol symbol in Symbol.Rules)
        {
          string fileName = Path.Combine(folderName, symbol.Name + ".emf");
          // The field is set instead of the property so no RuleChanged fires per rule; the shown
          // rule is restored and redrawn after the loop.
          this.ruleSymbol = symbol;
          this.DrawRuleImage();
          this.SaveEnhancedMetafile(fileName);
        }
        this.ruleSymbol = oldRuleSymbol;
        this.DrawRuleImage();
      }

	  /// <summary>
	  /// Jumps to a named rule and records it in the history as a click would.
	  /// </summary>
	  internal void SwitchToRule (string ruleName)
	  {
	    Symbol newRuleSymbol = Symbol.Find (ruleName);
	    this.RuleSymbol = newRuleSymbol;
	    this.ruleHistory.Push (newRuleSymbol);
	  }

	  private void DrawRuleImage ()
	  {
	    using (Graphics g = this.CreateGraphics ())
	    {
	      // The image shown before is released once the new one replaces it.
	      Image oldImage = this.pictureBox.Image;
          // The control's device context serves as reference for the drawing and is released
          // before the Graphics is disposed.
          this.pictureBox.Image = Node.DrawRuleImage (g.GetHdc (), this.ruleSymbol);
	      if (oldImage != null)
	        oldImage.Dispose ();
	      g.ReleaseHdc ();
	    }
	  }

	  /// <summary>
	  /// Hit-tests one sequence of nodes, following NextNode until the node flagged Up has been
	  /// checked, and returns the first nonterminal whose box from PosBegin to PosEnd contains p,
	  /// edges included; returns null if none matches.
	  /// </summary>
	  private Node FindNodeFromPoint (Node n, PointF p)
	  {
	    bool up = true;
	    for (; (n != null) && up; n = n.NextNode)
	    {
	      // Only nonterminals can be hit, since only they lead to another rule.
	      if (n.NodeType == NodeType.NonTerminal)
	      {
	        if ((p.X >= n.PosBegin.X) && (p.X <= n.PosEnd.X))
	        {
	          if ((p.Y >= n.PosBegin.Y) && (p.Y <= n.PosEnd.Y))
	          {
	            return n;
	          }
	        }
	      }
	      else if ((n.NodeType == NodeType.Option) ||
	        (n.NodeType == NodeType.Iteration) ||
	        (n.NodeType == NodeType.ReRun))
	      {
	        // Option, Iteration and ReRun hold their inner sequence in SubNode; a ReRun may also
	        // carry IterativeGraph, which is searched next.
	        Node foundNode = this.FindNodeFromPoint (n.SubNode, p);
	        if (foundNode != null)
	        {
	          return foundNode;
	        }
	        if ((n.NodeType == NodeType.ReRun) && (n.IterativeGraph != null))
	        {
	          foundNode = this.FindNodeFromPoint (n.IterativeGraph, p);
	          if (foundNode != null)
	          {
	            return foundNode;
	          }
	        }
	      }
	      else if (n.NodeType == NodeType.Alternative)
	      {
	        // Branches are linked by DownNode starting with n itself, and each branch's SubNode is
	        // searched in order.
	        for (Node sn = n; sn != null; sn = sn.DownNode)
	        {
	          Node foundNode = this.FindNodeFromPoint (sn.SubNode, p);
	          if (foundNode != null)
	          {
	            return foundNode;
	          }
	        }
	      }
	      // Up marks the last node of this sequence, so the loop stops after it.
	      if (n.Up)
	      {
	        up = false;
	      }
	    }
	    return null;
	  }

	  private void RaiseRuleChanged (RuleChangedEventArgs ruleChangedEventArgs)
	  {
	    // Copied to a local so a subscriber removing itself between test and call cannot cause a
	    // null call.
	    EventHandler<RuleChangedEventArgs> handler = this.RuleChanged;
	    if (handler != null)
	      handler (this, ruleChangedEventArgs);
	  }

	  private void RaiseGrammarChanged ()
	  {
	    EventHandler<EventArgs> handler = this.GrammarChanged;
	    if (handler != null)
	      handler (this, new EventArgs ());
	  }

    /// <summary>
    /// Sizes are recalculated first so the redraw uses the new settings.
    /// </summary>
    private void OnSettingsChanged(object sender, EventArgs args)
    {
      Node.CalcGraphSizes();
      this.DrawRuleImage();
    }

	  private void PictureBox_MouseDown (object sender, MouseEventArgs e)
	  {
	    if (this.ruleSymbol == null) return;

	    if (e.Button == MouseButtons.Left)
	    {
	      // Click coordinates are relative to the picture box, which sits at the origin, and are
	      // matched against node positions of the current rule's graph.
	      Node n = this.FindNodeFromPoint (this.ruleSymbol.Graph.l, new PointF (e.X, e.Y));

	      if (n != null)
	      {
	        Symbol symbol = n.Symbol;
	        this.RuleSymbol = symbol;
	        this.ruleHistory.Push (symbol);
	      }
	    }
	    else if (e.Button == MouseButtons.Right)
	    {
	      // The bottom entry is never popped, so the first rule reached can always be returned to.
	      if (this.ruleHistory.Count > 1)
	      {
	        this.ruleHistory.Pop ();
	        // Peek, not Pop, since the previous rule stays on the stack as the shown one.
	        this.RuleSymbol = this.ruleHistory.Peek ();
	      }
	    }
	  }

	  /// <summary>
	  /// Clicks on the empty area around the picture take the same path, so back navigation works
	  /// there too.
	  /// </summary>
	  private void EbnfViewer_MouseDown (object sender, MouseEventArgs e)
	  {
	    this.PictureBox_MouseDown (this, e);
	  }

	  protected override void Dispose (bool disposing)
	  {
	    if (disposing)
	    {
	      // The settings event is static and the watcher holds the folder open, so both are let go.
	      Program.SettingsChanged -= new EventHandler<EventArgs>(OnSettingsChanged);
	      this.watcher.Dispose ();
	    }
	    if (disposing && (components != null))
	    {
	      components.Dispose ();
	    }
	    base.Dispose (disposing);
	  }

	  private void InitializeComponent ()
	  {
	    this.pictureBox = new PictureBox ();
	    ((ISupportInitialize)this.pictureBox).BeginInit ();
	    this.SuspendLayout ();
	    // 
	    // pictureBox
	    // 
	    this.pictureBox.Location = new Point (0, 0);
	    this.pictureBox.Name = "pictureBox";
	    this.pictureBox.Size = new Size (116, 103);
	    // The picture box takes each image's size; with AutoScroll on the control, larger diagrams
	    // scroll.
	    this.pictureBox.SizeMode = PictureBoxSizeMode.AutoSize;
	    this.pictureBox.TabIndex = 0;
	    this.pictureBox.TabStop = false;
	    this.pictureBox.MouseDown += new MouseEventHandler (this.PictureBox_MouseDown);
	    // 
	    // EbnfViewer
	    // 
	    this.AutoScaleDimensions = new SizeF (6F, 13F);
	    this.AutoScaleMode = AutoScaleMode.Font;
	    this.AutoScroll = true;
	    this.Controls.Add (this.pictureBox);
	    this.DoubleBuffered = true;
	    this.Name = "EbnfViewer";
	    this.Size = new Size (184, 167);
	    this.MouseDown += new MouseEventHandler (this.EbnfViewer_MouseDown);
	    ((ISupportInitialize)this.pictureBox).EndInit ();
	    this.ResumeLayout (false);
	    this.PerformLayout ();
	  }

	  private void WatcherChanged (object sender, FileSystemEventArgs e)
	  {
	    // Case-insensitive full path match, as Windows paths are case-insensitive.
	    if (string.Compare (e.FullPath, this.fileName, true) == 0)
	    {
	      DateTime currentWrite = System.IO.File.GetLastWriteTime (this.fileName);
	      if (currentWrite > this.lastWriteTime)
	      {
	        this.lastWriteTime = currentWrite;
	        // Watcher events arrive on a worker thread, so the event is marshalled to the
	        // control's UI thread.
	        this.BeginInvoke(new RaiseGrammarChangedDelegate(this.RaiseGrammarChanged));
	      }
	    }
	  }
	  private delegate void RaiseGrammarChangedDelegate();

	  /// <summary>
	  /// Win32 imports for reading and copying metafile handles and for clipboard access.
	  /// </summary>
	  private static class NativeMethods
	  {
	    [DllImport ("gdi32", EntryPoint = "GetEnhMetaFileBits")]
	    public static extern UInt32 GetEnhMetaFileBits (IntPtr hemf, uint cbBuffer, Byte[] lpbBuffer);

        [DllImport("gdi32.dll")]
        public static extern IntPtr CopyEnhMetaFile(IntPtr hemfSrc, IntPtr hNULL); 

        [DllImport("gdi32")]
        public static extern bool DeleteEnhMetaFile(IntPtr hemf);

        [DllImport("user32.dll")]
	    public static extern bool OpenClipboard(IntPtr hWndNewOwner);

	    [DllImport("user32.dll")]
	    public static extern bool EmptyClipboard();

	    [DllImport("user32.dll")]
	    public static extern IntPtr SetClipboardData(uint uFormat, IntPtr hMem);

	    [DllImport("user32.dll")]
	    public static extern bool CloseClipboard();
	  }
	}
}
