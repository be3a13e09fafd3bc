/*
 * Hosts a hidden tray form that edits a VisionPro tool group and serves a text command protocol
 * arriving on a data pump. A Windows Forms timer drives the work: on each tick it reads at most
 * one command, keeps edit mode alive, pumps a heartbeat whose tag alternates 0 and 1 and, while
 * online, merges per-thread tool statistics and pumps them. Commands reply on the response pump
 * with "Ack", optional data lines, then "Done" or "Not Done", or "BadCmd" for unknown words. Going
 * online detaches the image pump from the editor's input tool and starts inspection threads on
 * serialized copies of the group; going offline stops them and reattaches the pump to the editor's
 * group. Load and Save serialize the group followed by three settings lists, in the same order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Management;
using System.Timers;
using System.Threading;
using System.Security;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Windows.Forms;
using Cognex.OmniView;
using Cognex.VisionPro;
namespace Cognex.OmniBuild
{
    public partial class OmniBuild : Form
    {
        private NotifyIcon trayNotifyIcon;
        private System.Windows.Forms.ContextMenuStrip trayContextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem settingsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private Cognex.VisionPro.ToolGroup.CogToolGroupEditV2 cogToolGroupEdit;
        private System.Windows.Forms.ToolStrip toolStrip;
        private System.Windows.Forms.ToolStripButton toolStripButtonReset;
        /// <summary>
        /// Drives command polling, the edit-mode keep-alive, the heartbeat and statistics. Its
        /// interval is switched by gotoOnlineMode and gotoOfflineMode and is not set by the
        /// designer code, so until one of those runs it keeps the Timer default.
        /// </summary>
        private System.Windows.Forms.Timer omniBuildTimer;
        private System.Windows.Forms.ToolStripButton toolStripButtonLogStatistics;
        /// <summary>
        /// The group shown in the editor and run by the Test command. Inspection threads do not run
        /// this instance; startThreads hands each of them a serialized copy made by CopyToolGroup.
        /// </summary>
        private Cognex.VisionPro.ToolGroup.CogToolGroup toolGroup;
        /// <summary>
        /// Counts timer ticks spent in edit mode; serviceEditMode sends a keep-alive when it is a
        /// multiple of 40. It is not reset when edit mode ends, so the first keep-alive of a later
        /// session can come early.
        /// </summary>
        private uint divider = 0;
        /// <summary>
        /// Set by the tray Exit item or the Exit command. While it is false, closing the window
        /// only hides it and the process keeps serving commands.
        /// </summary>
        private bool okayToClose = false;
        /// <summary>
        /// True from a SetupTools command until the window is closed; that close then answers the
        /// stored command with "Done".
        /// </summary>
        private bool editMode = false;
        /// <summary>
        /// Tag of the pending SetupTools command, reused for the periodic edit-mode "Ack" and for
        /// the final "Done".
        /// </summary>
        private uint respTag;
        /// <summary>
        /// Toggles 0, 1, 0, ... on each tick so consecutive heartbeats carry different tags.
        /// </summary>
        private uint heartBeatTag = 0;
        /// <summary>
        /// Toggles between 0 and 1 on each statistics pump, like the heartbeat tag.
        /// </summary>
        private uint toolStatisticsTag = 0;
        /// <summary>
        /// Tools whose pass, fail and critical counts are merged across threads and pumped; entries
        /// are matched by groupName plus toolName. Replaced by the Statistics dialog, cleared by
        /// resetToolGroup, and written and read with the job file.
        /// </summary>
        List<ToolPropertySettings> toolsWhoseStatsHaveToBeGathered = new List<ToolPropertySettings>();
        /// <summary>
        /// Tools whose failure marks a result critical. Handed to each inspection thread when
        /// threads start, and consulted by the Test command when it builds its flag list.
        /// </summary>
        List<ToolPropertySettings> toolsThatFlagCriticalFailureWhenFailing = new List<ToolPropertySettings>();
        /// <summary>
        /// Per-tool settings passed back into the Statistics dialog through setToolGroup and stored
        /// with the job as the third list.
        /// </summary>
        List<ToolPropertySettings> currToolPropertySettings = new List<ToolPropertySettings>();
        /// <summary>
        /// Ticks since statistics were last pumped; only advanced while online.
        /// </summary>
        int numTimerTicksSinceLastStatsPump = 0;
        /// <summary>
        /// One dialog instance, reused for every Statistics click.
        /// </summary>
        Cognex.OmniView.LogSelector.StatisticsLoggingSelector statisticsLoggingSelector
               = new OmniView.LogSelector.StatisticsLoggingSelector();
        /// <summary>
        /// One worker per thread, sized in initThreads. Statistics are read from each element, and
        /// parameter changes and statistics resets are forwarded to each element in turn.
        /// </summary>
        private OmniBuildInspectionThread[] inspThreadVec;
        /// <summary>
        /// Set when the form loads and by Online, cleared by Offline. It decides whether statistics
        /// are pumped and whether Load and Save restart the threads afterwards.
        /// </summary>
        private bool isOmniviewOnline = false;
        private CogDataPump appHeartBeatPump;   // An output pump to OmniView that to indicate
        // that this applicaiton is alive.
        private CogDataPump cmdPump;            // An input pump from OmniView.
        // This is used to send commands from OmniView to OmniBuild.
        private CogDataPump respPump;           // An output pump to OmniView. This is used to send back
        // a response to the command pump.

        private CogDataPump feedbackPump;       // An output pump to OmniView that is to show the over all
        // result of the inspection.
        private CogImagePump imagePump;         // An input pump from OmniView that will be used during
        // develop mode for making adjustments to the tools.
        private CogDataPump graphicsPump;       // An output pump to OmniView that is to show the graphics
        // from the inspection.
        private CogDataPump statisticsPump;     // An output pump to OmniView that is to show the tool statistics
        // from the inspection.
        
      
        private int omniBuildOffLineTimerInterval = 20;
        /// <summary>
        /// Milliseconds between ticks after an Online command; Offline switches to the 20 ms value
        /// above.
        /// </summary>
        private int omniBuildOnLineTimerInterval = 100;
        /// <summary>
        /// Built in the constructor after InitializeComponent because it wraps cogToolGroupEdit.
        /// </summary>
        ContextMenuCustomizer contextMenuCustomizer;

        /// <summary>
        /// One-shot flag: the first tick hides the editor's toolbox and clears this flag.
        /// </summary>
        private bool notHidden = true;

        /// <summary>
        /// Creates the tray icon with its Settings and Exit menu, the toolbar with Reset and
        /// Statistics buttons, the tool group editor and the enabled timer, and wires their events
        /// to the handlers below.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OmniBuild));
            this.trayNotifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.trayContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.settingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cogToolGroupEdit = new Cognex.VisionPro.ToolGroup.CogToolGroupEditV2();
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.toolStripButtonReset = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonLogStatistics = new System.Windows.Forms.ToolStripButton();
            this.omniBuildTimer = new System.Windows.Forms.Timer(this.components);
            this.trayContextMenuStrip.SuspendLayout();
            this.toolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // trayNotifyIcon
            // 
            this.trayNotifyIcon.ContextMenuStrip = this.trayContextMenuStrip;
            this.trayNotifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("trayNotifyIcon.Icon")));
            this.trayNotifyIcon.Text = "Cognex OmniBuild";
            this.trayNotifyIcon.Visible = true;
            this.trayNotifyIcon.DoubleClick += new System.EventHandler(this.trayNotifyIcon_DoubleClick);
            // 
            // trayContextMenuStrip
            // 
            this.trayContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.settingsToolStripMenuItem,
            this.exitToolStripMenuItem});
            this.trayContextMenuStrip.Name = "trayContextMenuStrip";
            this.trayContextMenuStrip.Size = new System.Drawing.Size(125, 48);
            // 
            // settingsToolStripMenuItem
            // 
            this.settingsToolStripMenuItem.Name = "settingsToolStripMenuItem";
            this.settingsToolStripMenuItem.Size = new System.Drawing.Size(124, 22);
            this.settingsToolStripMenuItem.Text = "Settings";
            this.settingsToolStripMenuItem.Click += new System.EventHandler(this.settingsToolStripMenuItem_Click);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(124, 22);
            this.exitToolStripMenuItem.Text = "Exit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // cogToolGroupEdit
            // 
            this.cogToolGroupEdit.AllowDrop = true;
            this.cogToolGroupEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cogToolGroupEdit.ContextMenuCustomizer = null;
            this.cogToolGroupEdit.Location = new System.Drawing.Point(-1, 28);
            this.cogToolGroupEdit.Name = "cogToolGroupEdit";
            this.cogToolGroupEdit.Size = new System.Drawing.Size(735, 412);
            this.cogToolGroupEdit.TabIndex = 0;
            // 
            // toolStrip
            // 
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonReset,
            this.toolStripButtonLogStatistics});
            this.toolStrip.Location = new System.Drawing.Point(0, 0);
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.Size = new System.Drawing.Size(736, 25);
            this.toolStrip.TabIndex = 1;
            this.toolStrip.Text = "toolStrip";
            // 
            // toolStripButtonReset
            // 
            this.toolStripButtonReset.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonReset.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonReset.Image")));
            this.toolStripButtonReset.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonReset.Name = "toolStripButtonReset";
            this.toolStripButtonReset.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonReset.Text = "toolStripButtonReset";
            this.toolStripButtonReset.ToolTipText = "Reset";
            this.toolStripButtonReset.Click += new System.EventHandler(this.toolStripButtonReset_Click);
            // 
            // toolStripButtonLogStatistics
            // 
            this.toolStripButtonLogStatistics.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonLogStatistics.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonLogStatistics.Image")));
            this.toolStripButtonLogStatistics.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonLogStatistics.Name = "toolStripButtonLogStatistics";
            this.toolStripButtonLogStatistics.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonLogStatistics.Text = "Statistics";
            this.toolStripButtonLogStatistics.ToolTipText = "Statistics and Critical Failures";
            this.toolStripButtonLogStatistics.Click += new System.EventHandler(this.toolStripButtonLogStatistics_Click);
            // 
            // omniBuildTimer
            // 
            this.omniBuildTimer.Enabled = true;
            this.omniBuildTimer.Tick += new System.EventHandler(this.omniBuildTimer_Tick);
            // 
            // OmniBuild
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(736, 441);
            this.Controls.Add(this.toolStrip);
            this.Controls.Add(this.cogToolGroupEdit);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimizeBox = false;
            this.Name = "OmniBuild";
            this.Text = "Cognex OmniBuild";
            this.Load += new System.EventHandler(this.omniBuild_Load);
            this.Shown += new System.EventHandler(this.OmniBuild_Shown);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.omniBuild_FormClosing);
            this.trayContextMenuStrip.ResumeLayout(false);
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Order matters: the pumps and tool group are created before the controls, the threads are
        /// sized afterwards, and the context menu customizer needs the editor that
        /// InitializeComponent creates. numThreads is honoured only in the range 2 to 16.
        /// </summary>
        public OmniBuild(int numThreads)
        {
            new Cognex.OmniView.Utils.CogNULLClass();
            initPumps();
            initToolGroup();
            InitializeComponent();
            initThreads(numThreads);
            contextMenuCustomizer = new ContextMenuCustomizer(cogToolGroupEdit);
            cogToolGroupEdit.ContextMenuCustomizer = contextMenuCustomizer;

            // Hides the editor toolbar buttons whose Tag is the string Run, Reset, Open, Save,
            // SaveAs or Loop. Only ToolBar children of the editor are searched, and buttons whose
            // Tag is not a string stay visible.
            foreach ( Control c in cogToolGroupEdit.Controls )
            {
                ToolBar t = c as ToolBar;
                if ( t != null )
                {
                    ToolBar.ToolBarButtonCollection tbc = t.Buttons;
                    foreach ( ToolBarButton tb in tbc )
                    {
                        string tagString = tb.Tag as string;
                        if ( tagString != null )
                        {
                            if ( tagString == "Run" )
                            {
                                tb.Visible = false;
                            }

                            if ( tagString == "Reset" )
                            {
                                tb.Visible = false;
                            }

                            if ( tagString == "Open" )
                            {
                                tb.Visible = false;
                            }

                            if ( tagString == "Save" )
                            {
                                tb.Visible = false;
                            }

                            if ( tagString == "SaveAs" )
                            {
                                tb.Visible = false;
                            }

                            if ( tagString == "Loop")
                            {
                                tb.Visible = false;
                            }
                        }
                    }
                }
            }
        }

     

        /// <summary>
        /// Two paths. With okayToClose set the form tears down threads and pumps; otherwise the
        /// close is cancelled and the window hidden, so the process stays alive in the tray.
        /// </summary>
        private void omniBuild_FormClosing(object sender, FormClosingEventArgs e)
        {


            if (okayToClose == true)
            {
                // The "Exit" reply goes out with tag 0 while the response pump still exists,
                // before threads stop and pumps are disposed.
                if (respPump.IsPumpReady == true)
                {
                    this.sendExitResp(0);
                }
                // Threads are stopped before the image, feedback and graphics pumps they were
                // started with are disposed below.
                this.stopThreads();
              

                if (toolGroup != null)
                    toolGroup.Dispose();


                if (appHeartBeatPump != null)
                    appHeartBeatPump.Dispose();


                if (cmdPump != null)
                    cmdPump.Dispose();


                if (respPump != null)
                    respPump.Dispose();

                if (feedbackPump != null)
                    feedbackPump.Dispose();

                if (imagePump != null)
                    imagePump.Dispose();


                if (graphicsPump != null)
                    graphicsPump.Dispose();

                if (statisticsPump != null)
                    statisticsPump.Dispose();
            }
            else
            {

                // Closing during edit mode ends it and answers the stored SetupTools tag with
                // "Done".
                if (editMode == true)
                {
                    editMode = false;
                    e.Cancel = true;
                    this.sendDoneResp(respTag, true);
                }
                e.Cancel = true;
                this.Hide();
                // The editor's toolbox is hidden together with the window.
                if ( cogToolGroupEdit.ToolboxVisible)
                {
                    cogToolGroupEdit.ToolboxVisible = false;
                }
            }

            return;
        }

        /// <summary>
        /// Binds the editor to the group and starts inspection. isOmniviewOnline becomes true even
        /// when startThreads returned early on a missing or unready pump.
        /// </summary>
        private void omniBuild_Load(object sender, EventArgs e)
        {
            cogToolGroupEdit.Subject = toolGroup;
            startThreads();
            isOmniviewOnline = true;
        }

        /// <summary>
        /// Hides the form as soon as it first appears, leaving the tray icon as the way to reach
        /// it.
        /// </summary>
        private void OmniBuild_Shown(object sender, EventArgs e)
        {
            this.Hide();
        }

        /// <summary>
        /// Runs on the UI thread. Each tick handles at most one command, then the edit-mode
        /// keep-alive, the one-time toolbox hide, the heartbeat and, while online, statistics.
        /// </summary>
        private void omniBuildTimer_Tick(object sender, EventArgs e)
        {
            this.serviceOmniViewCmd();
            this.serviceEditMode();
        
            if (notHidden)
            {
                notHidden = false;
                if (cogToolGroupEdit.ToolboxVisible)
                {
                    cogToolGroupEdit.ToolboxVisible = false;
                }
                
            }
            // The heartbeat is pumped on every tick, online or offline.
            if (appHeartBeatPump != null)
            {
                // Tick, tock for OmniView edit mode
                appHeartBeatPump.PumpData(heartBeatTag, "TickTock");
                heartBeatTag = ((heartBeatTag + 1) % 2);
            }

            if (isOmniviewOnline == true)
            {
                // The counter counts 1 to 5 on the ticks between pumps, and the tick that finds 5
                // pumps and resets it. Statistics therefore go out once per six ticks, e.g. every
                // 600 ms at the 100 ms online interval.
                if (numTimerTicksSinceLastStatsPump == 5)
                {// Every 5th tick send tool statistics.
                    this.numTimerTicksSinceLastStatsPump = 0;
                    // Starts one zeroed entry per selected tool; the thread counts below are added
                    // into these.
                    List<ToolStatistics.Statistics> totalStatistics = new List<ToolStatistics.Statistics>(this.toolsWhoseStatsHaveToBeGathered.Count);
                    for (int i = 0; i < toolsWhoseStatsHaveToBeGathered.Count; i++)
                    {
                        ToolStatistics.Statistics s = new ToolStatistics.Statistics();
                        s.groupName = toolsWhoseStatsHaveToBeGathered[i].groupName;
                        s.toolName = toolsWhoseStatsHaveToBeGathered[i].toolName;
                        totalStatistics.Add(s);
                    }

                    //accumulate the statistics from each inspection thread

                    for (int i = 0; i < this.inspThreadVec.Length; i++)
                    {
                        // Each thread's list is searched once for every selected tool.
                        List<ToolStatistics.Statistics> threadstatistics = this.inspThreadVec[i].statisticInfo; //retrieve each threads stats.
                        foreach (ToolStatistics.Statistics stat in totalStatistics) //loop through all the tools in the tool stats list.
                        {
                            foreach (ToolStatistics.Statistics statInfo in threadstatistics) //loop through all the tools in each individual thread's stats.
                            {
                                // The first two tests require both group names to be null or both
                                // non-null, and the third requires them equal. Together they mean
                                // same group (null matches only null) and same tool name. Only the
                                // first match in a thread's list is added, because of the break.
                                if ((statInfo.groupName != null || stat.groupName == null) && // Is Info a group name if local was not and genreate Global if local is empty
                                    (statInfo.groupName == null || stat.groupName != null) && // are we both have non empty group name generate a Group Id if local is empty 
                                    (((statInfo.groupName == null && stat.groupName == null) || (statInfo.groupName == stat.groupName))
                                    && (statInfo.toolName == stat.toolName)))
                                {
                                    // We found a matched tool statistic so add this thread's values 
                                    stat.passed += statInfo.passed;
                                    stat.failed += statInfo.failed;
                                    stat.criticalFailure += statInfo.criticalFailure;
                                    break;
                                }
                            }
                        }


                    }
                    //make it a compact structure to be pumped to excalibur
                    Cognex.OmniView.Utils.CogCompactStatisticVect cogCompactStatisticVect = new Cognex.OmniView.Utils.CogCompactStatisticVect();
                    // Wire name per tool: the bare tool name for a top-level tool, and for a tool
                    // in group Group1 named Tool2 the three Inserts build "[Group1].Tool2".
                    foreach (ToolStatistics.Statistics stat in totalStatistics)
                    {
                        string name = null;
                        if (stat.groupName == null)
                        {

                            name = stat.toolName;
                        }
                        else
                        {
                            name = stat.groupName.Insert(0, "[");
                            name = name.Insert(name.Length, "].");
                            name = name.Insert(name.Length, stat.toolName);

                        }

                        cogCompactStatisticVect.Compact(name, stat.passed, stat.failed, stat.criticalFailure);
                    }

                    if (statisticsPump != null)
                    {
                        // The merged vector is pumped only when the statistics pump exists; the
                        // tag toggles after each pump.
                        cogCompactStatisticVect.Pump(statisticsPump, toolStatisticsTag);
                        toolStatisticsTag = ((toolStatisticsTag + 1) % 2);
                    }
                }
                else
                {
                    numTimerTicksSinceLastStatsPump = numTimerTicksSinceLastStatsPump + 1;
                }
            }

            
        }

        
        /// <summary>
        /// Asks for confirmation. On Yes, okayToClose is set so FormClosing tears down instead of
        /// hiding.
        /// </summary>
        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DialogResult dlgResult = MessageBox.Show(this, "You are about to exit OmniBuild.  Do you want to continue?", "Exiting", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

            if (dlgResult == DialogResult.No)
            {
                return;
            }

            okayToClose = true;
            this.Close();
        }

        private void settingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Shows the hidden form without entering edit mode, so closing it just hides it again and
        /// sends no reply.
        /// </summary>
        private void trayNotifyIcon_DoubleClick(object sender, EventArgs e)
        {
            
            this.Show();
            this.BringToFront();
            this.Focus();
        }

        /// <summary>
        /// Replaces the group with a fresh one that holds only the existing input tool; inspection
        /// threads are not stopped or restarted here.
        /// </summary>
        private void toolStripButtonReset_Click(object sender, EventArgs e)
        {
            this.resetToolGroup();
            
        }

        /// <summary>
        /// The dialog is modal, so the three lists are read back only after it closes.
        /// </summary>
        private void toolStripButtonLogStatistics_Click(object sender, EventArgs e)
        {
            this.statisticsLoggingSelector.setToolGroup(toolGroup, currToolPropertySettings);
            this.statisticsLoggingSelector.ShowDialog();
            this.toolsWhoseStatsHaveToBeGathered = this.statisticsLoggingSelector.toolsWhoseStatsHaveToBeGathered;
            this.toolsThatFlagCriticalFailureWhenFailing = this.statisticsLoggingSelector.toolsThatFlagCriticalFailureWhenFailing;
            this.currToolPropertySettings = this.statisticsLoggingSelector.toolPropertySettings;
        }

        private void toolGroupCleared(object sender, EventArgs e)
        {
            if (isOmniviewOnline == false)
            {
            }
        }

        /// <summary>
        /// The thread count defaults to the number of Win32_Processor instances that WMI returns;
        /// the query runs even when it is overridden. E.g. numThreads 4 gives 4 workers, while
        /// numThreads 1, 0 or 20 falls back to the WMI count.
        /// </summary>
        private void initThreads(int numThreads)
        {
            ManagementClass mc = new ManagementClass("Win32_Processor");
            ManagementObjectCollection instC = mc.GetInstances();
            int numInstances = instC.Count;

            if ((numThreads > 1) && (numThreads <= 16))
            {
                numInstances = numThreads;
            }

            inspThreadVec = new OmniBuildInspectionThread[numInstances];
            for (int i = 0; i < inspThreadVec.Length; i++)
            {
                inspThreadVec[i] = new OmniBuildInspectionThread();
            }


        }

        /// <summary>
        /// Returns silently, leaving the workers idle, if the thread array, a pump or the group is
        /// missing or a pump is not ready. Otherwise the image pump is detached from the editor's
        /// input tool and each worker is started with the shared pumps, its own copy of the group
        /// and the critical-failure list.
        /// </summary>
        private void startThreads()
        {
            if (this.inspThreadVec == null)
                return;

            if (imagePump == null)
                return;

            if (feedbackPump == null)
                return;

            if (graphicsPump == null)
                return;

            if (toolGroup == null)
                return;

            if (imagePump.IsPumpReady == false)
                return;

            if (feedbackPump.IsPumpReady == false)
                return;

            if (graphicsPump.IsPumpReady == false)
                return;
            
             
            // Requires the group to contain a CogMultiImageInput at the top level;
            // findImageInputTool returns null otherwise.
            Cognex.OmniView.CogMultiImageInput multiImageInputTool = findImageInputTool(this.toolGroup);
            multiImageInputTool.AttachPump(null);

            for (int i = 0; i < inspThreadVec.Length; i++)
            {
                // Save the tool group to a worker thread's memory stream, then load it and return new tool group.
                // Save to disk only do it once and subsequently load the saved tool group.
                Cognex.VisionPro.ToolGroup.CogToolGroup newToolGroup = CopyToolGroup(this.toolGroup, i == 0);
                inspThreadVec[i].start(imagePump, feedbackPump, graphicsPump, newToolGroup, toolsThatFlagCriticalFailureWhenFailing);
            }
        }

        /// <summary>
        /// Stops every worker, runs garbage collection, then reattaches the image pump to the
        /// editor group's input tool so runs of that group read from the pump again.
        /// </summary>
        private void stopThreads()
        {
            if (this.inspThreadVec == null)
                return;

            int i;
            for (i = 0; i < inspThreadVec.Length; i++)
            {
                inspThreadVec[i].stop();
            }
            // Call garbage collection to force the cleanup of the tool group, if all of the
            // threads have completed.
            System.GC.Collect();

            Cognex.OmniView.CogMultiImageInput multiImageInputTool = findImageInputTool(this.toolGroup);
            multiImageInputTool.AttachPump(this.imagePump);
        }


        /// <summary>
        /// Creates seven named pumps. The command, response and heartbeat pumps are set to text
        /// mode and are the ones this class passes strings to; the feedback, graphics and
        /// statistics pumps are binary and receive compact vectors through their Pump methods.
        /// </summary>
        private void initPumps()
        {
            cmdPump = new CogDataPump("OmniBuildCmdPump", false, 8);
            imagePump = new CogImagePump("OmniBuildImagePump", 4);
            appHeartBeatPump = new CogDataPump("OmniBuildHeartBeatPump", true, 8);
            respPump = new CogDataPump("OmniBuildRespPump", true, 8);
            feedbackPump = new CogDataPump("OmniBuildFeedbackPump", true, 32);
            graphicsPump = new CogDataPump("OmniBuildGraphicsPump", true, 32);
            statisticsPump = new CogDataPump("OmniBuildStatisticsPump", true, 32);

            appHeartBeatPump.TextMode = true;
            respPump.TextMode = true;
            cmdPump.TextMode = true;
            feedbackPump.TextMode = false;
            graphicsPump.TextMode = false;
            statisticsPump.TextMode = false;
        }

        // Perhaps this is something that should be obtained from resource, overwritten
        // by an application that derived from this class.  Now it is code that is fixed
        // for all OmniBuild applications.  This is good enough for our example.
        private void initToolGroup()
        {
            // The group starts with a single input tool. Later code finds it by type through
            // findImageInputTool, not by this name.
            Cognex.OmniView.CogMultiImageInput multiImageInputTool = new CogMultiImageInput();
            multiImageInputTool.Name = "OmniView Images";
            multiImageInputTool.TypeMask = 32;
            toolGroup = new Cognex.VisionPro.ToolGroup.CogToolGroup();
            toolGroup.Name = "OmniBuild Tool Group";

            toolGroup.Tools.Add(multiImageInputTool);
            toolGroup.GarbageCollectionEnabled = true;
            
        }

        // ------------------------------------------------------------------ 
        // The following routines are used to service OmniView commands.

        private void serviceEditMode()
        {
            // Keep-alive while editing: every 40th tick in edit mode re-sends "Ack" with the
            // SetupTools tag, e.g. about every 4 s at a 100 ms interval or every 0.8 s at 20 ms.
            if ((editMode == true) && (imagePump != null) && (toolGroup != null))
            {
                this.divider = divider + 1;  // DIVISOR SET HERE
                if (((this.divider % 40) == 0) && (respPump.IsPumpReady == true))
                {
                    if (respPump == null)
                        return;

                    if (respPump.IsPumpReady == true)
                    {
                        respPump.PumpData(respTag, "Ack");
                    }
                }
            }
        }

        /// <summary>
        /// Takes at most one command per tick. The first word ends at the first character at or
        /// below a space, which covers spaces and control characters; the whitespace after it is
        /// skipped and the rest becomes the argument text. E.g. "Load job.vpp" gives word "Load"
        /// and argument "job.vpp", while "Test" gives an empty argument.
        /// </summary>
        private void serviceOmniViewCmd()
        {
            if ((cmdPump == null) || (cmdPump.IsPumpReady == false))
                return;

            uint tag = 0;
            string cmd = null;

            bool ret = cmdPump.GetData(0, ref tag, ref cmd);
            if (ret == false)
                return;
            if (cmd == null)
                return;

            int i;
            for (i = 0; i < cmd.Length; i++)
            {
                if (cmd[i] <= ' ')
                    break;
            }
            string word;

            word = cmd.Substring(0, i);
            for (; i < cmd.Length; i++)
            {
                if (cmd[i] > ' ')
                    break;
            }
            cmd = cmd.Substring(i, cmd.Length - i);
            // Words are matched case-sensitively. Unknown words get "BadCmd", and so does
            // GetToolBlockOutputTerminalValue, which is routed to respToBadCmd.
            switch (word)
            {
                case "SetupTools":
                    this.gotoEditMode(tag);
                    break;
                case "Online":
                    this.gotoOnlineMode(tag);
                    break;
                case "Offline":
                    this.gotoOfflineMode(tag);
                    break;
                case "Load":
                    this.loadToolGroup(tag, cmd);
                    break;
                case "Save":
                    this.saveToolGroup(tag, cmd);
                    break;
                case "Test":
                    this.test(tag);
                    break;
                case "Exit":
                    this.exitApplication(tag);
                    break;
                case "ResetTools":
                    this.resetTools(tag);
                    break;
                case "ResetStats":
                    this.resetStats(tag);
                    break;
                case "FlushImagePump":
                    this.flushImagePump(tag);
                    break;
                case "SetParameter":
                    this.setParameter(tag, cmd);
                    break;
                case "SetToolBlockInputTerminalValue":
                    this.setToolBlockterminalValue(tag, cmd, true);
                    break;
                case "SetToolBlockOutputTerminalValue":
                    this.setToolBlockterminalValue(tag, cmd, false);
                    break;
                case "GetToolBlockInputTerminalValue":
                    this.getToolBlockterminalValue(tag, cmd, true);
                    break;
                case "GetToolBlockOutputTerminalValue":
                    this.respToBadCmd(tag);
                    break;
                case "GetToolBlockInputTerminalNames":
                    this.getToolBlockTerminalNames(tag, cmd, true);
                    break;
                case "GetToolBlockOutputTerminalNames":
                    this.getToolBlockTerminalNames(tag, cmd, false);
                    break;
                default:
                    this.respToBadCmd(tag);
                    break;
            }

        }

        /// <summary>
        /// Acknowledges, drops the images queued in the image pump, then reports "Done".
        /// </summary>
        private void flushImagePump(uint tag)
        {
            if (respPump == null)
                return;

            if (respPump.IsPumpReady == true)
            {
                respPump.PumpData(tag, "Ack");
            }
            this.imagePump.Flush();
            this.sendDoneResp(tag, true);
        }

        /// <summary>
        /// Arguments are &lt;...&gt; fields: the tool name first, then fields for that tool type.
        /// E.g. SetParameter &lt;Tool1&gt; &lt;Expr&gt; &lt;3.5&gt; reaches the results analysis
        /// handler with fields [Expr, 3.5]. Names match case-insensitively among top-level tools
        /// only, and the stored spelling is used for the indexer lookups below.
        /// </summary>
        private void setParameter(uint tag, string cmd)
        {
            if (respPump == null)
                return;

            if (respPump.IsPumpReady == true)
            {
                respPump.PumpData(tag, "Ack");
            }
            List<string> fields = null;
            if (this.getAllFields(cmd, ref fields) == false)
            {
                this.sendDoneResp(tag, false);
                return;
            }
            if (fields.Count < 1)
            {
                this.sendDoneResp(tag, false);
                return;
            }
            string toolNameToSet;
            toolNameToSet = fields[0];
            bool found = false;
            foreach (Cognex.VisionPro.Implementation.CogToolBase c in this.toolGroup.Tools)
            {
                if (toolNameToSet.Equals(c.Name, StringComparison.OrdinalIgnoreCase))
                {
                    toolNameToSet = c.Name;
                    found = true;
                    break;
                }
            }
            if (found == false)
            {
                this.sendDoneResp(tag, false);
                return;
            }
            // The tool name is removed so each handler sees only its own fields.
            fields.RemoveAt(0);

            // Results analysis is tried before data analysis; any other tool type answers "Not
            // Done".
            Cognex.VisionPro.ResultsAnalysis.CogResultsAnalysisTool resultsAnalysisTool = this.toolGroup.Tools[toolNameToSet] as Cognex.VisionPro.ResultsAnalysis.CogResultsAnalysisTool;
            if (resultsAnalysisTool != null)
            {
                this.sendDoneResp(tag, this.setResultsAnalysisToolParameter(toolNameToSet, ref fields));
                return;
            }
            Cognex.VisionPro.CogDataAnalysisTool dataAnalysisTool = this.toolGroup.Tools[toolNameToSet] as Cognex.VisionPro.CogDataAnalysisTool;
            if (dataAnalysisTool != null)
            {
                this.sendDoneResp(tag, this.setCogDataAnalysisToolParameter(toolNameToSet, ref fields));
                return;
            }
            this.sendDoneResp(tag, false);
        }

        /// <summary>
        /// Case-insensitive name test against the block's Inputs or Outputs; returns true on the
        /// first match.
        /// </summary>
        private bool searchTerminal(Cognex.VisionPro.ToolBlock.CogToolBlock toolBlock, string terminalName, bool isInput)
        {
            if (isInput == true)
            {
                foreach (Cognex.VisionPro.ToolBlock.CogToolBlockTerminal t in toolBlock.Inputs)
                {
                    if (t.Name.Equals(terminalName, StringComparison.OrdinalIgnoreCase) == true)
                    {
                        return true;
                    }
                }
            }
            else
            {
                foreach (Cognex.VisionPro.ToolBlock.CogToolBlockTerminal t in toolBlock.Outputs)
                {
                    if (t.Name.Equals(terminalName, StringComparison.OrdinalIgnoreCase) == true)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Walks top-level tools only. A name match that is a tool block with the terminal, or any
        /// tool block when terminalName is null, ends the search. If no match has the terminal,
        /// toolBlock keeps what the last name match produced, a block without the terminal or null,
        /// and the callers' own terminal scan then fails.
        /// </summary>
        private void searchToolBlock(string toolBlockName, string terminalName, Cognex.VisionPro.CogToolCollection tools, ref Cognex.VisionPro.ToolBlock.CogToolBlock toolBlock, bool isInput)
        {
            toolBlock = null;
            foreach (Cognex.VisionPro.Implementation.CogToolBase c in tools)
            {
                if (toolBlockName.Equals(c.Name, StringComparison.OrdinalIgnoreCase) == true)
                {
                    toolBlock = c as Cognex.VisionPro.ToolBlock.CogToolBlock;
                    if (toolBlock != null)
                    {
                        bool found = true;
                        if (terminalName != null)
                        {
                            found = this.searchTerminal(toolBlock, terminalName, isInput);
                        }
                        if (found == true)
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles double, int, string and bool terminals; other types return false and leave value
        /// untouched. TryParse uses the current culture, so "2.5" parses as a double where '.' is
        /// the decimal separator, "3.0" fails for int, and "true" or "FALSE" both parse as bool.
        /// </summary>
        private bool convertValue(Type terminalType, string valStr, ref object value)
        {
            bool canConvert = false;
            if (terminalType.Equals(typeof(double)) == true)
            {
                double doubleVal;
                canConvert = double.TryParse(valStr, out doubleVal);
                if (canConvert == true)
                {
                    value = doubleVal;
                }
            }
            if (terminalType.Equals(typeof(int)) == true)
            {
                int intVal;
                canConvert = int.TryParse(valStr, out intVal);
                if (canConvert == true)
                {
                    value = intVal;
                }
            }
            if (terminalType.Equals(typeof(string)) == true)
            {
                value = valStr;
                canConvert = true;
            }
            if (terminalType.Equals(typeof(bool)) == true)
            {
                bool boolVal;
                canConvert = bool.TryParse(valStr, out boolVal);
                if (canConvert == true)
                {
                    value = boolVal;
                }
            }
            return canConvert;
        }


        /// <summary>
        /// Expects exactly three double-quoted fields, block, terminal and value, e.g. "Block1"
        /// "Gain" "2.5". It answers "Not Done" if the count differs, the block or terminal is
        /// missing, or the value does not convert. Only the group held by this form changes; unlike
        /// SetParameter, nothing is forwarded to the inspection threads.
        /// </summary>
        private void setToolBlockterminalValue(uint tag, string cmd, bool isInput)
        {
            if (respPump == null)
                return;

            if (respPump.IsPumpReady == true)
            {
                respPump.PumpData(tag, "Ack");
            }
            List<string> fields = null;
            // Quoted fields may contain a backslash-escaped quote, which getAllFields keeps inside
            // the field.
            if (this.getAllFields(cmd, ref fields, '"', '"') == false)
            {
                this.sendDoneResp(tag, false);
                return;
            }
            if (fields.Count != 3)
            {
                this.sendDoneResp(tag, false);
                return;
            }
            string toolBlockName, terminalName, terminalValueStr;
            toolBlockName = fields[0];
            terminalName = fields[1];
            terminalValueStr = fields[2];

            Cognex.VisionPro.ToolBlock.CogToolBlock toolBlock = null;
            this.searchToolBlock(toolBlockName, terminalName, this.toolGroup.Tools, ref toolBlock, isInput);
            if (toolBlock == null)
            {
                this.sendDoneResp(tag, false);
                return;
            }

            bool terminalFound = false;
            Cognex.VisionPro.ToolBlock.CogToolBlockTerminalCollection terminals = null;
            if (isInput == true)
            {
                terminals = toolBlock.Inputs;
            }
            else
            {
                terminals = toolBlock.Outputs;
            }
            // The first case-insensitive name match decides; a failed conversion stops the scan
            // with terminalFound still false.
            foreach (Cognex.VisionPro.ToolBlock.CogToolBlockTerminal t in terminals)
            {
                if (t.Name.Equals(terminalName, StringComparison.OrdinalIgnoreCase) == true)
                {
                    object terminalValue = null;
                    if (this.convertValue(t.ValueType, terminalValueStr, ref terminalValue) == false)
                        break;
                    t.Value = terminalValue;
                    terminalFound = true;
                    break;
                }
            }
            sendDoneResp(tag, terminalFound);
        }
        /// <summary>
        /// Expects exactly two quoted fields, block and terminal. The value is pumped as its own
        /// line between "Ack" and "Done", with "null" for a null value; terminals of a type other
        /// than double, int, string or bool answer "Not Done".
        /// </summary>
        private void getToolBlockterminalValue(uint tag, string cmd, bool isInput)
        {
            if (respPump == null)
                return;

            if (respPump.IsPumpReady == true)
            {
                respPump.PumpData(tag, "Ack");
            }
            List<string> fields = null;
            if (this.getAllFields(cmd, ref fields, '"', '"') == false)
            {
                this.sendDoneResp(tag, false);
                return;
            }
            if (fields.Count != 2)
            {
                this.sendDoneResp(tag, false);
                return;
            }
            string toolBlockName, terminalName;
            toolBlockName = fields[0];
            terminalName = fields[1];

            Cognex.VisionPro.ToolBlock.CogToolBlock toolBlock = null;
            this.searchToolBlock(toolBlockName, terminalName, this.toolGroup.Tools, ref toolBlock, isInput);
            if (toolBlock == null)
            {
                this.sendDoneResp(tag, false);
                return;
            }

            bool terminalFound = false;
            string terminalValueStr = null;
            Cognex.VisionPro.ToolBlock.CogToolBlockTerminalCollection terminals = null;
            if (isInput == true)
            {
                terminals = toolBlock.Inputs;
            }
            else
            {
                terminals = toolBlock.Outputs;
            }
            foreach (Cognex.VisionPro.ToolBlock.CogToolBlockTerminal t in terminals)
            {
                if (t.Name.Equals(terminalName, StringComparison.OrdinalIgnoreCase) == true)
                {
                    // Only the four types convertValue can parse back are reported.
                    if ((!t.ValueType.Equals(typeof(double)))
                        && (!t.ValueType.Equals(typeof(int)))
                        && (!t.ValueType.Equals(typeof(string)))
                        && (!t.ValueType.Equals(typeof(bool))))
                        break;
                    if (t.Value != null)
                    {
                        terminalValueStr = t.Value.ToString();
                    }
                    else
                    {
                        terminalValueStr = "null";
                    }
                    terminalFound = true;
                    break;
                }
            }
            if (terminalFound == true)
            {
                respPump.PumpData(tag, terminalValueStr);
            }
            sendDoneResp(tag, terminalFound);
        }

        /// <summary>
        /// Needs one quoted field naming the block; extra fields are ignored. Each terminal is sent
        /// as its name, a space and its full type name, e.g. "Gain System.Double", between "Ack"
        /// and "Done"; a block with no terminals of that kind sends only "Ack" and "Done".
        /// </summary>
        private void getToolBlockTerminalNames(uint tag, string cmd, bool areInputs)
        {
            if (respPump == null)
                return;

            if (respPump.IsPumpReady == true)
            {
                respPump.PumpData(tag, "Ack");
            }
            List<string> fields = null;
            if (this.getAllFields(cmd, ref fields, '"', '"') == false)
            {
                this.sendDoneResp(tag, false);
                return;
            }
            if (fields.Count < 1)
            {
                this.sendDoneResp(tag, false);
                return;
            }
            string toolBlockName;
            toolBlockName = fields[0];

            Cognex.VisionPro.ToolBlock.CogToolBlock toolBlock = null;
            // Passing null skips the terminal test, so any tool block with that name is accepted.
            this.searchToolBlock(toolBlockName, null, this.toolGroup.Tools, ref toolBlock, areInputs);
            if (toolBlock == null)
            {
                this.sendDoneResp(tag, false);
                return;
            }
            Cognex.VisionPro.ToolBlock.CogToolBlockTerminalCollection terminals = null;
            if (areInputs == true)
            {
                terminals = toolBlock.Inputs;
            }
            else
            {
                terminals = toolBlock.Outputs;
            }
            foreach (Cognex.VisionPro.ToolBlock.CogToolBlockTerminal t in terminals)
            {
                respPump.PumpData(tag, t.Name + " " + t.ValueType.ToString());
            }
            sendDoneResp(tag, true);
        }

        /// <summary>
        /// Removes escaping backslashes by replacing each backslash with the character after it.
        /// E.g. the four characters a\"b: 'a' is copied, the backslash lands in slot 1 and is then
        /// overwritten by the quote, then 'b' follows, giving a"b. field[0] is read
        /// unconditionally, and getAllFields passes only fields of at least one character.
        /// </summary>
        private string trimBackSlash(string field)
        {
            char[] fieldUnBackSlash = new char[field.Length];
            int destIndex = 1;
            int sourceIndex;

            fieldUnBackSlash[0] = field[0];
            for (sourceIndex = 1; sourceIndex < field.Length; sourceIndex++)
            {
                if (field[sourceIndex - 1] == '\\')
                {
                    fieldUnBackSlash[destIndex - 1] = field[sourceIndex];
                    sourceIndex++;
                    if (sourceIndex >= field.Length)
                        break;
                }
                fieldUnBackSlash[destIndex] = field[sourceIndex];
                destIndex++;
            }
            return new string(fieldUnBackSlash, 0, destIndex);
        }
        /// <summary>
        /// Angle brackets are the default field syntax, as used by SetParameter.
        /// </summary>
        private bool getAllFields(string cmd, ref List<string> fields)
        {
            return getAllFields(cmd, ref fields, '<', '>');
        }
        /// <summary>
        /// Two passes. The first returns false if any character other than a space appears outside
        /// a field; inside a field anything is allowed up to the end separator, and with '"' a
        /// quote preceded by a backslash does not end the field. The second pass extracts the
        /// fields in order, trimming spaces for angle brackets or removing escapes for quotes.
        /// </summary>
        private bool getAllFields(string cmd, ref List<string> fields, char fieldStartSeparator, char fieldEndSeparator)
        {
            char[] trimmingChars = { ' ' };
            char[] parsingChars = cmd.ToCharArray();
            bool validString = true;

            for (uint i = 0; i < parsingChars.Length; i++)
            {
                // validString is true while the scan is outside a field.
                if (validString == true)
                {
                    if (fieldStartSeparator == parsingChars[i])
                    {
                        validString = false;
                    }
                    else if (trimmingChars[0] != parsingChars[i])
                    {
                        return false;
                    }
                }
                else if (fieldEndSeparator == parsingChars[i])
                {
                    // an escaped '"' does not end the field
                    if ((fieldEndSeparator != '"') || (i > 0 && parsingChars[i - 1] != '\\'))
                        validString = true;
                }
            }
            // Fields are appended when a list is passed in; a new list is made only for null.
            if (fields == null)
            {
                fields = new List<string>();
            }
            int fieldStart;
            int fieldEnd;
            int curPos;
            string field;
            fieldStart = 0;
            fieldEnd = 0;
            curPos = 0;
            // Extraction stops when no further separator pair is found or at the first empty
            // field, so fields after an empty one are not collected. E.g. "<A> < B >" gives [A,
            // B], while "<A> <> <C>" gives [A].
            do
            {
                fieldStart = cmd.IndexOf(fieldStartSeparator, curPos);
                if (fieldStart >= 0)
                {
                    curPos = fieldStart + 1;
                    // With quotes, an end quote preceded by a backslash is skipped and the search
                    // resumes after it.
                    while (curPos < cmd.Length)
                    {
                        fieldEnd = cmd.IndexOf(fieldEndSeparator, curPos);
                        if (!(fieldEndSeparator == '"' && (fieldEnd > 0 && parsingChars[fieldEnd - 1] == '\\')))
                            break;
                        curPos = fieldEnd + 1;
                    }

                }
                curPos = fieldEnd + 1;
                if ((fieldStart >= 0) && (fieldEnd >= 0) && (fieldEnd - fieldStart) > 1)
                {
                    field = cmd.Substring(fieldStart + 1, fieldEnd - fieldStart - 1);
                    if (fieldEndSeparator != '"')
                    {
                        field = field.TrimStart(trimmingChars);
                        field = field.TrimEnd(trimmingChars);
                    }
                    else
                    {
                        field = trimBackSlash(field);
                    }
                    fields.Add(field);
                }
            } while ((fieldStart >= 0) && (fieldEnd >= 0) && ((fieldEnd - fieldStart) > 1) && (curPos < cmd.Length));
            return true;
        }

        /// <summary>
        /// Returns the index-th non-empty &lt;...&gt; field, counting from 0, but takes its extent
        /// from len rather than from the first '&gt;': it succeeds only if the character len places
        /// after the opening '&lt;' is '&gt;'. E.g. "&lt;ab&gt; &lt;cde&gt;" with index 1 and len
        /// 3: the field opens at 5, cmd[9] is '&gt;', so field becomes "cde".
        /// </summary>
        private bool getOneFieldUsingLength(string cmd, int index, int len, ref string field)
        {
            char fieldStartSeparator = '<';
            char fieldEndSeparator = '>';
            int fieldStart = 0;
            int fieldEnd = 0;
            int actualIndex = 0;
            do
            {
                fieldStart = cmd.IndexOf(fieldStartSeparator, fieldEnd);
                if (fieldStart >= 0)
                {
                    fieldEnd = cmd.IndexOf(fieldEndSeparator, fieldStart);
                }

                if ((fieldStart >= 0) && (fieldEnd >= 0) && ((fieldEnd - fieldStart) > 1))
                {
                    if (index == actualIndex)
                    {
                        if ((fieldStart + len + 1) < cmd.Length)
                        {
                            if (cmd[fieldStart + len + 1] == fieldEndSeparator)
                            {
                                field = cmd.Substring(fieldStart + 1, len);
                                return true;
                            }
                        }
                        return false;

                    }
                    actualIndex++;

                }
            } while ((fieldStart >= 0) && (fieldEnd >= 0) && ((fieldEnd - fieldStart) > 1));
            return false;
        }


        /// <summary>
        /// Fields are the expression name and the new value. The name is matched case-insensitively
        /// against the run-parameter keys, the change is applied to this form's tool, and only if
        /// that succeeds is it forwarded to each inspection thread.
        /// </summary>
        private bool setResultsAnalysisToolParameter(string toolName, ref List<string> fields)
        {
            if (fields.Count != 2)
            {
                return false;
            }
            Cognex.VisionPro.ResultsAnalysis.CogResultsAnalysisTool resultsAnalysisTool = this.toolGroup.Tools[toolName] as Cognex.VisionPro.ResultsAnalysis.CogResultsAnalysisTool;
            string parameterNameToset = fields[0];
            Cognex.VisionPro.ResultsAnalysis.CogResultsAnalysisRunParams resultsAnalysisRunParams = resultsAnalysisTool.RunParams;
            StringCollection keys = resultsAnalysisRunParams.Keys as StringCollection;
            bool found = false;
            foreach (string s in keys)
            {
                if (parameterNameToset.ToUpper().Equals(s.ToUpper()))
                {
                    found = true;
                    parameterNameToset = s;
                    break;
                }
            }
            if (found == false)
            {
                return false;
            }

            string parameter = fields[1];
            if (setParameter(resultsAnalysisTool, parameterNameToset, parameter) == false)
            {
                return false;
            }
            for (int i = 0; i < inspThreadVec.Length; i++)
            {
                inspThreadVec[i].setResultsAnalysisToolParameter(toolName, parameterNameToset, parameter);
            }
            return true;
        }

        /// <summary>
        /// Fields are statistic name, limit selector and value, e.g. &lt;Tool1&gt; &lt;Width&gt;
        /// &lt;3&gt; &lt;12.5&gt; sets the reject high limit of statistic Width to 12.5 if that
        /// limit is enabled. Selector and value go through Convert, so non-numeric text returns
        /// false.
        /// </summary>
        private bool setCogDataAnalysisToolParameter(string toolName, ref List<string> fields)
        {
            if (fields.Count != 3)
                return false;

            Cognex.VisionPro.CogDataAnalysisTool dataAnalysisTool = this.toolGroup.Tools[toolName] as Cognex.VisionPro.CogDataAnalysisTool;

            string statisticsName = fields[0];
            bool statisticsFound = false;
            string foundStatisticsName = null;


            for (int j = 0; j < dataAnalysisTool.RunParams.Count; j++)
            {
                if (statisticsName.Equals(dataAnalysisTool.RunParams[j].Name, StringComparison.OrdinalIgnoreCase))
                {
                    statisticsFound = true;
                    foundStatisticsName = dataAnalysisTool.RunParams[j].Name;
                    break;
                }
            }

            if (statisticsFound == false)
            {
                return false;
            }

            string statisticsParameterType = fields[1];
            string parameter = fields[2];

            int parameterTypeToModify = 0;
            double parameterToSet = 0;
            try
            {
                parameterTypeToModify = Convert.ToInt32(statisticsParameterType);
                parameterToSet = Convert.ToDouble(parameter);
            }
            catch (FormatException e)
            {
                return false;
            }

            if (setParameter(dataAnalysisTool, foundStatisticsName, parameterTypeToModify, parameterToSet) == false)
            {
                return false;
            }

            // The same change is repeated on each thread's copy only after the local set
            // succeeded.
            for (int i = 0; i < inspThreadVec.Length; i++)
            {
                inspThreadVec[i].setCogDataAnalysisToolParameter(toolName, foundStatisticsName, parameterTypeToModify, parameterToSet);
            }

            return true;
        }

        /// <summary>
        /// Sent from FormClosing with tag 0 rather than the tag of the Exit command.
        /// </summary>
        private void sendExitResp(uint tag)
        {
            if (respPump == null)
                return;

            if (respPump.IsPumpReady == true)
            {
                respPump.PumpData(tag, "Exit");
            }
        }
        /// <summary>
        /// Final reply of a command. Unlike the "Ack" sends, this does not check IsPumpReady.
        /// </summary>
        private void sendDoneResp(uint tag, bool isDone)
        {
            if (respPump == null)
                return;

            if (isDone == true)
            {
                respPump.PumpData(tag, "Done");
            }
            else
            {
                respPump.PumpData(tag, "Not Done");
            }
        }

        /// <summary>
        /// Reads from one stream a tool group followed by three settings lists, in the order
        /// saveToolGroup writes them. A null or empty file name returns without any reply, not even
        /// "Ack". Threads are stopped first, and the group is reset before reading, so a failed
        /// read leaves a fresh group holding only the input tool.
        /// </summary>
        private void loadToolGroup(uint tag, string fileName)
        {
            if (fileName == null)
                return;
            if (fileName.Length < 1)
                return;

            if (respPump == null)
                return;

            if (respPump.IsPumpReady == true)
            {
                respPump.PumpData(tag, "Ack");
            }

            this.stopThreads();

            Stream stream;
            Cognex.VisionPro.ToolGroup.CogToolGroup tempToolGroup;

            try
            {
                stream = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                {
                    try
                    {
                        // resetToolGroup also clears the three lists; they stay cleared if reading
                        // fails before they are replaced.
                        this.resetToolGroup();
                        tempToolGroup = CogSerializer.LoadObjectFromStream(stream) as Cognex.VisionPro.ToolGroup.CogToolGroup;
                        if (tempToolGroup != null)
                        {
                            this.toolGroup = tempToolGroup;
                        }
                        else
                        {
                            this.resetToolGroup();
                        }
                        // The read order must match saveToolGroup: gathered tools,
                        // critical-failure tools, then property settings.
                        this.toolsWhoseStatsHaveToBeGathered = CogSerializer.LoadObjectFromStream(stream) as List<ToolPropertySettings>;
                        this.toolsThatFlagCriticalFailureWhenFailing = CogSerializer.LoadObjectFromStream(stream) as List<ToolPropertySettings>;
                        this.currToolPropertySettings = CogSerializer.LoadObjectFromStream(stream) as List<ToolPropertySettings>;
                    }
                    // Rethrow the thrown Exception after closing the file
                    catch (SerializationException e)
                    {
                        // Each listed exception is logged and rethrown after the finally closes
                        // the stream; the outer catch turns it into "Not Done".
                        Console.WriteLine("Failed to deserialize. Reason: " + e.Message);
                        throw;
                    }
                    catch (SecurityException e)
                    {
                        Console.WriteLine("Failed to deserialize. Reason: " + e.Message);
                        throw;
                    }
                    catch (ArgumentNullException e)
                    {
                        Console.WriteLine("Failed to deserialize. Reason: " + e.Message);
                        throw;
                    }
                    catch (FileNotFoundException e)
                    {
                        Console.WriteLine("Failed to deserialize. Reason: " + e.Message);
                        throw;
                    }

                    finally
                    {
                        stream.Close();
                    }
                }
                this.sendDoneResp(tag, true);
            }
            catch
            {
                this.sendDoneResp(tag, false);
            }
            // Runs whether or not the read succeeded: the editor rebinds, thread statistics reset,
            // then threads restart when online, or else the image pump is attached to the new
            // group's input tool.
            cogToolGroupEdit.Subject = this.toolGroup;
            for (int i = 0; i < inspThreadVec.Length; i++)
            {
                inspThreadVec[i].resetStatistics();
            }
            if ( isOmniviewOnline == true)
            {
                this.startThreads();
            }
            else
            {
                Cognex.OmniView.CogMultiImageInput multiImageInputTool = findImageInputTool(toolGroup);
                multiImageInputTool.AttachPump(imagePump);
            }               
        }

        /// <summary>
        /// Creates or overwrites the file and writes the group and the three lists. Threads are
        /// stopped during the write and restarted afterwards only when online.
        /// </summary>
        private void saveToolGroup(uint tag, string fileName)
        {
            if (fileName == null)
                return;
            if (fileName.Length < 1)
                return;

            if (respPump == null)
                return;

            if (respPump.IsPumpReady == true)
            {
                respPump.PumpData(tag, "Ack");
            }
            this.stopThreads();
            try
            {
                // FileShare.None keeps other openers out until the stream is closed.
                System.IO.Stream stream = new System.IO.FileStream(fileName, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None);
                try
                {
                    CogSerializer.SaveObjectToStream(this.toolGroup, stream);
                    CogSerializer.SaveObjectToStream(this.toolsWhoseStatsHaveToBeGathered, stream);
                    CogSerializer.SaveObjectToStream(this.toolsThatFlagCriticalFailureWhenFailing, stream);
                    CogSerializer.SaveObjectToStream(this.currToolPropertySettings, stream);
                }
                // Rethrow the thrown Exception after closing the file
                catch (SerializationException e)
                {
                    Console.WriteLine("Failed to serialize. Reason: " + e.Message);
                    throw;
                }
                finally
                {
                    stream.Close();
                }
                this.sendDoneResp(tag, true);
            }
            catch
            {
                this.sendDoneResp(tag, false);
            }
            if (isOmniviewOnline == true)
            {
                this.startThreads();
            }
        }

        /// <summary>
        /// Acknowledges, then closes for real; FormClosing sends the "Exit" reply and releases
        /// threads and pumps.
        /// </summary>
        private void exitApplication(uint tag)
        {
            if (respPump == null)
                return;

            if (respPump.IsPumpReady == true)
            {
                respPump.PumpData(tag, "Ack");
            }
            okayToClose = true;
            this.Close();
        }

        /// <summary>
        /// Runs this form's own tool group once and reports as an inspection would: graphics go to
        /// the graphics pump and a coded result to the feedback pump. It answers "Not Done" if a
        /// pump is not ready or any exception is thrown, and "Done" otherwise.
        /// </summary>
        private void test(uint cmdTag)
        {
            if (respPump == null)
                return;

            if (respPump.IsPumpReady == true)
            {
                respPump.PumpData(cmdTag, "Ack");
            }
            if (feedbackPump.IsPumpReady == false)
            {
                this.sendDoneResp(cmdTag, false);
                return;
            }

            if (graphicsPump.IsPumpReady == false)
            {
                this.sendDoneResp(cmdTag, false);
                return;
            }

            if (imagePump == null)
            {
                this.sendDoneResp(cmdTag, false);
                return;
            }
            if (imagePump.IsPumpReady == false)
            {
                this.sendDoneResp(cmdTag, false);
                return;
            }
            try
            {
                // Set all things that are to flag critical failures.
                List<bool> flagCriticalFailureWhenFails = new List<bool>(this.toolGroup.Tools.Count);
                for (int i = 0; i < this.toolGroup.Tools.Count; i++)
                {
                    Cognex.VisionPro.ToolGroup.CogToolGroup toolGroup = this.toolGroup.Tools[i] as Cognex.VisionPro.ToolGroup.CogToolGroup;
                    flagCriticalFailureWhenFails.Add(false);
                    if (toolGroup != null)
                    {
                        // Pass two: a tool group must traverse down a layer in the VisionTool list.
                        for (uint j = 0; j < toolGroup.Tools.Count; j++)
                        {
                            flagCriticalFailureWhenFails.Add(false);
                        }
                    }
                }
                int flagCriticalFailureWhenFailsCounter = 0;
                // A one-element collection lets a top-level tool and a group's children go through
                // the same inner loop.
                Cognex.VisionPro.CogToolCollection singleToolCollection = new Cognex.VisionPro.CogToolCollection();
                singleToolCollection.Add(this.toolGroup);
                foreach (Cognex.VisionPro.Implementation.CogToolBase tool in this.toolGroup.Tools)
                {
                    // This loop and doubling underneath it traverses the one level deep the tool group.
                    Cognex.VisionPro.CogToolCollection levelToolCollection = null;
                    string toolGroupName = null;
                    Cognex.VisionPro.ToolGroup.CogToolGroup toolGroup = tool as Cognex.VisionPro.ToolGroup.CogToolGroup;
                    // Pass 0 visits the tool itself with no group name; pass 1 visits a tool
                    // group's children with that group's name and is skipped for other tools.
                    for (int i = 0; i < 2; i++)
                    {
                        if (i == 0)
                        {
                            singleToolCollection[0] = tool;
                            levelToolCollection = singleToolCollection;
                        }
                        else
                        {
                            if (toolGroup == null)
                                continue; // there is no lower layer for this non tool group.
                            toolGroupName = toolGroup.Name;
                            levelToolCollection = toolGroup.Tools;
                        }
                        foreach (Cognex.VisionPro.Implementation.CogToolBase subTool in levelToolCollection)
                        {
                            foreach (ToolPropertySettings toolPropSet in this.toolsThatFlagCriticalFailureWhenFailing)
                            {
                                // Same rule as the statistics merge: group names equal (null
                                // matches only null) and tool names equal. The first matching
                                // setting wins.
                                if (((toolPropSet.groupName != null || toolGroupName == null) &&
                                    (toolPropSet.groupName == null || toolGroupName != null) &&
                                    (((toolPropSet.groupName == null && toolGroupName == null) || (toolPropSet.groupName == toolGroupName)))
                                    && (toolPropSet.toolName == subTool.Name)))
                                {
                                    flagCriticalFailureWhenFails[flagCriticalFailureWhenFailsCounter] = toolPropSet.flagCriticalFailure;
                                    break;
                                }
                            }
                            flagCriticalFailureWhenFailsCounter++;
                        }
                    }
                }
                // The group runs before results are read, so RunStatus reflects this run.
                this.toolGroup.Run();
                Cognex.OmniView.CogMultiImageInput multiImageInputTool = findImageInputTool(this.toolGroup);

                int index;
                bool fail = false;
                bool critical = false;
                // The following routine could be replaced by the routine: 
                // this.toolGroup.CreateLastRunRecord(), and that record's subrecords
                // could be looped to get this information.
                index = 0;
                // Walks the tools in the same order as the flag loop, so index points at the
                // matching flag slot.
                foreach (Cognex.VisionPro.Implementation.CogToolBase tool in this.toolGroup.Tools)
                {
                    // This loop and doubling underneath it traverses the one level deep the tool group.
                    Cognex.VisionPro.CogToolCollection levelToolCollection = null;
                    Cognex.VisionPro.ToolGroup.CogToolGroup toolGroup = tool as Cognex.VisionPro.ToolGroup.CogToolGroup;
                    for (int i = 0; i < 2; i++)
                    {
                        if (i == 0)
                        {
                            singleToolCollection[0] = tool;
                            levelToolCollection = singleToolCollection;
                        }
                        else
                        {
                            if (toolGroup == null)
                                continue; // there is no lower layer for this non tool group.
                            levelToolCollection = toolGroup.Tools;
                        }
                        foreach (Cognex.VisionPro.Implementation.CogToolBase subTool in levelToolCollection)
                        {
                            // A Reject, Warning or Error on a flagged tool sets critical. After
                            // the first Error, later tools are not examined and cannot set
                            // critical. E.g. [Input Accept, A Reject and flagged] gives critical
                            // true.
                            if (fail == false)
                            {
                                if ((subTool.RunStatus.Result == Cognex.VisionPro.CogToolResultConstants.Reject) ||
                                    (subTool.RunStatus.Result == Cognex.VisionPro.CogToolResultConstants.Warning) ||
                                    (subTool.RunStatus.Result == Cognex.VisionPro.CogToolResultConstants.Error))
                                {
                                    if (flagCriticalFailureWhenFails[index] == true)
                                        critical = true;
                                    if (subTool.RunStatus.Result == Cognex.VisionPro.CogToolResultConstants.Error)
                                        fail = true;
                                }
                            }
                            index++;
                        }
                    }
                }
                // Pack up the graphics to be sent to the application for analysis
                List<CogGraphicCollection> collectionOfGraphicCollection = new List<CogGraphicCollection>(imagePump.GetMaxImagesInImagePump());
                for (uint i = 0; i < collectionOfGraphicCollection.Capacity; i++)
                {
                    collectionOfGraphicCollection.Add(null);
                }
                getCollectionOfGraphicsFromToolGroup(this.toolGroup, multiImageInputTool, collectionOfGraphicCollection);
                // Send the graphics to the application.
                pumpGraphicsCollection(multiImageInputTool.OutputTag, collectionOfGraphicCollection, graphicsPump);
                Cognex.OmniView.Utils.CogCompactToolsInspectionResult cogCompactToolsInspectionResult =
                    new Cognex.OmniView.Utils.CogCompactToolsInspectionResult();
                UInt32 result;
                // Result code: Accept gives 0, Error 1, Warning or Reject 2, and any other status
                // 4.
                switch (this.toolGroup.RunStatus.Result)
                {
                    case Cognex.VisionPro.CogToolResultConstants.Accept:
                        result = 0; // Accepted
                        break;
                    case Cognex.VisionPro.CogToolResultConstants.Error:
                        result = 1; // Rejected
                        break;
                    case Cognex.VisionPro.CogToolResultConstants.Warning:
                    case Cognex.VisionPro.CogToolResultConstants.Reject:
                        result = 2; // Review Needed
                        break;
                    default:
                        result = 4; // Failed to function
                        break;
                }
                // Critical sets the top bit, so a Reject with a flagged failing tool sends 2 |
                // 0x80000000 = 0x80000002.
                if (critical == true)
                {
                    result = result | 0x80000000; // Critical failure
                }

                // A null message is sent as a single space.
                if (this.toolGroup.RunStatus.Message == null)
                {
                    cogCompactToolsInspectionResult.Compact(" ", result);
                }
                else
                {
                    cogCompactToolsInspectionResult.Compact(toolGroup.RunStatus.Message, result);
                }
                // Graphics and feedback are both pumped under the input tool's OutputTag, so they
                // share one tag.
                cogCompactToolsInspectionResult.Pump(feedbackPump, multiImageInputTool.OutputTag);

            }
            catch
            {
                this.sendDoneResp(cmdTag, false);
                return;
            }

            this.sendDoneResp(cmdTag, true);
        }

        /// <summary>
        /// Sends "BadCmd" alone, with no "Ack" or "Done" around it.
        /// </summary>
        private void respToBadCmd(uint tag)
        {
            if (respPump.IsPumpReady == true)
            {
                respPump.PumpData(tag, "BadCmd");
            }
        }
        /// <summary>
        /// Resets only this form's group; running threads keep their own copies.
        /// </summary>
        private void resetTools(uint tag)
        {
            if (respPump == null)
                return;

            if (respPump.IsPumpReady == true)
            {
                respPump.PumpData(tag, "Ack");
            }
            this.resetToolGroup();
            this.sendDoneResp(tag, true);
        }

        /// <summary>
        /// Clears the counters in each inspection thread; the next statistics pump sends the reset
        /// values.
        /// </summary>
        private void resetStats(uint tag)
        {
            if (respPump == null)
                return;

            if (respPump.IsPumpReady == true)
            {
                respPump.PumpData(tag, "Ack");
            }
            for (int i = 0; i < inspThreadVec.Length; i++)
            {
                inspThreadVec[i].resetStatistics();
            }
            this.sendDoneResp(tag, true);
        }

        /// <summary>
        /// Shows the editor and leaves the command open: no "Done" is sent here. The periodic "Ack"
        /// and the "Done" sent on closing use the stored tag.
        /// </summary>
        private void gotoEditMode(uint tag)
        {
            if (respPump == null)
                return;

            if (respPump.IsPumpReady == true)
            {
                respPump.PumpData(tag, "Ack");
            }
            this.Show();
            this.BringToFront();
            this.Focus();
            respTag = tag;
            editMode = true;
        }

        /// <summary>
        /// "Not Done" if already online. Otherwise it detaches the pump from the editor's input
        /// tool, hides the window, switches to the online interval and starts threads; "Done" is
        /// sent even if startThreads returned early.
        /// </summary>
        private void gotoOnlineMode(uint tag)
        {
            if (respPump == null)
                return;

            if (respPump.IsPumpReady == true)
            {
                respPump.PumpData(tag, "Ack");
            }
            if (isOmniviewOnline == true)
            {
                this.sendDoneResp(tag, false);
                return;
            }
            Cognex.OmniView.CogMultiImageInput multiImageInputTool = findImageInputTool(this.toolGroup);
            multiImageInputTool.AttachPump(null);
            this.Hide();
            isOmniviewOnline = true;
            this.omniBuildTimer.Interval = omniBuildOnLineTimerInterval;
            startThreads();
            this.sendDoneResp(tag, true);

        }

        /// <summary>
        /// "Not Done" if already offline. Otherwise threads stop, the pump is attached to the
        /// editor's input tool and the faster offline interval applies.
        /// </summary>
        private void gotoOfflineMode(uint tag)
        {
            if (respPump == null)
                return;

            if (respPump.IsPumpReady == true)
            {
                respPump.PumpData(tag, "Ack");
            }
            if (isOmniviewOnline == false)
            {
                this.sendDoneResp(tag, false);
                return;
            }
            this.stopThreads();
            isOmniviewOnline = false;
            Cognex.OmniView.CogMultiImageInput multiImageInputTool = findImageInputTool(this.toolGroup);
            if (multiImageInputTool != null)
            {
                multiImageInputTool.AttachPump(this.imagePump);
            }
            this.omniBuildTimer.Interval = omniBuildOffLineTimerInterval;
            // Flushing drops images queued while the threads were running.
            imagePump.Flush();
            this.sendDoneResp(tag, true);
        }

        /// <summary>
        /// Keeps the existing input tool instance, resets it and reattaches the image pump, in a
        /// new group that holds only that tool; the three selection lists are cleared and the
        /// editor rebinds. It relies on the current group containing a CogMultiImageInput.
        /// </summary>
        private void resetToolGroup()
        {
            Cognex.OmniView.CogMultiImageInput multiImageInputTool = null;
            foreach (Cognex.VisionPro.Implementation.CogToolBase tool in this.toolGroup.Tools)
            {
                multiImageInputTool = tool as Cognex.OmniView.CogMultiImageInput;
                if (multiImageInputTool != null)
                {
                    break;
                }
            }

            toolGroup = new Cognex.VisionPro.ToolGroup.CogToolGroup();
            toolGroup.Tools.Add(multiImageInputTool);
            toolGroup.GarbageCollectionEnabled = true;
            toolsWhoseStatsHaveToBeGathered.Clear();
            toolsThatFlagCriticalFailureWhenFailing.Clear();
            currToolPropertySettings.Clear();
            multiImageInputTool.ResetTool();
            multiImageInputTool.AttachPump(imagePump);
            this.cogToolGroupEdit.Subject = this.toolGroup;
        }

        //-----------------------------------------------------------------------------------
        // These routines may need to be improved.  I used my best judgment to make
        // these functions.  The routines are used to look at a result analysis tool run parameter
        // and set a new value to it.
        internal static bool setParameter(Cognex.VisionPro.ResultsAnalysis.CogResultsAnalysisTool resultsAnalysisTool, string expressionName, string parameter)
        {
            // Binary expressions are handled; unary ones go to setParameterUnaryExpression, which
            // returns false. A name that is neither kind also returns false.
            Cognex.VisionPro.ResultsAnalysis.CogResultsAnalysisRunParams resultsAnalysisRunParams = resultsAnalysisTool.RunParams;
            Cognex.VisionPro.ResultsAnalysis.CogResultsAnalysisBinaryExpression resultsAnalysisBinExpress = resultsAnalysisRunParams[expressionName] as Cognex.VisionPro.ResultsAnalysis.CogResultsAnalysisBinaryExpression;
            if (resultsAnalysisBinExpress != null)
                return setParameterBinaryExpression(resultsAnalysisBinExpress, parameter);

            Cognex.VisionPro.ResultsAnalysis.CogResultsAnalysisUnaryExpression resultsAnalysisUnaryExpress = resultsAnalysisRunParams[expressionName] as Cognex.VisionPro.ResultsAnalysis.CogResultsAnalysisUnaryExpression;
            if (resultsAnalysisUnaryExpress != null)
                return setParameterUnaryExpression(resultsAnalysisUnaryExpress, parameter);
            return false;
        }
        /// <summary>
        /// Replaces whichever argument is a constant, Argument0 first, with a new constant from the
        /// parameter. Arithmetic and relational forms parse a double, logical forms a bool, string
        /// relational forms keep the text. E.g. an expression whose Argument1 is the constant 100,
        /// given "150", gets Argument1 = 150. A parse failure returns false before the arguments
        /// are checked.
        /// </summary>
        internal static bool setParameterBinaryExpression(Cognex.VisionPro.ResultsAnalysis.CogResultsAnalysisBinaryExpression resultsAnalysisExpression, string parameter)
        {
            Cognex.VisionPro.ResultsAnalysis.CogResultsAnalysisArithmaticBinaryExpression resultsAnalysisArith = resultsAnalysisExpression as Cognex.VisionPro.ResultsAnalysis.CogResultsAnalysisArithmaticBinaryExpression;
            if (resultsAnalysisArith != null)
            {
                Cognex.VisionPro.ResultsAnalysis.CogResultsAnalysisConstantExpression resultsAnalysisConstExpress = resultsAnalysisArith.Argument0 as Cognex.VisionPro.ResultsAnalysis.CogResultsAnalysisConstantExpression;
                double val = 0;
                try
                {
                    val = Convert.ToDouble(parameter);
                }
                catch (FormatException e)
                {
                    return false;
                }
                if (resultsAnalysisConstExpress != null)
                {
                    resultsAnalysisArith.Argument0 = new Cognex.VisionPro.ResultsAnalysis.CogResultsAnalysisConstantExpression(val);
                    return true;
                }

                resultsAnalysisConstExpress = resultsAnalysisArith.Argument1 as Cognex.VisionPro.ResultsAnalysis.CogResultsAnalysisConstantExpression;
                if (resultsAnalysisConstExpress != null)
                {
                    resultsAnalysisArith.Argument1 = new Cognex.VisionPro.ResultsAnalysis.CogResultsAnalysisConstantExpression(val);
                    return true;
                }
                // When neither argument is constant, this returns true with the expression
                // unchanged; the string form below returns false in the same case.
                return true;
            }

            Cognex.VisionPro.ResultsAnalysis.CogResultsAnalysisLogicalBinaryExpression resultsAnalysisLogicalBinaryExpression = resultsAnalysisExpression as Cognex.VisionPro.ResultsAnalysis.CogResultsAnalysisLogicalBinaryExpression;
            if (resultsAnalysisLogicalBinaryExpression != null)
            {
                Cognex.VisionPro.ResultsAnalysis.CogResultsAnalysisConstantExpression resultsAnalysisConstExpress = resultsAnalysisLogicalBinaryExpression.Argument0 as Cognex.VisionPro.ResultsAnalysis.CogResultsAnalysisConstantExpression;
                bool val;
                try
                {
                    // Convert.ToBoolean accepts "True" or "false" in any case; text such as "1"
                    // throws FormatException and returns false.
                    val = Convert.ToBoolean(parameter);
                }
                catch (FormatException e)
                {
                    return false;
                }
                if (resultsAnalysisConstExpress != null)
                {
                    resultsAnalysisLogicalBinaryExpression.Argument0 = new Cognex.VisionPro.ResultsAnalysis.CogResultsAnalysisConstantExpression(val);
                    return true;
                }

                resultsAnalysisConstExpress = resultsAnalysisLogicalBinaryExpression.Argument1 as Cognex.VisionPro.ResultsAnalysis.CogResultsAnalysisConstantExpression;
                if (resultsAnalysisConstExpress != null)
                {
                    resultsAnalysisLogicalBinaryExpression.Argument1 = new Cognex.VisionPro.ResultsAnalysis.CogResultsAnalysisConstantExpression(val);
                    return true;
                }
                return true;
            }

            Cognex.VisionPro.ResultsAnalysis.CogResultsAnalysisRelationalBinaryExpression resultsAnalysisRelBinExpress = resultsAnalysisExpression as Cognex.VisionPro.ResultsAnalysis.CogResultsAnalysisRelationalBinaryExpression;
            if (resultsAnalysisRelBinExpress != null)
            {
                Cognex.VisionPro.ResultsAnalysis.CogResultsAnalysisConstantExpression resultsAnalysisConstExpress = resultsAnalysisRelBinExpress.Argument0 as Cognex.VisionPro.ResultsAnalysis.CogResultsAnalysisConstantExpression;
                double val = 0;
                try
                {
                    val = Convert.ToDouble(parameter);
                }
                catch (FormatException e)
                {
                    return false;
                }
                if (resultsAnalysisConstExpress != null)
                {
                    resultsAnalysisRelBinExpress.Argument0 = new Cognex.VisionPro.ResultsAnalysis.CogResultsAnalysisConstantExpression(val);
                    return true;
                }

                resultsAnalysisConstExpress = resultsAnalysisRelBinExpress.Argument1 as Cognex.VisionPro.ResultsAnalysis.CogResultsAnalysisConstantExpression;
                if (resultsAnalysisConstExpress != null)
                {
                    resultsAnalysisRelBinExpress.Argument1 = new Cognex.VisionPro.ResultsAnalysis.CogResultsAnalysisConstantExpression(val);
                    return true;
                }
                return true;
            }

            Cognex.VisionPro.ResultsAnalysis.CogResultsAnalysisStringRelationalBinaryExpression resultsAnalysisStrRelBinExpress = resultsAnalysisExpression as Cognex.VisionPro.ResultsAnalysis.CogResultsAnalysisStringRelationalBinaryExpression;
            if (resultsAnalysisStrRelBinExpress != null)
            {
                Cognex.VisionPro.ResultsAnalysis.CogResultsAnalysisConstantExpression resultsAnalysisConstExpress = resultsAnalysisStrRelBinExpress.Argument0 as Cognex.VisionPro.ResultsAnalysis.CogResultsAnalysisConstantExpression;
                string val;
                try
                {
                    val = Convert.ToString(parameter);
                }
                catch (FormatException e)
                {
                    return false;
                }
                if (resultsAnalysisConstExpress != null)
                {
                    resultsAnalysisStrRelBinExpress.Argument0 = new Cognex.VisionPro.ResultsAnalysis.CogResultsAnalysisConstantExpression(val);
                    return true;
                }

                resultsAnalysisConstExpress = resultsAnalysisStrRelBinExpress.Argument1 as Cognex.VisionPro.ResultsAnalysis.CogResultsAnalysisConstantExpression;
                if (resultsAnalysisConstExpress != null)
                {
                    resultsAnalysisStrRelBinExpress.Argument1 = new Cognex.VisionPro.ResultsAnalysis.CogResultsAnalysisConstantExpression(val);
                    return true;
                }
            }

            return false;
        }
        internal static bool setParameterUnaryExpression(Cognex.VisionPro.ResultsAnalysis.CogResultsAnalysisUnaryExpression resultsAnalysisExpression, string parameter)
        {
            return false;
        }

        /// <summary>
        /// Selector codes: 0 reject low, 1 warn low, 2 warn high, 3 reject high. A limit that is
        /// not enabled is left alone and returns false, as does an unknown code.
        /// </summary>
        internal static bool setParameter(Cognex.VisionPro.CogDataAnalysisTool dataAnalysisTool, string statisticsName, int parameterTypeToModify, double parameter)
        {
            switch (parameterTypeToModify)
            {
                case 0:
                    if (dataAnalysisTool.RunParams[statisticsName].RejectLowLimitEnabled == true)
                    {
                        dataAnalysisTool.RunParams[statisticsName].RejectLowLimit = parameter;
                        return true;
                    }
                    return false;
                case 1:
                    if (dataAnalysisTool.RunParams[statisticsName].WarnLowLimitEnabled == true)
                    {
                        dataAnalysisTool.RunParams[statisticsName].WarnLowLimit = parameter;
                        return true;
                    }
                    return false;
                case 2:
                    if (dataAnalysisTool.RunParams[statisticsName].WarnHighLimitEnabled == true)
                    {
                        dataAnalysisTool.RunParams[statisticsName].WarnHighLimit = parameter;
                        return true;
                    }
                    return false;
                case 3:
                    if (dataAnalysisTool.RunParams[statisticsName].RejectHighLimitEnabled == true)
                    {
                        dataAnalysisTool.RunParams[statisticsName].RejectHighLimit = parameter;
                        return true;
                    }
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Recolors graphics found directly in the record's subrecords: single graphics, graphic
        /// collections and interactive collections. Deeper subrecords are not visited.
        /// </summary>
        internal static void setColorOfGraphicsInRecord(Cognex.VisionPro.ICogRecord record, CogColorConstants color)
        {
            foreach (Cognex.VisionPro.ICogRecord r2 in record.SubRecords)
            {
                if (typeof(Cognex.VisionPro.ICogGraphic).IsAssignableFrom(r2.ContentType) == true)
                {
                    if (r2.Content != null)
                    {
                        Cognex.VisionPro.ICogGraphic graphic = r2.Content as Cognex.VisionPro.ICogGraphic;
                        if (graphic != null)
                        {
                            graphic.Color = color;
                        }
                    }
                }
                else
                {
                    if (typeof(Cognex.VisionPro.CogGraphicCollection).IsAssignableFrom(r2.ContentType) == true)
                    {
                        if (r2.Content != null)
                        {
                            Cognex.VisionPro.CogGraphicCollection graphicCollection = r2.Content as Cognex.VisionPro.CogGraphicCollection;
                            if (graphicCollection != null)
                            {
                                foreach (Cognex.VisionPro.ICogGraphic graphic in graphicCollection)
                                {
                                    if (graphic != null)
                                    {
                                        graphic.Color = color;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        if (typeof(Cognex.VisionPro.CogGraphicInteractiveCollection).IsAssignableFrom(r2.ContentType) == true)
                        {
                            if (r2.Content != null)
                            {
                                Cognex.VisionPro.CogGraphicInteractiveCollection graphicCollection = r2.Content as Cognex.VisionPro.CogGraphicInteractiveCollection;
                                if (graphicCollection != null)
                                {
                                    foreach (Cognex.VisionPro.ICogGraphic graphic in graphicCollection)
                                    {
                                        if (graphic != null)
                                        {
                                            graphic.Color = color;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        // Sample routine that shows how to run.  All traversel of
        // subrecords is not complete, but the program could be
        // completed.
        internal static void createLastRunRecordInScript(Cognex.VisionPro.ToolGroup.CogToolGroup toolGroup)
        {
            // Merges the last-run records of the group's top-level tools into the group's own
            // record. Subrecords whose Content object was seen before are folded into the earlier
            // subrecord; the rest get the tool name prefixed to annotation and key, e.g. key
            // "Image" of tool "T1" becomes "T1.Image". Subrecords of the tool with the fixed name
            // below are recolored red first.
            Cognex.VisionPro.ICogRecord recordToReturn = toolGroup.CreateLastRunRecord();
            Hashtable KeyVal = new Hashtable();
            foreach (Cognex.VisionPro.ICogTool tool in toolGroup.Tools)
            {
                foreach (Cognex.VisionPro.ICogRecord toolsSubRecord in tool.CreateLastRunRecord().SubRecords)
                {
                    if (tool.Name == "CogBarcodeTool1")
                    {
                        OmniBuild.setColorOfGraphicsInRecord(toolsSubRecord, CogColorConstants.Red);
                    }

                    Cognex.VisionPro.ICogRecord toolGroupSubRecord = null;
                    if (toolsSubRecord.Content != null)
                    {
                        // Keyed by the Content object, so a content shared by two tools is
                        // recorded once.
                        toolGroupSubRecord = (Cognex.VisionPro.ICogRecord)KeyVal[toolsSubRecord.Content];
                    }
                    if (toolGroupSubRecord != null)
                    {
                        foreach (Cognex.VisionPro.ICogRecord r2 in toolsSubRecord.SubRecords)
                        {
                            toolGroupSubRecord.SubRecords.Add(r2);
                        }
                        continue;
                    }
                    toolsSubRecord.Annotation = tool.Name + "." + toolsSubRecord.Annotation;
                    toolsSubRecord.RecordKey = tool.Name + "." + toolsSubRecord.RecordKey;
                    recordToReturn.SubRecords.Add(toolsSubRecord);
                    if (toolsSubRecord.Content != null)
                    {
                        KeyVal[toolsSubRecord.Content] = toolsSubRecord;
                    }
                }
            }
        }
        
        /// <summary>
        /// Shapes are mapped through any transform, labels only through a linear one. Otherwise
        /// null is returned, and the callers then keep the unmapped graphic.
        /// </summary>
        internal static Cognex.VisionPro.ICogGraphic GetMappedGraphic(Cognex.VisionPro.ICogGraphic graphic, Cognex.VisionPro.ICogTransform2D transform)
        {
            Cognex.VisionPro.ICogGraphic mappedGraphic = null;

            Cognex.VisionPro.ICogShape shape = graphic as Cognex.VisionPro.ICogShape;
            if (shape != null)
            {
                Cognex.VisionPro.ICogShape mappedShape = shape.Map(transform, Cognex.VisionPro.CogCopyShapeConstants.All);
                mappedGraphic = mappedShape as Cognex.VisionPro.ICogGraphic;
                return mappedGraphic;
            }


            Cognex.VisionPro.CogGraphicLabel graLabel = graphic as Cognex.VisionPro.CogGraphicLabel;
            if (graLabel != null)
            {

                Cognex.VisionPro.CogTransform2DLinear transLinear = transform as Cognex.VisionPro.CogTransform2DLinear;
                if (transLinear != null)
                {
                    Cognex.VisionPro.CogGraphicLabel mappedLabel = graLabel.MapLinear(transLinear, Cognex.VisionPro.CogCopyShapeConstants.All);
                    mappedGraphic = mappedLabel;
                    return mappedGraphic;
                }
            }
            return mappedGraphic;
        }

        /// <summary>
        /// For each output terminal of the input tool that has an image index, fills that slot with
        /// graphics from the group's last-run record. Top-level record entries whose image shares
        /// the terminal image's coordinate space tree contribute the graphics in their subrecords;
        /// graphics in another selected space are mapped into the image's selected space where
        /// GetMappedGraphic can.
        /// </summary>
        internal static void getCollectionOfGraphicsFromToolGroup(Cognex.VisionPro.ToolGroup.CogToolGroup toolGroup,
            Cognex.OmniView.CogMultiImageInput multiImageInputTool, List<Cognex.VisionPro.CogGraphicCollection> collectionOfGraphicCollection)
        {
            Cognex.VisionPro.ICogRecord fullRecord = toolGroup.CreateLastRunRecord();

            string[] outputTerminals = Cognex.VisionPro.Implementation.Internal.CogToolTerminals.GetToolOutputTerminals(multiImageInputTool);
            foreach (string outputTerminalFullPath in outputTerminals)
            {
                string outputTerminalPath = Cognex.VisionPro.Implementation.Internal.CogToolTerminals.GetTerminalPath(outputTerminalFullPath);
                int imageIndex = multiImageInputTool.GetImageIndexInImagePumpDataUsingOutputTerminalPath(outputTerminalPath);
                if (imageIndex >= 0)
                {
                    collectionOfGraphicCollection[imageIndex] = new Cognex.VisionPro.CogGraphicCollection();
                    Cognex.VisionPro.ICogImage intemediateImage;
                    Cognex.VisionPro.CogCoordinateSpaceTree coorSpaceTree = null;
                    intemediateImage = multiImageInputTool.GetImageInImagePumpDataUsingOutputTerminalPath(outputTerminalPath);
                    if (intemediateImage != null)
                    {
                        coorSpaceTree = intemediateImage.CoordinateSpaceTree;
                        foreach (Cognex.VisionPro.ICogRecord r2 in fullRecord.SubRecords)
                        {
                            Cognex.VisionPro.ICogImage tempImage = r2.Content as Cognex.VisionPro.ICogImage;
                            if (tempImage != null)
                            {
                                // Coordinate space trees are compared with ==, not by content.
                                if (coorSpaceTree == tempImage.CoordinateSpaceTree)
                                {
                                    foreach (Cognex.VisionPro.ICogRecord subRecordOnImageTree in r2.SubRecords)
                                    {
                                        if (typeof(Cognex.VisionPro.ICogGraphic).IsAssignableFrom(subRecordOnImageTree.ContentType) == true)
                                        {
                                            if (subRecordOnImageTree.Content != null)
                                            {
                                                Cognex.VisionPro.ICogGraphic graphic = subRecordOnImageTree.Content as Cognex.VisionPro.ICogGraphic;
                                                Cognex.VisionPro.ICogGraphic mappedGraphic = null;
                                                if (graphic.SelectedSpaceName != intemediateImage.SelectedSpaceName)
                                                {
                                                    // Transform from the graphic's selected space to the
                                                    // image's selected space.
                                                    Cognex.VisionPro.ICogTransform2D transform = intemediateImage.GetTransform(intemediateImage.SelectedSpaceName, graphic.SelectedSpaceName);
                                                    mappedGraphic = GetMappedGraphic(graphic, transform);
                                                }
                                                if (mappedGraphic != null)
                                                {
                                                    collectionOfGraphicCollection[imageIndex].Add(mappedGraphic);
                                                }
                                                else
                                                {
                                                    collectionOfGraphicCollection[imageIndex].Add(graphic);
                                                }
                                            }
                                            continue;
                                        }
                                        if (typeof(Cognex.VisionPro.CogGraphicCollection).IsAssignableFrom(subRecordOnImageTree.ContentType) == true)
                                        {
                                            if (subRecordOnImageTree.Content != null)
                                            {
                                                Cognex.VisionPro.CogGraphicCollection graphicCollection = subRecordOnImageTree.Content as Cognex.VisionPro.CogGraphicCollection;
                                                if (graphicCollection != null)
                                                {
                                                    foreach (Cognex.VisionPro.ICogGraphic graphic in graphicCollection)
                                                    {
                                                        Cognex.VisionPro.ICogGraphic mappedGraphic = null;
                                                        if (graphic.SelectedSpaceName != intemediateImage.SelectedSpaceName)
                                                        {
                                                            Cognex.VisionPro.ICogTransform2D transform = intemediateImage.GetTransform(intemediateImage.SelectedSpaceName, graphic.SelectedSpaceName);
                                                            mappedGraphic = GetMappedGraphic(graphic, transform);
                                                        }
                                                        if (mappedGraphic != null)
                                                        {
                                                            collectionOfGraphicCollection[imageIndex].Add(mappedGraphic);
                                                        }
                                                        else
                                                        {
                                                            collectionOfGraphicCollection[imageIndex].Add(graphic);
                                                        }
                                                    }
                                                }
                                            }
                                            continue;
                                        }
                                        if (typeof(Cognex.VisionPro.CogGraphicInteractiveCollection).IsAssignableFrom(subRecordOnImageTree.ContentType) == true)
                                        {
                                            if (subRecordOnImageTree.Content != null)
                                            {
                                                Cognex.VisionPro.CogGraphicInteractiveCollection graphicCollection = subRecordOnImageTree.Content as Cognex.VisionPro.CogGraphicInteractiveCollection;
                                                if (graphicCollection != null)
                                                {
                                                    foreach (Cognex.VisionPro.ICogGraphic graphic in graphicCollection)
                                                    {
                                                        Cognex.VisionPro.ICogGraphic mappedGraphic = null;
                                                        if (graphic.SelectedSpaceName != intemediateImage.SelectedSpaceName)
                                                        {
                                                            Cognex.VisionPro.ICogTransform2D transform = intemediateImage.GetTransform(intemediateImage.SelectedSpaceName, graphic.SelectedSpaceName);
                                                            mappedGraphic = GetMappedGraphic(graphic, transform);
                                                        }

                                                        if (mappedGraphic != null)
                                                        {
                                                            collectionOfGraphicCollection[imageIndex].Add(mappedGraphic);
                                                        }
                                                        else
                                                        {
                                                            collectionOfGraphicCollection[imageIndex].Add(graphic);
                                                        }
                                                    }
                                                }
                                            }
                                            continue;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Packs the graphics of all images into one vector and pumps it once under the given tag.
        /// The camera id is the list index and advances over null slots too, so id 2 means image
        /// index 2 even when slot 1 is empty.
        /// </summary>
        internal static void pumpGraphicsCollection(uint tag, List<Cognex.VisionPro.CogGraphicCollection> collectionOfGraphicCollection,
            CogDataPump graphicsPump)
        {
            Cognex.OmniView.Utils.CogCompactShapeVect  compactShapeVect = new Cognex.OmniView.Utils.CogCompactShapeVect();
            UInt32 cameraId = 0;
            foreach (Cognex.VisionPro.CogGraphicCollection grpCollectionForImage in collectionOfGraphicCollection)
            {
                if (grpCollectionForImage != null)
                {
                    compactShapeVect.SetCameraID(cameraId);
                    foreach (Cognex.VisionPro.ICogGraphic graphic in grpCollectionForImage)
                    {
                        // A composite's children are mapped through its ParentFromChildTransform;
                        // other graphics use a default-constructed linear transform.
                        Cognex.VisionPro.CogCompositeShape cgCompositeShape = graphic as Cognex.VisionPro.CogCompositeShape;
                        if (cgCompositeShape != null)
                        {
                            // Composite Shape type packed
                            Cognex.VisionPro.CogGraphicChildren graphicChildren = cgCompositeShape.Shapes;
                            foreach (Cognex.VisionPro.Implementation.CogObjectBase shape in graphicChildren)
                            {
                                compactShape(shape, cgCompositeShape.ParentFromChildTransform, compactShapeVect);
                            }
                        }
                        else
                        {
                            Cognex.VisionPro.Implementation.CogObjectBase shape = graphic as Cognex.VisionPro.Implementation.CogObjectBase;
                            // Graphics that are not CogObjectBase reach compactShape as null,
                            // which ignores them.
                            if (graphic != null)
                            {
                                Cognex.VisionPro.CogTransform2DLinear graphicShapeTransform = new Cognex.VisionPro.CogTransform2DLinear();
                                compactShape(shape, graphicShapeTransform, compactShapeVect);
                            }
                        }
                    }
                }
                cameraId++;
            }
            compactShapeVect.Pump(graphicsPump, tag);
        }

        /// <summary>
        /// Tries shape types in turn, maps the shape into the parent space, sets the vector's color
        /// from it and compacts it; the first type that packs returns. A type not listed adds
        /// nothing.
        /// </summary>
        internal static void compactShape(Cognex.VisionPro.Implementation.CogObjectBase shape,
            Cognex.VisionPro.ICogTransform2D parentFromChildTransform, Cognex.OmniView.Utils.CogCompactShapeVect compactShapeVect)
        {
            if (shape != null)
            {
                Cognex.VisionPro.CogPointMarker point = shape as Cognex.VisionPro.CogPointMarker;
                if (point != null)
                {
                    point = point.Map(parentFromChildTransform, Cognex.VisionPro.CogCopyShapeConstants.All) as Cognex.VisionPro.CogPointMarker;
                    if (point != null)
                    {
                        compactShapeVect.SetColor(point.Color);
                        compactShapeVect.Compact(point);
                        return;
                    }
                }


                Cognex.VisionPro.CogLine line = shape as Cognex.VisionPro.CogLine;
                if (line != null)
                {
                    line = line.Map(parentFromChildTransform, Cognex.VisionPro.CogCopyShapeConstants.All) as Cognex.VisionPro.CogLine;
                    if (line != null)
                    {
                        compactShapeVect.SetColor(line.Color);
                        compactShapeVect.Compact(line);
                        return;
                    }
                }

                Cognex.VisionPro.CogLineSegment lineSegment = shape as Cognex.VisionPro.CogLineSegment;
                if (lineSegment != null)
                {
                    lineSegment = lineSegment.Map(parentFromChildTransform, Cognex.VisionPro.CogCopyShapeConstants.All) as Cognex.VisionPro.CogLineSegment;
                    if (lineSegment != null)
                    {
                        compactShapeVect.SetColor(lineSegment.Color);
                        compactShapeVect.Compact(lineSegment);
                        return;
                    }
                }

                Cognex.VisionPro.CogPolygon polygon = shape as Cognex.VisionPro.CogPolygon;
                if (polygon != null)
                {
                    polygon = polygon.Map(parentFromChildTransform, Cognex.VisionPro.CogCopyShapeConstants.All) as Cognex.VisionPro.CogPolygon;
                    if (polygon != null)
                    {
                        compactShapeVect.SetColor(polygon.Color);
                        compactShapeVect.Compact(polygon);
                        return;
                    }
                }

                Cognex.VisionPro.CogGraphicLabel textLabel = shape as Cognex.VisionPro.CogGraphicLabel;

                if (textLabel != null)
                {

                    // Text Labels are translated to exist where the tool says they ought to exist
                    double x, y;
                    // Labels are moved, not mapped: only X and Y go through the transform, and
                    // they are written back onto the original label object. Its background color
                    // is sent as well.
                    parentFromChildTransform.MapPoint(textLabel.X, textLabel.Y, out x, out y);
                    textLabel.X = x;
                    textLabel.Y = y;

                    if (textLabel != null)
                    {
                        compactShapeVect.SetColor(textLabel.Color);
                        compactShapeVect.SetBackgroundColor(textLabel.BackgroundColor);
                        compactShapeVect.Compact(textLabel);
                        return;
                    }
                }

                Cognex.VisionPro.CogRectangleAffine rectangleAffine;

                rectangleAffine = shape as Cognex.VisionPro.CogRectangleAffine;
                if (rectangleAffine != null)
                {
                    rectangleAffine = rectangleAffine.Map(parentFromChildTransform, Cognex.VisionPro.CogCopyShapeConstants.All) as Cognex.VisionPro.CogRectangleAffine;
                    if (rectangleAffine != null)
                    {
                        compactShapeVect.SetColor(rectangleAffine.Color);
                        compactShapeVect.Compact(rectangleAffine);
                        return;
                    }
                }

                Cognex.VisionPro.CogRectangle rectangle = shape as Cognex.VisionPro.CogRectangle;
                if (rectangle != null)
                {
                    // Mapping a rectangle can yield either rectangle form; whichever cast succeeds
                    // is packed.
                    Cognex.VisionPro.ICogShape mappedShape = rectangle.Map(parentFromChildTransform, Cognex.VisionPro.CogCopyShapeConstants.All);
                    rectangle = mappedShape as Cognex.VisionPro.CogRectangle;
                    rectangleAffine = mappedShape as Cognex.VisionPro.CogRectangleAffine;
                    if (rectangle != null)
                    {
                        compactShapeVect.SetColor(rectangle.Color);
                        compactShapeVect.Compact(rectangle);
                        return;
                    }

                    if (rectangleAffine != null)
                    {
                        compactShapeVect.SetColor(rectangleAffine.Color);
                        compactShapeVect.Compact(rectangleAffine);
                        return;
                    }

                }

                Cognex.VisionPro.CogEllipse ellipse = shape as Cognex.VisionPro.CogEllipse;
                if (ellipse != null)
                {
                    ellipse = ellipse.Map(parentFromChildTransform, Cognex.VisionPro.CogCopyShapeConstants.All) as Cognex.VisionPro.CogEllipse;
                    if (ellipse != null)
                    {
                        compactShapeVect.SetColor(ellipse.Color);
                        compactShapeVect.Compact(ellipse);
                        return;
                    }
                }

                Cognex.VisionPro.CogCircle circle = shape as Cognex.VisionPro.CogCircle;
                if (circle != null)
                {
                    // Mapping a circle can yield a circle or an ellipse; whichever cast succeeds
                    // is packed.
                    Cognex.VisionPro.ICogShape mappedShape = circle.Map(parentFromChildTransform, Cognex.VisionPro.CogCopyShapeConstants.All);
                    circle = mappedShape as Cognex.VisionPro.CogCircle;
                    ellipse = mappedShape as Cognex.VisionPro.CogEllipse;
                    if (circle != null)
                    {
                        compactShapeVect.SetColor(circle.Color);
                        compactShapeVect.Compact(circle);
                        return;
                    }
                    if (ellipse != null)
                    {
                        compactShapeVect.SetColor(ellipse.Color);
                        compactShapeVect.Compact(ellipse);
                        return;
                    }
                }

                Cognex.VisionPro.CogEllipticalArc ellipArc = shape as Cognex.VisionPro.CogEllipticalArc;
                if (ellipArc != null)
                {
                    ellipArc = ellipArc.Map(parentFromChildTransform, Cognex.VisionPro.CogCopyShapeConstants.All) as Cognex.VisionPro.CogEllipticalArc;
                    if (ellipArc != null)
                    {
                        compactShapeVect.SetColor(ellipArc.Color);
                        compactShapeVect.Compact(ellipArc);
                        return;
                    }
                }

                Cognex.VisionPro.CogCircularArc cirArc = shape as Cognex.VisionPro.CogCircularArc;
                if (cirArc != null)
                {
                    // Mapping a circular arc can yield a circular or an elliptical arc, packed the
                    // same way.
                    Cognex.VisionPro.ICogShape mappedShape = cirArc.Map(parentFromChildTransform, Cognex.VisionPro.CogCopyShapeConstants.All);
                    cirArc = mappedShape as Cognex.VisionPro.CogCircularArc;
                    ellipArc = mappedShape as Cognex.VisionPro.CogEllipticalArc;
                    if (cirArc != null)
                    {
                        compactShapeVect.SetColor(cirArc.Color);
                        compactShapeVect.Compact(cirArc);
                        return;
                    }
                    if (ellipArc != null)
                    {
                        compactShapeVect.SetColor(ellipArc.Color);
                        compactShapeVect.Compact(ellipArc);
                        return;
                    }
                }

                Cognex.VisionPro.CogEllipticalAnnulusSection ellipAnnulusSect = shape as Cognex.VisionPro.CogEllipticalAnnulusSection;
                if (ellipAnnulusSect != null)
                {
                    ellipAnnulusSect = ellipAnnulusSect.Map(parentFromChildTransform, Cognex.VisionPro.CogCopyShapeConstants.All) as Cognex.VisionPro.CogEllipticalAnnulusSection;
                    if (ellipAnnulusSect != null)
                    {
                        compactShapeVect.SetColor(ellipAnnulusSect.Color);
                        compactShapeVect.Compact(ellipAnnulusSect);
                        return;
                    }
                }

                Cognex.VisionPro.CogCircularAnnulusSection cirAnnulusSect = shape as Cognex.VisionPro.CogCircularAnnulusSection;
                if (cirAnnulusSect != null)
                {
                    // Mapping a circular annulus section can yield either form, packed the same
                    // way.
                    Cognex.VisionPro.ICogShape mappedShape = cirAnnulusSect.Map(parentFromChildTransform, Cognex.VisionPro.CogCopyShapeConstants.All);
                    cirAnnulusSect = mappedShape as Cognex.VisionPro.CogCircularAnnulusSection;
                    ellipAnnulusSect = mappedShape as Cognex.VisionPro.CogEllipticalAnnulusSection;
                    if (cirAnnulusSect != null)
                    {
                        compactShapeVect.SetColor(cirAnnulusSect.Color);
                        compactShapeVect.Compact(cirAnnulusSect);
                        return;
                    }
                    if (ellipAnnulusSect != null)
                    {
                        compactShapeVect.SetColor(ellipAnnulusSect.Color);
                        compactShapeVect.Compact(ellipAnnulusSect);
                    }
                }
            }
        }



        /// <summary>
        /// Deep-copies a group by serializing it through a file. The folder comes from
        /// OMNIVIEW_DATA: unset or empty uses ".\" with no jobs subfolder; otherwise a backslash is
        /// added when missing, then "jobs\". E.g. "C:\Data" gives "C:\Data\jobs\toolGroupXfer.tmp".
        /// With saveToDisk the file is rewritten and read back; without it the existing file is
        /// read, so a saving call must come first.
        /// </summary>
        internal static Cognex.VisionPro.ToolGroup.CogToolGroup CopyToolGroup(Cognex.VisionPro.ToolGroup.CogToolGroup aToolGroup, bool saveToDisk)
        {
            Cognex.VisionPro.ToolGroup.CogToolGroup newToolGroup = null;
            // get omniview data directory.
            string omniviewDataDirStr = System.Environment.GetEnvironmentVariable("OMNIVIEW_DATA");
            if (omniviewDataDirStr == null)
            {
                omniviewDataDirStr = ".\\";
            }
            else if (omniviewDataDirStr.Length == 0)
            {
                omniviewDataDirStr = ".\\";
            }
            else
            {
                if ((omniviewDataDirStr[omniviewDataDirStr.Length - 1] != '\\') &&
                    (omniviewDataDirStr[omniviewDataDirStr.Length - 1] != '/'))
                {
                    omniviewDataDirStr = omniviewDataDirStr + "\\";
                }
                omniviewDataDirStr = omniviewDataDirStr + "jobs\\";
            }

            if (saveToDisk == true)
            {
                // Garbage collection runs before and after each copy.
                System.GC.Collect();
                using (Stream copyToolGroupStream = new System.IO.FileStream(omniviewDataDirStr + "toolGroupXfer.tmp",
                    System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite, System.IO.FileShare.None))
                {
                    Cognex.VisionPro.CogSerializer.SaveObjectToStream(aToolGroup, copyToolGroupStream);
                    // The stream is rewound so the group just written can be read back from the
                    // start.
                    copyToolGroupStream.Position = 0;
                    newToolGroup = Cognex.VisionPro.CogSerializer.LoadObjectFromStream(copyToolGroupStream) as Cognex.VisionPro.ToolGroup.CogToolGroup;
                }
                System.GC.Collect();
            }
            else
            {
                System.GC.Collect();
                using (Stream copyToolGroupStream = new System.IO.FileStream(omniviewDataDirStr + "toolGroupXfer.tmp",
                    System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None))
                {
                    newToolGroup = Cognex.VisionPro.CogSerializer.LoadObjectFromStream(copyToolGroupStream) as Cognex.VisionPro.ToolGroup.CogToolGroup;
                }
                System.GC.Collect();
            }
            return newToolGroup;
        }
        /// <summary>
        /// Returns the first top-level CogMultiImageInput, or null; nested groups are not searched.
        /// </summary>
        private static Cognex.OmniView.CogMultiImageInput findImageInputTool(Cognex.VisionPro.ToolGroup.CogToolGroup grp)
        {
            Cognex.OmniView.CogMultiImageInput multiImageInputTool = null;
            for (int i = 0; i < grp.Tools.Count; i++)
            {
                multiImageInputTool = grp.Tools[i] as Cognex.OmniView.CogMultiImageInput;
                if (multiImageInputTool != null)
                {
                    return multiImageInputTool;
                }
            }
            return null;
        }


    }
}
