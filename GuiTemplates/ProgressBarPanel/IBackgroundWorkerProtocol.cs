/*
 * Declares the callbacks a background task supplies: the work itself, progress and completion
 * handlers, and a message shown at initialization.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using GuiTemplates.TELVOTROCropper;
using GuiTemplates.BackgroundWorker;

namespace GuiTemplates.ProgressBarPanel
{
    public interface IBackgroundWorkerProtocol
    {
        void doWork(object sender, DoWorkEventArgs e);
    	void progressChanged();
    	void onWorkCompleted(object sender, RunWorkerCompletedEventArgs e);
        String getInitializationMessage();
    }
}
