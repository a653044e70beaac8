/*
 * Runs the dashboard window: a day's task board, a dated task history, a notes file, reminders
 * written to both Outlook and the database, a keyword library whose private entries are encrypted
 * behind a password, and settings with database backup. The constructor fills the reminder status
 * map and combo. Window1_Loaded checks the database, queues each tab's loader onto the UI thread,
 * then starts the autosave and notification timers. Every data call builds a fresh MyDashboardM or
 * SmartLibraryM, which returns a bool and exposes dvData and ActionMsg. Login state lives in
 * UserInfo, and status messages share IsErrorMsg and TaskBarNotificationCounter.
 */
#region Extensions

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Dashboard;
using System.IO;
using Extensions;
using MyDashBoardNS;
using Hyperlink = System.Windows.Documents.Hyperlink;
using MessageBox = System.Windows.MessageBox;
using Outlook = Microsoft.Office.Interop.Outlook;

#endregion

namespace Dashboard
{
    public partial class _MyDashboard : Window
    {
        #region Fields

        /// <summary>
        /// Counts the one-second ticks since the current status bar message was shown.
        /// TaskBarNotificationTimer_Tick increments it and ShowMsgInTaskBar puts it back to 0.
        /// </summary>
        public int TaskBarNotificationCounter;

        private DispatcherTimer CommonThreadActivator,
                                timer,
                                TodoNotesTimer,
                                TaskBarNotificationTimer,
                                RunningTitleUpdater;

        /// <summary>
        /// Set by ConfirmedOldPwd once the old password has been confirmed in the password window.
        /// While true, SaveDashboardSettings skips comparing the typed password with the stored
        /// one. It is cleared after each save attempt that gets past the password checks.
        /// </summary>
        private bool OldPwdConfirmed;
        /// <summary>
        /// The single password window this class keeps track of. showPwdWindow reuses it while it
        /// is active, and ValidUser, SmartLibPwdConfirmed and SaveDashboardSettings close it and
        /// set it back to null.
        /// </summary>
        private PasswordWindow pw;
        /// <summary>
        /// The number of one-second notification ticks a status message stays before
        /// TaskBarNotificationTimer_Tick clears it.
        /// </summary>
        public int _TaskBarNotificationShowTime = 10;
        public int _TodoNotesAutoSaveIntervalSeconds = 30;

        /// <summary>
        /// IsErrorMsg makes ShowStatusBarText draw in OrangeRed and is reset when a message
        /// expires. SmartLibTabActive is true while the library panel is expanded.
        /// </summary>
        public bool IsErrorMsg,
                    SmartLibTabActive;

        public int UpcomingRemindersIndex;

        /// <summary>
        /// Holds the last failure text from the data layer. Initialisation and TakeDBBackup copy it
        /// in, and their callers show it in the status bar.
        /// </summary>
        private string ActionMsg = "";
        /// <summary>
        /// Read by RunningTitleUpdater_Tick to choose between showing the running title and
        /// stopping the updater.
        /// </summary>
        public bool BoolShowingRunningTitle;
        private int CTA_RunningTitles_Incrementor;

        /// <summary>
        /// The keys are strings, so lookups elsewhere convert the row value with ToString before
        /// matching. LoadItems_Reminder, dgRemindersList_LoadingRow and
        /// GetTaskItemStatusBySelectedIndex all follow this map's order.
        /// </summary>
        private readonly Dictionary<string, string> arylistStatusReminder = new Dictionary<string, string>();

        public ArrayList UpcomingReminders = new ArrayList();

        #endregion

        #region ~~ Application Begin

        /// <summary>
        /// LoadMasters runs here, before the window has loaded, so the reminder status combo is
        /// already filled and the one-second activator is already running when Window1_Loaded
        /// starts the other loaders.
        /// </summary>
        public _MyDashboard()
        {
            InitializeComponent();
            // DragMove needs the left mouse button to be down, and attaching it to
            // MouseLeftButtonDown meets that condition. The window is moved by dragging titleBar.
            titleBar.MouseLeftButtonDown += (o, e) => DragMove();
            LoadMasters();
        }

        /// <summary>
        /// The startup loaders are queued before the timers exist. Because they are marshalled onto
        /// this same UI thread, they can only run after this handler returns, and by then
        /// LoadActiveThreads has created the TaskBarNotificationTimer that ShowMsgInTaskBar starts.
        /// ShowLockControls(false) opens the window in the locked state, with Lock visible and
        /// Unlock hidden.
        /// </summary>
        private void Window1_Loaded(object sender, RoutedEventArgs e)
        {
            // Fires once: timer1_Tick stops it on the first tick, about 100 ms later, and does
            // nothing else.
            timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
            timer.Tick += timer1_Tick;
            timer.Start();

            ShowLockControls(false);
            LoadStartUpItemsThread();
            LoadActiveThreads();
        }

        private void LoadMasters()
        {
            /**
             * for the common loaders
             * */

            #region Common Forms Initial Loaders & Threads

            CommonThreadActivator = new DispatcherTimer();
            CommonThreadActivator.Interval = TimeSpan.FromSeconds(1);
            CommonThreadActivator.Tick += CommonThreadActivator_Tick;
            CommonThreadActivator.Start();

            #endregion

            #region Reminders Tab Masters

            // These keys are the codes saved in the reminder Status column and the combo order.
            // Reordering them changes what saved codes mean and what
            // GetTaskItemStatusBySelectedIndex maps.
            arylistStatusReminder.Add("0", "In-Progress");
            arylistStatusReminder.Add("1", "Not Started");
            arylistStatusReminder.Add("2", "Waiting");
            arylistStatusReminder.Add("3", "Complete");
            arylistStatusReminder.Add("4", "Deferred");

            LoadItems_Reminder();

            #endregion
        }

        #endregion

        #region LoadBegin

        private void timer1_Tick(object sender, EventArgs e)
        {
            timer.Stop();
        }

        /// <summary>
        /// When the database check fails, none of the tab loaders run, and the reason goes to
        /// status item 0 along with a message box. When it succeeds, seven short-lived threads each
        /// hand one loader to the dispatcher. The threads race to reach the dispatcher, so the
        /// loaders may run in any order among themselves. GetLastTab runs synchronously here,
        /// before any of them.
        /// </summary>
        private void LoadStartUpItemsThread()
        {
            if (Initialisation())
            {
                InitializeHTMLEditorToDoNotes();

                // Each thread only hands its work back to the dispatcher, so the loaders still run
                // one by one on the UI thread at Input priority. Thread priority only affects the
                // short hand-off.
                var taskBoardThread = new Thread(() => Dispatcher.Invoke(
                                                                         DispatcherPriority.Input,
                                                                         new Action(GetTaskBoardEntries))) { Priority = ThreadPriority.Highest };
                taskBoardThread.Start();
                var taskHistoryThread = new Thread(() => Dispatcher.Invoke(
                                                                           DispatcherPriority.Input,
                                                                           new Action(() =>
                                                                                      {
                                                                                          // Builds the first day of the current month as text,
                                                                                          // in month/day/year order; in month 3 this gives
                                                                                          // "3/01/<year>". Setting it raises
                                                                                          // SelectedDateChanged, which also calls
                                                                                          // GetTaskHistory.
                                                                                          dtpichistoryfrom.SelectedDate =
                                                                                              (DateTime.Now.Month + "/01/" + DateTime.Now.Year).ToDateTime();
                                                                                          GetTaskHistory();
                                                                                      }))) {
                                                                                          Priority = ThreadPriority.Highest
                                                                                      };
                taskHistoryThread.Start();
                var remindersThread = new Thread(() => Dispatcher.Invoke(
                                                                         DispatcherPriority.Input,
                                                                         new Action(() =>
                                                                                    {
                                                                                        LoadRemindersList();
                                                                                        ClearReminderControls();
                                                                                    }))) { Priority = ThreadPriority.Highest };
                remindersThread.Start();
                var smartLibraryThread = new Thread(() => Dispatcher.Invoke(
                                                                            DispatcherPriority.Input,
                                                                            new Action(GetSmartLibList))) {
                                                                                Priority = ThreadPriority.Highest
                                                                            };
                smartLibraryThread.Start();
                var todoNotesThread = new Thread(() => Dispatcher.Invoke(
                                                                         DispatcherPriority.Input,
                                                                         new Action(GetToDoNotes))) { Priority = ThreadPriority.Highest };
                todoNotesThread.Start();
                var defaultsThread = new Thread(() => Dispatcher.Invoke(
                                                                        DispatcherPriority.Input,
                                                                        new Action(LoadDefaults))) { Priority = ThreadPriority.Highest };
                defaultsThread.Start();

                var runningTitlesThread = new Thread(() => Dispatcher.Invoke(
                                                                             DispatcherPriority.Input,
                                                                             new Action(
                                                                                 LoadRunningTitles))) {
                                                                                     Priority = ThreadPriority.Highest
                                                                                 };
                runningTitlesThread.Start();

                // GetRegistry and GetLastTab rethrow their exceptions, and there is no try around
                // this call, so a registry read error leaves this method uncaught. Selecting the
                // restored tab also raises tabControl1_SelectionChanged.
                GetLastTab();
            }
            else
            {
                // ActionMsg is the text DBValidation left on MyDashboardM, which Initialisation
                // copies before returning false.
                ShowStatusBarText(0, ActionMsg);
                MessageBox.Show(
                                "Unable to connect to Database." +
                                "\r\nPlease check the connection string in the Installation path and restart the application.");
            }
        }

        /// <summary>
        /// The notification timer starts counting right away. With no message posted, it clears
        /// status item 0 after about ten seconds and stops, and stays stopped until
        /// ShowMsgInTaskBar starts it again.
        /// </summary>
        private void LoadActiveThreads()
        {
            try
            {
                # region Todo Notes

                TodoNotesTimer = new DispatcherTimer();
                // With the default of 30 seconds, the notes are written twice a minute while the
                // text box is non-empty.
                TodoNotesTimer.Interval = TimeSpan.FromSeconds(_TodoNotesAutoSaveIntervalSeconds);
                TodoNotesTimer.Tick += TodoNotesTimer_Tick;
                TodoNotesTimer.Start();

                # endregion

                // Show action-statuses (Notifier Kind) in taskbar
                TaskBarNotificationTimer = new DispatcherTimer();
                TaskBarNotificationTimer.Interval = TimeSpan.FromSeconds(1);
                TaskBarNotificationTimer.Tick += TaskBarNotificationTimer_Tick;
                TaskBarNotificationTimer.Start();
            }
            catch (Exception e1)
            {
                Logger.Log(e1);
            }
        }

        private void LoadStartUpItems()
        {
        }

        /// <summary>
        /// Builds a fresh MyDashboardM and asks it to validate the database. The bool it returns
        /// decides whether LoadStartUpItemsThread starts the loaders, and its ActionMsg is kept for
        /// the failure message.
        /// </summary>
        private bool Initialisation()
        {
            var _objMyDashboardM = new MyDashboardM();

            var boolInit = _objMyDashboardM.DBValidation("");
            ActionMsg = _objMyDashboardM.ActionMsg;
            return boolInit;
        }

        /// <summary>
        /// Fills the name, email, window title and stored password from the settings rows. The
        /// status bar date is written afterwards whether or not the settings read succeeded,
        /// because it sits outside the try.
        /// </summary>
        private void LoadDefaults()
        {
            try
            {
                var settings = new Settings();
                var objMyDashboardM = new MyDashboardM();
                if (objMyDashboardM.GetSettings(settings))
                {
                    var dv = objMyDashboardM.dvData;
                    // Narrows the settings view to the three rows it needs. The values below are
                    // read by position 0, 1 and 2, so they depend on the view's row order. Nothing
                    // is loaded unless all three rows exist.
                    dv.RowFilter = "[Column] in ('YourName','YourEmail','Password')";
                    if (dv != null && dv.Count == 3)
                    {
                        txtYourName.Text = dv[0]["Value"].ToStringFromObject();
                        txtYourEmailId.Text = dv[1]["Value"].ToStringFromObject();
                        if (txtYourName.Text.IsNotNullAndEmpty())
                        {
                            // Names longer than 6 characters are cut, e.g. "Alexander" gives
                            // "Alexan's Dashboard".
                            txtblockTitle.Text = (txtYourName.Text.Length > 6 ? txtYourName.Text.Substring(0, 6) : txtYourName.Text) + "'s Dashboard";
                        }
                        else
                        {
                            txtblockTitle.Text = "My Dashboard";
                        }
                        // Keeps the stored password so later password checks can compare against
                        // it.
                        UserInfo.OldPwd = dv[2]["Value"].ToStringFromObject();
                    }
                }
            }
            catch (Exception ex)
            {
                // ShowMsgInTaskBar starts TaskBarNotificationTimer. This loader runs from the
                // dispatcher queue after Window1_Loaded has created that timer.
                ShowMsgInTaskBar(ex.ToString());
            }

            // A picked date is turned into text with the nullable DateTime's default formatting.
            // With no date picked, today's date is formatted with Declarations.DateFormat, so the
            // two cases can look different.
            if (calOptions.SelectedDate != null && calOptions.SelectedDate != DateTime.MinValue)
                ShowStatusBarText(1, "Today: " + calOptions.SelectedDate);
            else
                ShowStatusBarText(
                                  1,
                                  "Today: " + DateTime.Now.Date.ToString(Declarations.DateFormat));
        }

        /// <summary>
        /// Item 0 holds the short-lived messages and item 1 the current day. The colour is taken
        /// from IsErrorMsg at the moment of the call, so a message keeps the colour it was drawn
        /// with. The cast throws if the item at that index is not a StatusBarItem.
        /// </summary>
        private void ShowStatusBarText(int StatusBarItemIndex, string msg)
        {
            var sbItem = (System.Windows.Controls.Primitives.StatusBarItem)statusBar1.Items[StatusBarItemIndex];
            sbItem.Content = msg;
            if (IsErrorMsg)
            {
                sbItem.Foreground = new SolidColorBrush(Colors.OrangeRed);
            }
            else
            {
                sbItem.Foreground = new SolidColorBrush(Colors.Gray);
            }
        }

        /// <summary>
        /// This is an iterator, so the grid is not read until the caller starts enumerating. The
        /// rows returned reflect the grid at that moment, and callers must expect a null element.
        /// </summary>
        public IEnumerable<DataGridRow> GetDataGridRows(DataGrid grid)
        {
            // When the grid has no ItemsSource, the sequence holds a single null instead of being
            // empty. Rows not yet generated by the virtualizing panel are skipped.
            var itemsSource = grid.ItemsSource as IEnumerable;
            if (null == itemsSource)
            {
                yield return null;
                yield break;
            }
            foreach (var item in itemsSource)
            {
                var row = grid.ItemContainerGenerator.ContainerFromItem(item) as DataGridRow;
                if (null != row) yield return row;
            }
        }

        /// <summary>
        /// Switches to the library tab, clears the editor, puts the clipboard text into it, derives
        /// a keyword from it and saves. ClearLibrary also drops the grid selection, so
        /// SaveSmartLibrary gets no record id and stores a new entry. If chkIsPrivate is still
        /// ticked, the pasted entry takes the private path, so it is encrypted and needs a login.
        /// </summary>
        public void pastecontent()
        {
            // FindName looks up the tab by its XAML name. Changing SelectedItem raises
            // tabControl1_SelectionChanged.
            tabControl1.SelectedItem = tabControl1.FindName("tabSmartLib");
            ClearLibrary();

            var tr = new TextRange(rteLibrary.Document.ContentStart, rteLibrary.Document.ContentEnd);
            // Clipboard.GetText returns an empty string when the clipboard holds no text. The
            // editor then stays empty, and the save below is skipped.
            tr.Text = Clipboard.GetText();

            if (Clipboard.GetText().IsNotNullAndEmpty() && Clipboard.GetText().Length > 0)
            {
                // The keyword is the first 25 characters of the clipboard text, or the whole text
                // if it is shorter.
                txtSmartLibKeyword.Text = Clipboard.GetText().Length > 25 ? Clipboard.GetText().Substring(0, 25) : Clipboard.GetText();
            }
            // Saves automatically only when both the keyword and the content are non-empty, which
            // are the same conditions SaveSmartLibrary checks.
            if (tr.Text.Length > 0 && txtSmartLibKeyword.Text.IsNotNullAndEmpty())
            {
                SaveSmartLibrary();
            }
        }

        #endregion

        #region Task Board Code

        /// <summary>
        /// Prefills the start time as "HH.mm", with a dot; at 14:05 this gives "14.05". Selecting a
        /// row writes "HH:mm" with a colon instead. Clearing the grid selection means
        /// CreateTaskBoardEntry sets no TaskBoardEntryId, so the next save is stored as a new
        /// entry.
        /// </summary>
        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            txtFromTime.Text = DateTime.Now.ToString("HH.mm");
            txtToTime.Text = "";
            txtTaskInfo.Text = "";
            // This raises dgTaskBoardList_SelectionChanged with nothing selected. Indexing
            // SelectedItems[0] there throws, the empty catch swallows it, and the fields set here
            // are kept.
            dgTaskBoardList.SelectedItems.Clear();
            lstStatus.SelectedIndex = 0;
            ShowMsgInTaskBar("Ready For Adding New Task Entry");
        }

        /// <summary>
        /// Copies the selected row into the edit fields, showing times as hours and minutes. An
        /// empty TaskToDate clears the end time box. Any error, including having no selection, is
        /// ignored and leaves the fields as they were.
        /// </summary>
        private void dgTaskBoardList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                var drv = (DataRowView)dgTaskBoardList.SelectedItems[0];
                txtFromTime.Text = drv["TaskFromDate"].ToDateTime().ToString("HH:mm");
                if (drv["TaskToDate"].IsNotNullAndEmpty())
                    txtToTime.Text = drv["TaskToDate"].ToDateTime().ToString("HH:mm");
                else
                    txtToTime.Text = "";
                txtTaskInfo.Text = drv["TaskInfo"].ToStringFromObject();
                lstStatus.Text = drv["Status"].ToStringFromObject();
            }
            catch
            {
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (ValidationTaskBoardEntry())
            {
                CreateTaskBoardEntry();
            }
        }

        /// <summary>
        /// The checks run in order and stop at the first failure, focusing the box that failed. The
        /// end time is optional.
        /// </summary>
        private bool ValidationTaskBoardEntry()
        {
            var boolValidation = true;
            if (!txtFromTime.Text.IsNotNullAndEmpty())
            {
                MessageBox.Show("hey you!!, dont try with empty start time buddy...");
                txtFromTime.Focus();
                boolValidation = false;
            }
            if (boolValidation && !txtTaskInfo.Text.IsNotNullAndEmpty())
            {
                MessageBox.Show("tel me wat u gonna do????");
                txtTaskInfo.Focus();
                boolValidation = false;
            }
            return boolValidation;
        }

        /// <summary>
        /// With a row selected, the save targets that row's id. Without one, TaskBoardEntryId keeps
        /// its default value. Times are passed on as the typed text. On success both grids reload
        /// and the form resets. On failure ActionMsg is shown and the typed fields stay as they
        /// are.
        /// </summary>
        private void CreateTaskBoardEntry()
        {
            var objMyDashboard = new MyDashboard();
            var _objMyDashboardM = new MyDashboardM();

            if (dgTaskBoardList.SelectedItems.Count > 0)
            {
                var drv = (DataRowView)dgTaskBoardList.SelectedItems[0];
                // The row view's first column is read as the entry id.
                objMyDashboard.TaskBoardEntryId = drv[0].ToInt();
            }

            if (calOptions.SelectedDate != null && calOptions.SelectedDate != DateTime.MinValue)
            {
                // With no date picked, this falls back to DateTime.Now, which includes the time of
                // day. GetTaskBoardEntries uses DateTime.Today instead.
                objMyDashboard.Today = calOptions.SelectedDate.ToDateTime();
            }
            else
            {
                objMyDashboard.Today = DateTime.Now;
            }

            objMyDashboard.FromTime = txtFromTime.Text;
            objMyDashboard.ToTime = txtToTime.Text;
            objMyDashboard.TaskBoardInfo = txtTaskInfo.Text;
            objMyDashboard.Status = lstStatus.Text;

            if (_objMyDashboardM.SaveTaskBoardDetails(objMyDashboard))
            {
                ShowMsgInTaskBar("Task Board Entry Saved Successfully.");
                // Both grids reload, because the saved entry can appear in the day's board and in
                // the history range.
                GetTaskBoardEntries();
                GetTaskHistory();
                txtFromTime.Text = "";
                txtToTime.Text = "";
                txtTaskInfo.Text = "";
                lstStatus.SelectedIndex = 0;
            }
            else
            {
                ShowMsgInTaskBar(_objMyDashboardM.ActionMsg);
            }
        }

        /// <summary>
        /// Used at startup, after a save and when the calendar date changes. If the query fails,
        /// the grid keeps its previous ItemsSource.
        /// </summary>
        private void GetTaskBoardEntries()
        {
            var objMyDashboard = new MyDashboard();
            var _objMyDashboardM = new MyDashboardM();

            // Entries load for the date picked in the Options calendar, or for today if none is
            // picked.
            if (calOptions.SelectedDate != null && calOptions.SelectedDate != DateTime.MinValue)
            {
                objMyDashboard.Today = calOptions.SelectedDate.ToDateTime();
            }
            else
            {
                objMyDashboard.Today = DateTime.Today;
            }

            if (_objMyDashboardM.GetTaskBoardEntryList(objMyDashboard))
            {
                dgTaskBoardList.ItemsSource = _objMyDashboardM.dvData;
            }
        }

        /// <summary>
        /// Runs the same list query, narrowed by id, and copies only the first row found. The times
        /// are shown exactly as stored, and the status is set through SelectedValue rather than
        /// through Text.
        /// </summary>
        private void GetTaskBoardEntryDetails(int TaskBoardEntryId)
        {
            var objMyDashboard = new MyDashboard();
            var _objMyDashboardM = new MyDashboardM();

            objMyDashboard.TaskBoardEntryId = TaskBoardEntryId;

            if (_objMyDashboardM.GetTaskBoardEntryList(objMyDashboard))
            {
                var dv = _objMyDashboardM.dvData;
                if (dv.Count > 0)
                {
                    txtFromTime.Text = dv[0]["TaskFromDate"].ToStringFromObject();
                    txtToTime.Text = dv[0]["TaskToDate"].ToStringFromObject();
                    txtTaskInfo.Text = dv[0]["TaskInfo"].ToStringFromObject();
                    lstStatus.SelectedValue = dv[0]["Status"].ToStringFromObject();
                }
            }
        }

        /// <summary>
        /// Runs as the grid creates each row container. The colour comes from the Status column of
        /// the DataRow behind that row.
        /// </summary>
        private void dgTaskBoardList_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            var drv = e.Row.Item as DataRowView;
            if (drv != null)
            {
                var row = drv.Row;
                // The status text is matched against the same values as the lstStatus combo,
                // including the lowercase "completed". Any other status keeps the default
                // background.
                if (row["Status"].IsInArray("completed")) e.Row.Background = new SolidColorBrush(Colors.LightGreen);
                else if (row["Status"].IsInArray("Cancelled")) e.Row.Background = new SolidColorBrush(Colors.Red);
                else if (row["Status"].IsInArray("Pending")) e.Row.Background = new SolidColorBrush(Colors.LightYellow);
                else if (row["Status"].IsInArray("In-Progress"))
                    e.Row.Background = new SolidColorBrush(Colors.LightSkyBlue);
            }
        }

        #endregion

        #region Task History Tab Code

        /// <summary>
        /// Queries the entries between the two picker dates, sorted by TaskFromDate and narrowed by
        /// the search text and the status combo. A picker left empty passes null for that end of
        /// the range. If the query fails, dgHistory keeps its old data.
        /// </summary>
        private void GetTaskHistory()
        {
            var objMyDashboard = new MyDashboard();
            var _objMyDashboardM = new MyDashboardM();

            objMyDashboard.StartTime = dtpichistoryfrom.SelectedDate;
            objMyDashboard.EndTime = dtpichistoryto.SelectedDate;
            objMyDashboard.SortColumn = "TaskFromDate";
            objMyDashboard.SearchText = txtSearchInTaskHistory.Text;
            // The "Status" placeholder item means no status filter.
            if (cboStatusHistory.Text.IsNotNullAndEmpty() && cboStatusHistory.Text != "Status")
            {
                objMyDashboard.Status = cboStatusHistory.Text;
            }
            if (_objMyDashboardM.GetTaskBoardEntryList(objMyDashboard))
            {
                dgHistory.ItemsSource = _objMyDashboardM.dvData;
            }
        }

        /// <summary>
        /// With Return and an empty box nothing reloads, so Escape is the way to list everything
        /// again. Other keys are ignored.
        /// </summary>
        private void txtSearchInTaskHistory_KeyDowwn(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Return searches only when there is text. Escape clears the search and reloads
                // the full list.
                if (txtSearchInTaskHistory.Text.IsNotNullAndEmpty())
                {
                    GetTaskHistory();
                }
            }
            else if (e.Key == Key.Escape)
            {
                txtSearchInTaskHistory.Text = "";
                GetTaskHistory();
            }
        }

        /// <summary>
        /// Each picker change reloads at once. This includes the start date set during startup.
        /// </summary>
        private void dtpichistoryfrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            GetTaskHistory();
        }

        private void dtpichistoryto_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            GetTaskHistory();
        }

        /// <summary>
        /// DropDownClosed fires even when the selection did not change, so simply closing the list
        /// reloads the history.
        /// </summary>
        private void cboStatusHistory_DropDownClosed(object sender, EventArgs e)
        {
            GetTaskHistory();
        }

        #endregion

        #region To-Do Notes Tab Code

        /// <summary>
        /// Writes the whole text on every tick, whether or not it has changed. The timestamp uses
        /// "hh", a 12-hour clock with no AM/PM, so 14:05:09 shows as 02:05:09.
        /// </summary>
        private void TodoNotesTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Empty notes are not autosaved, so clearing the box does not overwrite the file
                // until the window closes.
                if (txtTodoNotes.Text.IsNotNullAndEmpty())
                {
                    if (SaveToDoNotes())
                    {
                        ShowMsgInTaskBar(
                                         "Todo notes autosaved at: " +
                                         DateTime.Now.ToString("dd-MMM-yyyy hh:mm:ss"));
                    }
                    else
                        ShowMsgInTaskBar("Could not save Todo Notes.");
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }

        /// <summary>
        /// StreamWriter opens the file for overwrite, so each save replaces the whole file.
        /// WriteLine adds a line terminator after the text. It returns true only when both the
        /// write and the close complete; otherwise the exception text goes to the status bar.
        /// </summary>
        private bool SaveToDoNotes()
        {
            var boolSaved = false;
            try
            {
                // The path is relative, so the notes file is resolved against the process's
                // current working directory, the same one GetToDoNotes reads from.
                TextWriter tw = new StreamWriter("qwertyuiopasdfghjklzxcvbnm");
                tw.WriteLine(txtTodoNotes.Text);
                tw.Close();
                boolSaved = true;
            }
            catch (Exception ex)
            {
                ShowMsgInTaskBar(ex.ToString());
            }
            return boolSaved;
        }

        /// <summary>
        /// Reads the whole notes file into the box when the file exists. A missing file leaves the
        /// box as it is. Errors are shown in the status bar rather than thrown.
        /// </summary>
        private void GetToDoNotes()
        {
            try
            {
                if (File.Exists("qwertyuiopasdfghjklzxcvbnm"))
                {
                    var tr = new StreamReader("qwertyuiopasdfghjklzxcvbnm");
                    txtTodoNotes.Text = tr.ReadToEnd();
                    tr.Close();
                }
            }
            catch (Exception e)
            {
                ShowMsgInTaskBar(e.ToString());
            }
        }

        private void InitializeHTMLEditorToDoNotes()
        {
        }

        #endregion

        #region Reminders Tab Code

        private void dgRemindersList_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            var drv = e.Row.Item as DataRowView;
            if (drv != null)
            {
                var dr = drv.Row;
                // The cell value is turned into text before the lookup; a stored 3 becomes "3",
                // which maps to "Complete". Values that are not keys, including labels already in
                // place, are left alone.
                if (dr["Status"].IsNotNullAndEmpty() && arylistStatusReminder.ContainsKey(dr["Status"].ToString()))
                {
                    // Rewrites the stored status code in the row itself with its display label,
                    // using the keys "0" to "4" set up in LoadMasters. A row loaded again already
                    // holds its label and is left as it is.
                    dr["Status"] = arylistStatusReminder[dr["Status"].ToString()];
                }
            }
        }

        /// <summary>
        /// Only the labels go into the combo, not the keys. Because the items are plain strings and
        /// no SelectedValuePath is set, SelectedValue is the label itself, and index 0 is
        /// "In-Progress".
        /// </summary>
        private void LoadItems_Reminder()
        {
            try
            {
                lstStatus_reminder.Items.Clear();
                foreach (var keyValuePair in arylistStatusReminder)
                {
                    lstStatus_reminder.Items.Add(arylistStatusReminder[keyValuePair.Key]);
                }
                lstStatus_reminder.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }

        /// <summary>
        /// Validates the input, then saves an Outlook task, then saves a database row. The Outlook
        /// task is saved first, so if SaveReminders returns false the task stays in Outlook and no
        /// message is shown. Any exception, for example when Outlook cannot be started, is shown as
        /// an error-coloured status message.
        /// </summary>
        private bool CreateNewReminder()
        {
            #region Variables

            var boolDone = false;
            var boolValidation = true;

            #endregion

            try
            {
                /**
                 * validations
                 * */
                if (!StartDate_Reminder.Text.IsNotNullAndEmpty())
                {
                    MessageBox.Show("Start Date is required");
                    boolValidation = false;
                }
                else if (!lstPriority.SelectedValue.IsNotNullAndEmpty())
                {
                    MessageBox.Show("Priority is required");
                    boolValidation = false;
                }
                else if (!lstStatus_reminder.SelectedValue.IsNotNullAndEmpty() ||
                         lstStatus_reminder.SelectedValue.ToString() == "0")
                {
                    MessageBox.Show("Status is required");
                    boolValidation = false;
                }

                // Without an end date, the reminder ends one day after its start.
                if (!EndDate_Reminder.Text.IsNotNullAndEmpty())
                    EndDate_Reminder.Text = StartDate_Reminder.Text.ToDateTime().AddDays(1).ToString();

                // Nothing is written to Outlook or the database unless every check above passed.
                // The end date default is filled in before this test either way.
                if (boolValidation)
                {
                    /**
                * save to outlook
                * */

                    var outlookApp =
                        (Outlook.Application)Activator.CreateInstance(
                                                              Type.GetTypeFromCLSID(
                                                                                    new Guid("0006F03A-0000-0000-C000-000000000046")));
                    // The application object comes from COM activation by class id and is cast to
                    // Outlook.Application. The new item is added to the session's default Tasks
                    // folder.
                    var taskFolder = outlookApp.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderTasks);

                    // Items.Add returns a plain object, which has to be cast to TaskItem before
                    // task fields can be set.
                    var tasks = taskFolder.Items.Add(Outlook.OlItemType.olTaskItem);
                    var oTask = (Outlook.TaskItem)tasks;

                    oTask.Subject = txtTaskReminder.Text;
                    // The Outlook task is given the fixed owner "Self".
                    oTask.Owner = "Self";
                    oTask.PercentComplete = 0;
                    oTask.Status = GetTaskItemStatusBySelectedIndex();
                    oTask.StartDate = StartDate_Reminder.Text.ToDateTime();
                    oTask.DueDate = EndDate_Reminder.Text.ToDateTime();
                    // Outlook receives the priority combo's SelectedValue as text, while the
                    // database row below stores lstPriority.Text.
                    oTask.SchedulePlusPriority = lstPriority.SelectedValue.ToString();
                    oTask.Save();

                    /**
                * save to mydashboard DB
                * */

                    var objReminder = new Reminder();
                    var _objMyDashboardM = new MyDashboardM();

                    // Every new reminder is stored as active, and ReminderType is left blank.
                    objReminder.Active = true;
                    objReminder.Subject = txtTaskReminder.Text;
                    // Stores the combo's index as text, not its label. It matches the keys "0" to
                    // "4" because LoadItems_Reminder fills the combo from the same dictionary in
                    // the order it was added, so index 2 is "Waiting".
                    objReminder.Status = lstStatus_reminder.SelectedIndex.ToString();
                    objReminder.StartDate = StartDate_Reminder.Text.ToDateTime();
                    objReminder.EndDate = EndDate_Reminder.Text.ToDateTime();
                    objReminder.Priority = lstPriority.Text;
                    objReminder.ReminderType = "";

                    // On success the form goes back to its defaults and the grid reloads, so the
                    // new row appears with its status label.
                    if (_objMyDashboardM.SaveReminders(objReminder))
                    {
                        ShowMsgInTaskBar("Reminder Added");
                        ClearReminderControls();
                        LoadRemindersList();
                    }
                }
            }
            catch (Exception ex)
            {
                // The true flag turns the message OrangeRed until it expires.
                ShowMsgInTaskBar(ex.Message, true);
            }

            // boolDone is never set to true, so this method always returns false. Callers ignore
            // the result.
            return boolDone;
        }

        private Outlook.OlTaskStatus GetTaskItemStatusBySelectedIndex()
        {
            var status = Outlook.OlTaskStatus.olTaskNotStarted;

            // The cases follow the order of arylistStatusReminder: 0 In-Progress, 1 Not Started, 2
            // Waiting, 3 Complete, 4 Deferred. Any other index, including -1 for no selection,
            // keeps olTaskNotStarted.
            switch (lstStatus_reminder.SelectedIndex)
            {
                case 0:
                    status = Outlook.OlTaskStatus.olTaskInProgress;
                    break;
                case 1:
                    status = Outlook.OlTaskStatus.olTaskNotStarted;
                    break;
                case 2:
                    status = Outlook.OlTaskStatus.olTaskWaiting;
                    break;
                case 3:
                    status = Outlook.OlTaskStatus.olTaskComplete;
                    break;
                case 4:
                    status = Outlook.OlTaskStatus.olTaskDeferred;
                    break;
            }
            return status;
        }

        /// <summary>
        /// A failed query leaves the grid as it was. Exceptions are only logged, so the user sees
        /// no message.
        /// </summary>
        private void LoadRemindersList()
        {
            try
            {
                var _objMyDashboardM = new MyDashboardM();
                if (_objMyDashboardM.GetRemindersList())
                {
                    dgReminders.ItemsSource = _objMyDashboardM.dvData;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }

        /// <summary>
        /// Return with a subject runs the same save as hypSaveReminder_Click. An empty subject
        /// shows a warning and puts the focus back in the box. The "Creating Reminder..." text is
        /// replaced by the save result or the error.
        /// </summary>
        private void txtTaskReminder_OnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (txtTaskReminder.Text.IsNotNullAndEmpty())
                {
                    ShowMsgInTaskBar("Creating Reminder...");
                    CreateNewReminder();
                }
                else
                {
                    MessageBox.Show("what to remind?");
                    txtTaskReminder.Focus();
                }
            }
        }

        private void lnkMobileConfig_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks this window until the configuration dialog closes.
            var _Configurator = new MobileConfigurations();
            _Configurator.ShowDialog();
        }

        private void hypSaveReminder_Click(object sender, RoutedEventArgs e)
        {
            CreateNewReminder();
        }

        private void hypClearReminder_Click(object sender, RoutedEventArgs e)
        {
            ClearReminderControls();
        }

        private void ClearReminderControls()
        {
            txtTaskReminder.Text = "";
            // A cleared form defaults the start to now, the priority to Normal (index 1) and the
            // status to the first entry, In-Progress.
            StartDate_Reminder.Text = DateTime.Now.ToString();
            EndDate_Reminder.Text = "";
            lstPriority.SelectedIndex = 1;
            lstStatus_reminder.SelectedIndex = 0;
        }

        #endregion

        #region SmartLib

        /// <summary>
        /// ClearLibrary has just emptied the keyword, so the list reloads without a keyword filter.
        /// </summary>
        private void btnNewLib_Click(object sender, RoutedEventArgs e)
        {
            ClearLibrary();
            GetSmartLibList();
        }

        private void dgSmartLib_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Selecting an entry expands the panel the first time it is shown.
                if (!SmartLibTabActive)
                    ToggleSLPanel();

                if (dgSmartLib.SelectedItems.Count > 0)
                {
                    var drv = (DataRowView)dgSmartLib.SelectedItems[0];
                    txtSmartLibKeyword.Text = drv["Keywords"].ToStringFromObject();
                    var tr = new TextRange(rteLibrary.Document.ContentStart, rteLibrary.Document.ContentEnd);
                    // IsPrivate sets both the checkbox and whether the content goes through
                    // Decrypt. A decrypt error falls into the catch below and shows the exception
                    // text.
                    chkIsPrivate.IsChecked = drv["IsPrivate"].ToBool();
                    if (chkIsPrivate.IsChecked.ToBool())
                    {
                        tr.Text = drv["Content"].ToStringFromObject().Decrypt();
                    }
                    else
                        tr.Text = drv["Content"].ToStringFromObject();
                }
            }
            catch (Exception ex)
            {
                ShowMsgInTaskBar(ex.ToString());
            }
        }

        /// <summary>
        /// Grows the window to show a taller editor while a library entry is being viewed.
        /// SmartLibTabActive records which state the window is in, and the two branches undo each
        /// other's sizes and status bar margin.
        /// </summary>
        private void ToggleSLPanel()
        {
            if (!SmartLibTabActive)
            {
                SmartLibTabActive = true;
                // The tab control grows by 150 and the editor by 155, alongside the window's own
                // 150.
                tabControl1.Height = 460;
                rteLibrary.Height = 210;
                var smartLibOpen = new DoubleAnimation();
                // The window grows from 400 to 550, and the status bar moves down by the same 150
                // units, from 356 to 506.
                smartLibOpen.From = 400;
                smartLibOpen.To = 550;
                smartLibOpen.Duration = new Duration(TimeSpan.FromMilliseconds(150));
                // An animation with the default fill keeps holding Height at its end value, so
                // setting Height directly later does not take effect until another animation
                // replaces this one.
                BeginAnimation(HeightProperty, smartLibOpen);
                statusBar1.Margin = new Thickness(0, 506, 0, 0);
            }
            else
            {
                SmartLibTabActive = false;
                tabControl1.Height = 310;
                rteLibrary.Height = 55;
                var smartLibClose = new DoubleAnimation();
                smartLibClose.From = 550;
                smartLibClose.To = 400;
                smartLibClose.Duration = new Duration(TimeSpan.FromMilliseconds(150));
                BeginAnimation(HeightProperty, smartLibClose);
                statusBar1.Margin = new Thickness(0, 356, 0, 0);
            }
        }

        /// <summary>
        /// Return reloads only when there is a keyword. Escape clears both the keyword and the
        /// editor, then reloads the list without a filter.
        /// </summary>
        private void txtSmartLibKeyword_KeyDowwn(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (txtSmartLibKeyword.Text.IsNotNullAndEmpty())
                {
                    GetSmartLibList();
                }
            }
            else if (e.Key == Key.Escape)
            {
                txtSmartLibKeyword.Text = "";
                var tr = new TextRange(rteLibrary.Document.ContentStart, rteLibrary.Document.ContentEnd);
                tr.Text = "";
                GetSmartLibList();
            }
        }

        /// <summary>
        /// Dropping the grid selection means the next SaveSmartLibrary call gets no record id and
        /// stores a new entry. If a row was selected, this raises dgSmartLib_SelectionChanged,
        /// which expands the panel when it is collapsed.
        /// </summary>
        private void ClearLibrary()
        {
            var tr = new TextRange(rteLibrary.Document.ContentStart, rteLibrary.Document.ContentEnd);
            tr.Text = "";
            txtSmartLibKeyword.Text = "";
            dgSmartLib.SelectedItems.Clear();
        }

        /// <summary>
        /// Asks the data layer for entries matching the keyword, then filters the returned view by
        /// the private flag before binding. So the private filter works on the client side, after
        /// the query.
        /// </summary>
        public void GetSmartLibList()
        {
            var objSmartLib = new SmartLibrary();
            var objSmartLibM = new SmartLibraryM();

            objSmartLib.Keywords = txtSmartLibKeyword.Text;

            if (objSmartLibM.GetLibraryList(objSmartLib))
            {
                if (chkPrivateContent.IsChecked.ToBool())
                {
                    // Private and public entries are never listed together. Null IsPrivate counts
                    // as public.
                    objSmartLibM.dvData.RowFilter = "IsPrivate=1";
                }
                else
                {
                    objSmartLibM.dvData.RowFilter = "(IsPrivate is null or IsPrivate =0)";
                }
                dgSmartLib.ItemsSource = objSmartLibM.dvData;
            }
        }

        private void btnSaveSmartLib_Click(object sender, RoutedEventArgs e)
        {
            SaveSmartLibrary();
        }

        private void SaveSmartLibrary()
        {
            var tr = new TextRange(rteLibrary.Document.ContentStart, rteLibrary.Document.ContentEnd);
            if (txtSmartLibKeyword.Text.IsNotNullAndEmpty() && tr.Text.IsNotNullAndEmpty())
            {
                var objSmartLib = new SmartLibrary();
                var objSmartLibM = new SmartLibraryM();

                objSmartLib.Keywords = txtSmartLibKeyword.Text;
                objSmartLib.Content = tr.Text;
                // Private entries are stored encrypted and are decrypted again when selected in
                // dgSmartLib_SelectionChanged.
                if (chkIsPrivate.IsChecked.ToBool())
                {
                    objSmartLib.IsPrivate = true;
                    objSmartLib.Content = objSmartLib.Content.Encrypt();
                }
                // With a row selected, its first column becomes LibraryRecordId and the save
                // targets that entry. The success message below says "New entry added" in both
                // cases.
                if (dgSmartLib.SelectedItems.Count > 0)
                {
                    var drv = (DataRowView)dgSmartLib.SelectedItems[0];
                    objSmartLib.LibraryRecordId = drv[0].ToInt();
                }
                // This check runs after the content has already been encrypted into objSmartLib.
                // Returning here means nothing is saved for a user who has not unlocked.
                if (chkIsPrivate.IsChecked == true && !UserInfo.IsUserAuthenticated)
                {
                    MessageBox.Show("You are not authorized to save this as private content.");
                    // Calls the Lock button's handler directly, so the password window opens.
                    btnLock_Click(new object(), new RoutedEventArgs());
                    return;
                }
                // On success the keyword and editor are cleared and the list reloads under the
                // current private filter.
                if (objSmartLibM.SaveLibraryDetails(objSmartLib))
                {
                    ShowMsgInTaskBar("New entry added");
                    txtSmartLibKeyword.Text = "";
                    tr.Text = "";
                    GetSmartLibList();
                }
                else
                {
                    ShowMsgInTaskBar(objSmartLibM.ActionMsg);
                }
            }
            else
            {
                MessageBox.Show("nothing to do dear!!!!....");
            }
        }

        private void chkPrivateContent_Click(object sender, RoutedEventArgs e)
        {
            // Users who are not authenticated get the password window. The checks below run after
            // it closes, because ShowDialog blocks until then.
            if (UserInfo.IsUserAuthenticated)
            {
                GetSmartLibList();
            }
            else
            {
                showPwdWindow("");
            }
            // If authentication did not succeed, the "Private" filter is unticked, so private
            // entries stay hidden.
            if (!UserInfo.IsUserAuthenticated)
            {
                chkPrivateContent.IsChecked = false;
            }
            if (chkPrivateContent.IsChecked == false)
            {
                // Unticking the filter also unticks "save as private" and clears the editor and
                // keyword, so any decrypted text that was showing is removed.
                chkIsPrivate.IsChecked = false;
                ClearLibrary();
                GetSmartLibList();
            }
            else
            {
                // With the private list showing, new saves default to private, so they are
                // encrypted.
                chkIsPrivate.IsChecked = true;
            }

            // The Lock and Unlock buttons follow the login state that results from the steps
            // above.
            ShowLockControls(UserInfo.IsUserAuthenticated);
        }

        private void btnLock_Click(object sender, RoutedEventArgs e)
        {
            showPwdWindow("");
        }

        private void showPwdWindow(string param)
        {
            // If a password window is already active, it is brought to the front and given the
            // current stored password, instead of opening a second one.
            if (pw != null && pw.IsActive)
            {
                pw.OldPwd = UserInfo.OldPwd;
                pw.Activate();
                return;
            }
            // A non-empty param is passed to PasswordWindow's constructor. ShowDialog then blocks
            // until that window closes.
            if (param.IsNotNullAndEmpty())
            {
                pw = new PasswordWindow(param);
            }
            else
                pw = new PasswordWindow();
            pw.OldPwd = UserInfo.OldPwd;
            pw.ShowDialog();
        }

        /// <summary>
        /// Drops the login: hides Unlock, shows Lock, unticks the private filter, clears the editor
        /// and keyword, and reloads the list, which is public-only again.
        /// </summary>
        private void btnUnlock_Click(object sender, RoutedEventArgs e)
        {
            ShowLockControls(false);
            UserInfo.IsUserAuthenticated = false;
            chkPrivateContent.IsChecked = false;
            var tr = new TextRange(rteLibrary.Document.ContentStart, rteLibrary.Document.ContentEnd);
            tr.Text = "";
            txtSmartLibKeyword.Text = "";
            GetSmartLibList();
        }

        /// <summary>
        /// Called with "success" once the password is accepted. Any other flag only closes the
        /// window.
        /// </summary>
        public void ValidUser(string flag)
        {
            if (pw != null && pw.IsActive)
            {
                pw.Close();
                pw = null;
            }
            // On success only the list reloads. Unlike SmartLibPwdConfirmed, this does not tick
            // the private filter, so the public list stays shown until the user ticks it.
            if (flag == "success")
            {
                ShowLockControls(true);
                UserInfo.IsUserAuthenticated = true;
                GetSmartLibList();
            }
        }

        /// <summary>
        /// true means logged in and shows Unlock; false shows Lock. Exactly one of the two is
        /// visible. Hidden keeps each button's layout space.
        /// </summary>
        private void ShowLockControls(bool flag)
        {
            if (!flag)
            {
                btnLock.Visibility = Visibility.Visible;
                btnUnlock.Visibility = Visibility.Hidden;
            }
            else
            {
                btnLock.Visibility = Visibility.Hidden;
                btnUnlock.Visibility = Visibility.Visible;
            }
        }

        private void btnTagCloud_Click(object sender, RoutedEventArgs e)
        {
            ShowMsgInTaskBar("Loading...");
            // The dialog blocks until it closes. TagsCloudWindowOpened clears the "Loading..."
            // text with an empty message and ignores its flag.
            var tagsCloud = new TagsCloud();
            tagsCloud.ShowDialog();
        }

        public void TagsCloudWindowOpened(string flag)
        {
            ShowMsgInTaskBar("");
        }

        /// <summary>
        /// Closes the password window, marks the user as logged in and ticks the private filter, so
        /// the reload lists only private entries.
        /// </summary>
        public void SmartLibPwdConfirmed()
        {
            if (pw != null && pw.IsActive)
            {
                pw.Close();
                pw = null;
            }
            UserInfo.IsUserAuthenticated = true;
            chkPrivateContent.IsChecked = true;
            GetSmartLibList();
            ShowLockControls(true);
        }

        private void dgSmartLib_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        #endregion

        #region Options

        /// <summary>
        /// Reloads the board for the newly picked day and writes that date into status item 1 with
        /// Declarations.DateFormat.
        /// </summary>
        private void calOptions_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            GetTaskBoardEntries();
            ShowStatusBarText(
                              1,
                              "Today: " + calOptions.SelectedDate.ToDateTime().ToString(Declarations.DateFormat));
            ShowMsgInTaskBar("Current Day Changed");
        }

        /// <summary>
        /// Sets the flag before saving again, so SaveDashboardSettings takes the branch that stores
        /// the typed password without comparing it.
        /// </summary>
        public void ConfirmedOldPwd()
        {
            OldPwdConfirmed = true;
            SaveDashboardSettings();
        }

        /// <summary>
        /// Name and email are always placed in the settings object. A typed password adds
        /// NewPassword only after the checks pass. When no password is stored yet, any password of
        /// five or more characters is accepted straight away. If IsInArray does not match the
        /// stored one, nothing is saved and the method returns false. Once the old password is
        /// confirmed, ConfirmedOldPwd calls back in, and the last branch stores the new password
        /// and closes pw.
        /// </summary>
        private bool SaveDashboardSettings()
        {
            var boolSuccess = true;
            var boolSaved = false;
            var objSettings = new Settings();
            var _objMyDashboardM = new MyDashboardM();

            objSettings.YourName = txtYourName.Text;
            objSettings.YourEmail = txtYourEmailId.Text;
            // An empty password box leaves NewPassword unset, so only the name and email are
            // saved.
            if (txtOldPwd.Password.IsNotNullAndEmpty())
            {
                // A new password needs at least 5 characters. A shorter one shows a warning, but
                // the other settings are still saved without a password change.
                if (txtOldPwd.Password.Length < 5)
                {
                    MessageBox.Show("plz key-in 5 letters atleast...!!!");
                }
                else if (!OldPwdConfirmed && UserInfo.OldPwd.IsNotNullAndEmpty())
                {
                    if (!txtOldPwd.Password.IsInArray(UserInfo.OldPwd))
                    {
                        boolSuccess = false;
                        // If the typed text does not match the stored password, saving is held
                        // back and the old password is asked for in a separate window.
                        pw = new PasswordWindow("OLD_PWD");
                        pw.OldPwd = UserInfo.OldPwd;
                        pw.ShowDialog();
                    }
                    else
                    {
                        objSettings.NewPassword = txtOldPwd.Password;
                        UserInfo.OldPwd = txtOldPwd.Password;
                    }
                }
                else
                {
                    objSettings.NewPassword = txtOldPwd.Password;
                    UserInfo.OldPwd = txtOldPwd.Password;
                    if (pw != null)
                    {
                        pw.Close();
                        pw = null;
                    }
                }
            }
            if (boolSuccess)
            {
                if (_objMyDashboardM.SaveSettings(objSettings))
                {
                    ShowMsgInTaskBar("Options Saved");
                    boolSaved = true;
                }
                else
                {
                    ShowMsgInTaskBar(_objMyDashboardM.ActionMsg);
                }
                // Clears the confirmation so the next password change must be confirmed again.
                OldPwdConfirmed = false;
            }
            return boolSaved;
        }

        /// <summary>
        /// The backup path is required only when the backup box is ticked. After a successful save,
        /// LoadDefaults reloads the fields, so the window title follows the saved name.
        /// </summary>
        private void btnSaveSettings_Click(object sender, RoutedEventArgs e)
        {
            var boolValidation = true;
            if (chkDBBackup.IsChecked.ToBool() && !txtBackupPath.Text.IsNotNullAndEmpty())
            {
                MessageBox.Show("Database Backup Path is required.");
                txtBackupPath.Focus();
                boolValidation = false;
            }
            if (boolValidation)
            {
                if (SaveDashboardSettings())
                {
                    OldPwdConfirmed = false;
                    LoadDefaults();
                }
                // The backup runs even when the settings save failed. A failed backup shows its
                // cause, which TakeDBBackup takes from MyDashboardM.ActionMsg.
                if (chkDBBackup.IsChecked.ToBool() && TakeDBBackup())
                {
                    ShowMsgInTaskBar("Database backup taken successfully.");
                    chkDBBackup.IsChecked = false;
                    txtBackupPath.Text = "";
                    // Calls the checkbox handler to disable the path controls again, now that the
                    // box is unticked in code.
                    chkDBBackup_Click(new object(), new RoutedEventArgs());
                }
                else if (chkDBBackup.IsChecked.ToBool())
                {
                    // TakeDBBackup has just copied the data layer's failure text into ActionMsg.
                    ShowMsgInTaskBar(ActionMsg);
                }
            }
        }

        #endregion

        #region General

        /// <summary>
        /// SelectionChanged is a routed event that bubbles up, so this handler also runs when a
        /// grid or combo inside a tab changes its selection. The checks below only read which tab
        /// is selected. The null checks cover events raised while InitializeComponent is still
        /// connecting named elements.
        /// </summary>
        private void tabControl1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Staying on the library tab keeps the panel expanded. Switching to any other tab
            // collapses it if it was open.
            if (tabSmartLib != null && tabSmartLib.IsSelected)
            {
                return;
            }
            if (tabSmartLib != null && SmartLibTabActive)
            {
                ToggleSLPanel();
            }
        }

        /// <summary>
        /// The label and path box are enabled only while the backup box is ticked.
        /// </summary>
        private void chkDBBackup_Click(object sender, RoutedEventArgs e)
        {
            if (chkDBBackup.IsChecked.ToBool())
            {
                lblBackupPath.IsEnabled = true;
                txtBackupPath.IsEnabled = true;
            }
            else
            {
                lblBackupPath.IsEnabled = false;
                txtBackupPath.IsEnabled = false;
            }
        }

        /// <summary>
        /// Returns true only when DBBackup succeeds. On a false result or an exception, ActionMsg
        /// takes MyDashboardM's message for btnSaveSettings_Click to show, and the exception itself
        /// is only logged.
        /// </summary>
        private bool TakeDBBackup()
        {
            var boolBackupStatus = false;
            var _myDashboardM = new MyDashboardM();
            try
            {
                if (_myDashboardM.DBBackup(txtBackupPath.Text))
                {
                    boolBackupStatus = true;
                }
                else
                {
                    ActionMsg = _myDashboardM.ActionMsg;
                }
            }
            catch (Exception exception)
            {
                Logger.Log(exception.ToString());
                ActionMsg = _myDashboardM.ActionMsg;
            }
            return boolBackupStatus;
        }

        #endregion

        #region Events

        private void window_Activated(object sender, EventArgs e)
        {
        }

        private void window_Deactivated(object sender, EventArgs e)
        {
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The notes are saved before the tab name is stored. RegistryEntry swallows its own
        /// errors, so closing goes on even if the registry write fails.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Notes are saved on close regardless of the autosave timer, so edits made since the
            // last tick are kept.
            SaveToDoNotes();
            ShowMsgInTaskBar("exiting... ");
            RegistryEntry();
        }

        /// <summary>
        /// CreateSubKey opens the application's key under HKCU\Software for writing, creating it if
        /// needed. If no tab is selected, the cast result is null, reading Name throws, and the
        /// empty catch ignores it.
        /// </summary>
        private void RegistryEntry()
        {
            try
            {
                // The last open tab is stored by its control name under HKCU and restored at
                // startup by GetLastTab.
                var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\QuaroLin\");
                var tabName = ((TabItem)tabControl1.SelectedItem).Name;
                key.SetValue("RecentlyOpenedTab", tabName);
                key.Close();
            }
            catch (Exception)
            {
            }
        }

        private string GetRegistry(string Keystring)
        {
            var returnValue = "";
            try
            {
                var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\QuaroLin\");
                var tabName = ((TabItem)tabControl1.SelectedItem).Name;
                // GetValue returns null when the name is absent, and ToStringFromObject converts
                // that result.
                returnValue = key.GetValue(Keystring).ToStringFromObject();
                key.Close();
            }
            catch (Exception)
            {
                // The exception is rethrown unchanged to GetLastTab, which rethrows it in turn.
                throw;
            }
            return returnValue;
        }

        private void GetLastTab()
        {
            try
            {
                var tabName = GetRegistry("RecentlyOpenedTab");
                // FindName looks up the saved control name. A missing or unknown name gives null,
                // which leaves no tab selected.
                tabControl1.SelectedItem = (TabItem)tabControl1.FindName(tabName);
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion

        #region TaskBar Notification Handlers & Stuffs

        private void ShowMsgInTaskBar(string msg)
        {
            // Plain messages use the normal colour, but the error flag is only cleared when a
            // message expires. A normal message posted while an earlier error is still showing is
            // therefore also drawn OrangeRed.
            ShowMsgInTaskBar(msg, false);
        }

        private void ShowMsgInTaskBar(string msg, bool IsError)
        {
            if (IsError)
            {
                // The flag is set here but never cleared here. Only TaskBarNotificationTimer_Tick
                // resets it.
                IsErrorMsg = true;
            }
            // Restarting the timer and resetting the counter gives each new message the full
            // display time, even if an older message was still showing.
            TaskBarNotificationTimer.Start();
            TaskBarNotificationCounter = 0;
            ShowStatusBarText(0, msg);
        }

        private void TaskBarNotificationTimer_Tick(object sender, EventArgs e)
        {
            TaskBarNotificationCounter++;
            // The timer ticks once a second, so a message is cleared after
            // _TaskBarNotificationShowTime ticks, about 10 seconds. The check is for equality, so
            // the counter must be reset to 0 whenever the timer starts again.
            if (TaskBarNotificationCounter == _TaskBarNotificationShowTime)
            {
                // Resets the error flag so the next message is shown in gray unless it is marked
                // as an error again.
                IsErrorMsg = false;
                ShowStatusBarText(0, "");
                TaskBarNotificationTimer.Stop();
            }
        }

        #endregion

        #region Running Title Bar

        private void LoadRunningTitles()
        {
        }

        /// <summary>
        /// While BoolShowingRunningTitle is false, each tick calls ShowRunningTitle. Once it is
        /// true, the next tick clears it and stops the updater.
        /// </summary>
        private void RunningTitleUpdater_Tick(object sender, EventArgs e)
        {
            if (!BoolShowingRunningTitle)
            {
                ShowRunningTitle();
            }
            else
            {
                BoolShowingRunningTitle = false;
                RunningTitleUpdater.Stop();
            }
        }

        private void ShowRunningTitle()
        {
        }

        private void CommonThreadActivator_Tick(object sender, EventArgs e)
        {
        }

        #endregion
    }
}
