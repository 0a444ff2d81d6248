/*
 * Shows a debugger variable's value in one of five visualizer dialogs while the file holding that
 * value is still being produced. Each get…Value method starts the chosen dialog modally on its own
 * thread through a second instance of this class, then polls about once a second. On each tick it
 * queues onto the dialog's thread a step that fills the expression box from the parameter-name
 * file and advances the progress bar. Once the value file exists, it queues the matching Show
 * method to load it. Polling stops when the file appears or the dialog thread ends.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using IBM.Data.Tools.Utilities.Common;

namespace IBM.Data.Tools.Debugger.Visualizers
{
	/// <summary>
	/// An instance plays one of two roles: the poller, built with the DB2DebugCustomViewer and
	/// owning oThread and both stream fields, or a dialog runner, built with a single form and used
	/// only for its Show…Visualizer method.
	/// </summary>
	public class DebugThreadViewer
	{
		private DB2DebugCustomViewer dB2DebugCustomViewer = null;
		private frmImageVisualizer imageVisualizer = null;
		private frmBinaryVisualizer binaryVisualizer = null;
		private frmTextVisualizer textVisualizer = null;
		private frmXMLVisualizer xmlVisualizer = null;
		private frmVideoAudioVisualizer videoVisualizer = null;
		/// <summary>
		/// Thread that runs the modal dialog; the poll loop stops once IsAlive turns false, and
		/// TerminateThread aborts it if it is still alive.
		/// </summary>
		private Thread oThread = null;
		/// <summary>
		/// Kept in fields rather than locals so TerminateThread can close them if a read is cut
		/// short.
		/// </summary>
		private FileStream fsParamName = null;
		private FileStream fsBytes = null;
		
		public DebugThreadViewer()
		{
		}

		public DebugThreadViewer(DB2DebugCustomViewer dB2DebugCustomViewer)
		{
			this.dB2DebugCustomViewer = dB2DebugCustomViewer;
		}
		
		/// <summary>
		/// The form constructors build the dialog-runner instance; only the matching form field is
		/// set, so that instance's dB2DebugCustomViewer and oThread stay null.
		/// </summary>
		public DebugThreadViewer(frmImageVisualizer v)
		{
			imageVisualizer = v;
		}

		public DebugThreadViewer(frmBinaryVisualizer v)
		{
			binaryVisualizer = v;
		}

		public DebugThreadViewer(frmTextVisualizer v)
		{
			textVisualizer = v;
		}

		public DebugThreadViewer(frmXMLVisualizer v)
		{
			xmlVisualizer = v;
		}
		
		public DebugThreadViewer(frmVideoAudioVisualizer v)
		{
			videoVisualizer = v;
		}

		public void getImageValue()
		{
		    try 
		    {
				// Path of the file whose arrival means the value is ready; it is read once and
				// then checked on every tick.
				string sExpression = DB2DebugCustomViewer.getVarValueSource();
				// The dialog runs from a separate instance that holds only the form, so its
				// blocking ShowDialog call ties up that thread and not this loop.
				DebugThreadViewer tc = new DebugThreadViewer(dB2DebugCustomViewer.getImageVisualizer());
				oThread = new Thread(new ThreadStart(tc.ShowImageVisualizer));
				oThread.Start();
				// The do-while gives at least one tick: with a 1000 ms sleep, a file that appears
				// after about 3.5 s gets up to four progress steps before the check sees it.
				do
				{
				    // Queued, not run here: the box is refilled only while it is still blank, so
				    // after initTxtExpression succeeds, later ticks just advance the progress bar.
				    updateWindow(dB2DebugCustomViewer.getImageVisualizer(), delegate
				    {
				        if (dB2DebugCustomViewer.getImageVisualizer().getTxtExpression().Text.Trim().Length == 0)
						    initTxtExpression();
				        dB2DebugCustomViewer.getImageVisualizer().UpdateProgressBar();
				    });
				    Thread.Sleep(1000);
				    // When the file is found, the Show call is queued in the same tick and the
				    // loop condition then exits; if the dialog closes first, the loop ends without
				    // showing anything.
				    if (File.Exists(sExpression))
						updateWindow(dB2DebugCustomViewer.getImageVisualizer(), delegate { ShowImage(sExpression); });
				}
				while (!File.Exists(sExpression) && oThread.IsAlive);
		    }
		    catch (Exception e)
		    {
				// Only failures on this polling thread land here; exceptions inside queued
				// delegates are raised on the dialog's thread.
				MessageBox.Show(e.Message , "",MessageBoxButtons.OK, MessageBoxIcon.Error);
		    }
		}
		
		public void getBinaryValue()
		{
		    try 
		    {
				// Same polling scheme as getImageValue, using the binary form and ShowBinary.
				string sExpression = DB2DebugCustomViewer.getVarValueSource();
				DebugThreadViewer tc = new DebugThreadViewer(dB2DebugCustomViewer.getBinaryVisualizer());
				oThread = new Thread(new ThreadStart(tc.ShowBinaryVisualizer));
				oThread.Start();
				do
				{
		    		updateWindow(dB2DebugCustomViewer.getBinaryVisualizer(), delegate
		    		{
		    		    if (dB2DebugCustomViewer.getBinaryVisualizer().getTxtExpression().Text.Trim().Length == 0)
						    initTxtExpression();
		    		    dB2DebugCustomViewer.getBinaryVisualizer().UpdateProgressBar();
		    		});
		    		Thread.Sleep(1000);
		    		if (File.Exists(sExpression))
						updateWindow(dB2DebugCustomViewer.getBinaryVisualizer(), delegate { ShowBinary(sExpression); });
				}
				while (!File.Exists(sExpression) && oThread.IsAlive);
		    }
		    catch (Exception e1)
		    {
				MessageBox.Show(e1.Message , "",MessageBoxButtons.OK, MessageBoxIcon.Error);
		    }
		}
		public void getTextValue()
		{
		    try 
		    {
				// Same polling scheme, using the text form and ShowText.
				string sExpression = DB2DebugCustomViewer.getVarValueSource();
				DebugThreadViewer tc = new DebugThreadViewer(dB2DebugCustomViewer.getTextVisualizer());
				oThread = new Thread(new ThreadStart(tc.ShowTextVisualizer));
				oThread.Start();
				do
				{
				    updateWindow(dB2DebugCustomViewer.getTextVisualizer(), delegate
				    {
				        if (dB2DebugCustomViewer.getTextVisualizer().getTxtExpression().Text.Trim().Length == 0)
						    initTxtExpression();
				        dB2DebugCustomViewer.getTextVisualizer().UpdateProgressBar();
				    });
				    Thread.Sleep(1000);
				    if (File.Exists(sExpression))
						updateWindow(dB2DebugCustomViewer.getTextVisualizer(), delegate { ShowText(sExpression); });
				}
				while (!File.Exists(sExpression) && oThread.IsAlive);
		    }
		    catch (Exception e)
		    {
				MessageBox.Show(e.Message , "",MessageBoxButtons.OK, MessageBoxIcon.Error);
		    }
		}
		public void getXmlValue()
		{
		    try 
		    {
				// Same polling scheme, using the XML form and ShowXml.
				string sExpression = DB2DebugCustomViewer.getVarValueSource();
				DebugThreadViewer tc = new DebugThreadViewer(dB2DebugCustomViewer.getXmlVisualizer());
				oThread = new Thread(new ThreadStart(tc.ShowXmlVisualizer));
				oThread.Start();
				do
				{
				    updateWindow(dB2DebugCustomViewer.getXmlVisualizer(), delegate
				    {
				        if (dB2DebugCustomViewer.getXmlVisualizer().getTxtExpression().Text.Trim().Length == 0)
						    initTxtExpression();
				        dB2DebugCustomViewer.getXmlVisualizer().UpdateProgressBar();
				    });
				    Thread.Sleep(1000);
				    if (File.Exists(sExpression))
						updateWindow(dB2DebugCustomViewer.getXmlVisualizer(), delegate { ShowXml(sExpression); });
				}
				while (!File.Exists(sExpression) && oThread.IsAlive);
		    }
		    catch (Exception e)
		    {
				MessageBox.Show(e.Message , "",MessageBoxButtons.OK, MessageBoxIcon.Error);
		    }
		}

		public void getVideoAudioValue()
		{
		    try 
		    {
				string sExpression = DB2DebugCustomViewer.getVarValueSource();
				DebugThreadViewer tc = new DebugThreadViewer(dB2DebugCustomViewer.getVideoVisualizer());
				oThread = new Thread(new ThreadStart(tc.ShowMovieVisualizer));
				// SetApartmentState must be called before Start; only the video dialog thread is
				// made single-threaded apartment, and the others keep the default.
				oThread.SetApartmentState(ApartmentState.STA);
				oThread.Start();
				do
				{
				    updateWindow(dB2DebugCustomViewer.getVideoVisualizer(), delegate
				    {
				        if (dB2DebugCustomViewer.getVideoVisualizer().getTxtExpression().Text.Trim().Length == 0)
						    initTxtExpression();
				        dB2DebugCustomViewer.getVideoVisualizer().UpdateProgressBar();
				    });
				    Thread.Sleep(1000);
				    if (File.Exists(sExpression))
						updateWindow(dB2DebugCustomViewer.getVideoVisualizer(), delegate { ShowMovie(sExpression); });
				}
				while (!File.Exists(sExpression) && oThread.IsAlive);
		    }
		    catch (Exception e)
		    {
				MessageBox.Show(e.Message , "",MessageBoxButtons.OK, MessageBoxIcon.Error);
		    }
		}

		/// <summary>
		/// Runs on the dialog's thread through updateWindow and puts the first line of the
		/// parameter-name file into the expression box; all errors are dropped, so a failed attempt
		/// is simply retried on the next tick.
		/// </summary>
		private void initTxtExpression()
		{
			string sLine = null;
			StreamReader srParamName = null;

			try
			{
				DB2DebugCustomViewer.getImageSourceLocation();
				string sParamName = DB2DebugCustomViewer.getParamNameSource();
				// If the file is missing, fsParamName keeps its current value, normally null, and
				// nothing is filled.
				if (File.Exists(sParamName))
				{
					fsParamName = File.Open(sParamName, FileMode.Open, FileAccess.Read);
				}
				if (fsParamName != null)
				{
					srParamName = new StreamReader(fsParamName);
					sLine = srParamName.ReadLine();
					// Only the first line is used, with its first two characters dropped: a line
					// ABCDEF shows as CDEF. A line shorter than two characters throws, and the
					// empty catch leaves the box blank for the next tick.
					if (sLine != null)
					{
					   	// Forms are checked in a fixed order (image, binary, text, XML) and the
					   	// first visible one is taken; the video form is taken whenever it exists,
					   	// visible or not.
					   	if (dB2DebugCustomViewer.getImageVisualizer()!=null && dB2DebugCustomViewer.getImageVisualizer().Visible)
					   	{
							dB2DebugCustomViewer.getImageVisualizer().getTxtExpression().Text = sLine.Substring(2);
					   	}
					   	else if (dB2DebugCustomViewer.getBinaryVisualizer() != null && dB2DebugCustomViewer.getBinaryVisualizer().Visible)
					   	{
							dB2DebugCustomViewer.getBinaryVisualizer().getTxtExpression().Text = sLine.Substring(2);
					   	}
					   	else if (dB2DebugCustomViewer.getTextVisualizer() != null && dB2DebugCustomViewer.getTextVisualizer().Visible)
					   	{
							dB2DebugCustomViewer.getTextVisualizer().getTxtExpression().Text = sLine.Substring(2);
					   	}
					   	else if (dB2DebugCustomViewer.getXmlVisualizer() != null && dB2DebugCustomViewer.getXmlVisualizer().Visible)
					   	{
							dB2DebugCustomViewer.getXmlVisualizer().getTxtExpression().Text = sLine.Substring(2);
					   	}
					   	else if (dB2DebugCustomViewer.getVideoVisualizer() != null)
					   	{
							dB2DebugCustomViewer.getVideoVisualizer().getTxtExpression().Text = sLine.Substring(2);
					   	}
					}
				    // Reader and stream are closed and cleared after reading, so the next call
				    // reopens the file from its start.
				    srParamName.Close();
				    srParamName.Dispose();
				    srParamName = null;
				    fsParamName.Close();
				    fsParamName.Dispose();
				    fsParamName = null;
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Reads a whole file into one array in 512-byte chunks and returns null for an empty or
		/// missing file; errors are shown in a message box and whatever was gathered so far is
		/// returned.
		/// </summary>
		private byte[] getBytes(string sImage)
		{
			byte[] buffer = null;
			
			try
			{
			    MemoryStream ms = null;
			    if (File.Exists(sImage))
			    {
			        fsBytes = File.Open(sImage, FileMode.Open, FileAccess.Read);
			    }
			    if (fsBytes != null)
			    {
			        BinaryReader br = new BinaryReader(fsBytes);
			        int i = 0;
			        // Worked trace for a 1000-byte file: read 512 (i stays 0), read 488 giving
			        // 1000 bytes and i = 512, then read 0 at end of file giving i = 1024 and the
			        // loop stops.
			        int iLength = (int)br.BaseStream.Length;
			        while (i < iLength)
			        {
						byte[] byteBuferTmp = br.ReadBytes(512);
						// The first chunk becomes the buffer without advancing i, so the next read
						// still runs with i = 0.
						if (buffer == null)
						{
						    buffer = byteBuferTmp;
						    continue;
						}
						int iTotalSize = buffer.Length + byteBuferTmp.Length;
						// Each later chunk is appended by copying both parts into a new array
						// sized exactly to their total, so GetBuffer returns an array with no
						// slack.
						ms = new MemoryStream(new byte[iTotalSize],0,iTotalSize,true,true);
						ms.Write(buffer,0,buffer.Length);
						ms.Write(byteBuferTmp,0,byteBuferTmp.Length);
						buffer=ms.GetBuffer();
						// i advances by 512 even when fewer bytes were read, so a 300-byte file
						// ends after a 0-byte second read.
						i+=512;
						ms.Dispose();
						ms = null;
			        }
			        br.Close();
			        br = null;
			        fsBytes.Close();
			        fsBytes.Dispose();
			        fsBytes = null;
			    }
			    return buffer;
			}
			catch (Exception e)
			{
			    MessageBox.Show(e.Message , "",MessageBoxButtons.OK, MessageBoxIcon.Error);
			    return buffer;
			}
		}

		public void ShowImage(string sImage)
		{
		    try
		    {
				// All bytes are read first and the MemoryStream is left open, because an Image
				// from FromStream needs its stream for its lifetime; the file itself is not held
				// open.
				System.Drawing.Image oImageToDisplay = System.Drawing.Image.FromStream(new MemoryStream(File.ReadAllBytes(sImage)));
				if (oImageToDisplay != null)
				{
				    dB2DebugCustomViewer.getImageVisualizer().setImage(oImageToDisplay);
				    dB2DebugCustomViewer.getImageVisualizer().ResetProgressBar();
				    dB2DebugCustomViewer.getImageVisualizer().Update();
				    dB2DebugCustomViewer.getImageVisualizer().Refresh();
				}
		    }
		    catch 
		    {
				// Any failure, such as data that is not an image, puts a CNLS message in the info
				// area instead.
				dB2DebugCustomViewer.getImageVisualizer().setInfo(CNLS.loadString(""));
		    }
		    finally 
		    {
				// Runs on success or failure, so the picture box never keeps the wait cursor.
				dB2DebugCustomViewer.getImageVisualizer().getPictureBox().UseWaitCursor = false;
		    }
		}

		public void ShowBinary(string sImage)
		{
		    try
		    {
				byte[] byteBufer = getBytes(sImage);
				// A null buffer, from an empty or missing file, leaves the form as it is; other
				// errors are dropped silently.
				if (byteBufer != null)
				{
				    dB2DebugCustomViewer.getBinaryVisualizer().setBinary(byteBufer, sImage);
				    dB2DebugCustomViewer.getBinaryVisualizer().ResetProgressBar();
				    dB2DebugCustomViewer.getBinaryVisualizer().Update();
				    dB2DebugCustomViewer.getBinaryVisualizer().Refresh();
				}
		    }
		    catch 
		    {
		    }
		}
		
		public void ShowText(string sImage)
		{
		    try
		    {
				byte[] byteBufer = getBytes(sImage);
				if (byteBufer != null)
				{
				    // Unlike ShowBinary, no Update or Refresh call follows here.
				    dB2DebugCustomViewer.getTextVisualizer().setText(byteBufer);
				    dB2DebugCustomViewer.getTextVisualizer().ResetProgressBar();
				}
		    }
		    catch 
		    {
		    }
		}
		
		public void ShowXml(string sImage)
		{
		    try
		    {
				byte[] byteBufer = getBytes(sImage);
				if (byteBufer != null)
				{
				    dB2DebugCustomViewer.getXmlVisualizer().setXml(byteBufer);
				    dB2DebugCustomViewer.getXmlVisualizer().ResetProgressBar();
				}
		   	}
		    catch 
		    {
		    }
		}

		public void ShowMovie(string sImage)
		{
		    try
		    {
				// setVideo is called with no arguments, so the video form loads its content
				// itself.
				dB2DebugCustomViewer.getVideoVisualizer().setVideo();
				dB2DebugCustomViewer.getVideoVisualizer().ResetProgressBar();
		    }
		    catch {}
		}

		/// <summary>
		/// Runs on the dialog thread from a dialog-runner instance. ShowDialog blocks until the
		/// form closes; then the field is cleared and TerminateThread runs on this same instance,
		/// whose oThread was never set, so only its stream fields are checked.
		/// </summary>
		public void ShowImageVisualizer()
		{
		    try
		    {
		        imageVisualizer.ShowDialog();
		        imageVisualizer = null;
		        TerminateThread();
		    }
		    catch
		    {
		    }
		}
		public void ShowBinaryVisualizer()
		{
		    try
		    {
		        binaryVisualizer.ShowDialog();
		        binaryVisualizer = null;
		        TerminateThread();
		    }
		    catch (Exception e)
		    {
		      // Unlike the other runners, a failure of the binary dialog is shown in a message
		      // box.
		      MessageBox.Show(e.Message, "", MessageBoxButtons.OK, MessageBoxIcon.Error);
		    }
		}

		public void ShowTextVisualizer()
		{
		    try
		    {
		        textVisualizer.ShowDialog();
		        textVisualizer = null;
		        TerminateThread();
		    }
		    catch
		    {
		    }
		}

		public void ShowXmlVisualizer()
		{
		    try
		    {
		        xmlVisualizer.ShowDialog();
		        xmlVisualizer = null;
		        TerminateThread();
		    }
		    catch
		    {
		    }
		}

		public void ShowMovieVisualizer()
		{
		    try
		    {
		        videoVisualizer.ShowDialog();
		        videoVisualizer = null;
		        TerminateThread();
		    }
		    catch
		    {
		    }
		}

		// the polling thread touches a window's controls on the window's own thread, and only while the window is there
		private void updateWindow(Form window, MethodInvoker update)
		{
		    // BeginInvoke queues the delegate and returns at once, so the poller never waits for
		    // the UI. A form whose handle does not exist yet, as on a first tick before ShowDialog
		    // has built it, skips that update instead of throwing.
		    if (window.IsHandleCreated)
				window.BeginInvoke(update);
		}

		/// <summary>
		/// Aborts oThread if it is still running, then closes whichever stream fields are open.
		/// Each stream has its own try so a failure on one does not skip the other, and all errors
		/// are dropped.
		/// </summary>
		private void TerminateThread()
		{
		    try
		    {
				if (oThread != null)
				{
				    if (oThread.IsAlive)
				    {
					    // oThread is cleared only when it was alive; a thread that has already
					    // finished stays referenced.
					    oThread.Abort();
					    oThread = null;
				    }
				}
				try
				{
				    if (fsParamName != null)
				    {
					    fsParamName.Close();
					    fsParamName.Dispose();
					    fsParamName = null;
				    }
				}
				catch
				{
				}
				try
				{
				    if (fsBytes != null)
				    {
					    fsBytes.Close();
					    fsBytes.Dispose();
					    fsBytes = null;
				    }
				}
				catch
				{
				}
		    }
		    catch
		    {
		    }
		} // end TerminateThread
	}
}
