using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using Dordebex.PhotoStacker.PhotoStackerLib;
using Dordebex.PhotoStacker.PhotoStackerLib.Settings;
using Garbera.Util;

namespace PhotoStackerChanger
{
    public partial class TimerForm : BasePhotoStackerForm
    {

        #region Constructor

        public TimerForm()
        {
            InitializeComponent();
        }

        #endregion

        #region Window events


        /// <summary>
        /// Capture all system close events.
        /// </summary>
        /// <param name="m"></param>
        protected override void WndProc( ref Message m )
        {
            // Capture all system close requests so that closing the window ends every copy of the
            // program.
            const int SC_CLOSE = 0xF060;
            const int WM_SYSCOMMAND = 0x112;

            // Can check other window messages here

            base.WndProc( ref m );

            // The low four bits of wParam are used by the system, so they are masked off before
            // comparing with SC_CLOSE.
            if ( (m.Msg == WM_SYSCOMMAND) && ( (m.WParam.ToInt32() & 0xFFF0) == SC_CLOSE ) )
            {
                const int ERROR_SAME_DESKTOP = 1400;
                
                // Only an exact SC_CLOSE, with no low bits set, kills processes.
                if ( m.WParam.ToInt32() == SC_CLOSE )
                {
                    try
                    {
                        // Prefers the .vshost process name when run under the Visual Studio host,
                        // otherwise the product name. Every match is killed, including this
                        // process.
                        Process[] processes = Process.GetProcessesByName( System.Windows.Forms.Application.ProductName + ".vshost" );
                        if( processes.Length < 1 )
                           processes = Process.GetProcessesByName( System.Windows.Forms.Application.ProductName );
                        foreach( Process p in processes ) p.Kill();
                    }
                    catch( Win32Exception we )
                    {
                        // ERROR_SAME_DESKTOP ends the handler quietly; any other Win32 error is
                        // rethrown out of WndProc.
                        if ( we.NativeErrorCode == ERROR_SAME_DESKTOP )
                        {
                            // quit if we're on winlogon
                            return;
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles the Form closing events.  This hides the form and cancels the event in 
        /// all cases in which the user is requesting a form close.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TimerForm_FormClosing( object sender, FormClosingEventArgs e )
        {
            // Only Windows shutdown and Task Manager may close the form. Every other close is
            // cancelled and the form hidden, so ShowDialog in Main keeps blocking.
            if( e.CloseReason == CloseReason.WindowsShutDown ||
                e.CloseReason == CloseReason.TaskManagerClosing )
            {
                // Allow Windows or the Task Manager to close.
                return;
            }

            // Do not allow the form to be closed by the user.
            e.Cancel = true;
            this.Hide();
        }

        /// <summary>
        /// All sizing is not allowed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TimerForm_SizeChanged( object sender, EventArgs e )
        {
            // Keeps the form at its designer size. Setting Size raises SizeChanged again, but with
            // the same size nothing further changes.
            this.Size = new Size( 292, 266 );
        }

        #endregion
    }
}
