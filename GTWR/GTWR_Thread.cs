/*
 * Runs one regression on a background thread. The constructor hands the settings to GP and creates
 * the thread, start launches run, and cancel aborts it. run validates the settings before calling
 * GTWR_main, since validation builds the xyt list passed to it. Progress and errors reach the user
 * through COMMONMETHOD.processingbar and message boxes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
namespace GTWR
{
    public class GTWR_Thread
    {
        public Thread _thread;
        public GTWR_P GP = new GTWR_P();
        public int i = 10000;
        public int timenow = 0;
        public string filename = "";
        /// <summary>
        /// True while run is working; cancel and a failed validation set it back to false.
        /// </summary>
        public bool runing = false;
        public List<string> ErrorMessage = new List<string>();
        public GTWR_Thread(GTWR_Processing gpinf)
        {
            GP.GuideParameters = gpinf;
            _thread = new Thread(new ThreadStart(this.run));

        }
        public void start()
        {
            _thread.Start();
        }
        public void cancel()
        {
            if (_thread!=null)
            {
                runing = false;
                COMMONMETHOD.processingbar = 0;
                _thread.Abort();
            }
        }
        private void run()
        {
            try
            {
                runing = true;

                string s;
                if ((s = GP.GuideParameters.Format_ValidateMySelf()) != "")
                {
                    // A declined overwrite stops without a message because the user has already
                    // answered the prompt.
                    if (s == "Error - Output class exists!")
                    {
                        runing = false;
                        COMMONMETHOD.processingbar = 0;
                        return;
                    }
                    ErrorMessage.Add(s);
                    System.Windows.Forms.MessageBox.Show(s, "Geographically and Temporally Weighted Regression", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    runing = false;
                    COMMONMETHOD.processingbar = 0;

                    return;
                }
                COMMONMETHOD.processingbar = 10;


                // The xyt passed here was filled by Format_ValidateMySelf just above.
                GP.GTWR_main(GP.GuideParameters.idp, GP.GuideParameters.xyt, GP.GuideParameters.dp, GP.GuideParameters.openpath, false, GP.GuideParameters.outputpath);
                runing = false;
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.ToString(), "Geographically and Temporally Weighted Regression", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

        }
        
    }
}
