/*
 * Runs the host's main window, which connects the controls to an InGameHostViewModel that talks to
 * a separate in-game service and an overlay window. The constructor follows a fixed order: it
 * reads localized text, locates the data directory, loads supported games, attaches handlers for
 * service notifications and controls, restores saved settings, and only then starts the service
 * and overlay. Each user action is forwarded to the view model as an async call, and failures
 * either show a WarningWindow or are written to Trace. Two WarningWindow fields are shared by
 * every handler, so only the most recent dialog of each kind can be reached through a field.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;
using InGameCommonLibrary;
using InGameHostLibrary;
using System.Management;

namespace InGameHost
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Created in the constructor and used by every handler; OnClosing checks it for null
        /// because the constructor can return before it is assigned.
        /// </summary>
        private InGameHostViewModel hostViewModel;

        // Warning Dialog    
        private WarningWindow WarningDialog;
        /// <summary>
        /// Kept apart from WarningDialog so that a later overlay visibility notification with a
        /// non-zero value can close this particular dialog.
        /// </summary>
        private WarningWindow ManualHideOverlayWarningDialog;

        // Language Support
        private string QuitGameBeforeServiceOn1Text ;
        /// <summary>
        /// These strings are filled from window resources in the constructor, after
        /// InitializeComponent, and are used as the message text of WarningWindow; FindResource
        /// throws if a key is missing.
        /// </summary>
        private string QuitGameBeforeServiceOn2Text ;
        private string SelectVideoBeforeServiceOnText ;
        private string ServiceOnFailedText ;
        private string UrlVerifyFailedText ;
        private string VideoIsExistedText ;
        private string OverlayWindowWasHideText ;
        private string AppUpdateIsAvailableText ;
        private string FileUpdateIsInterruptedText ;
        private string FileUpdateIsCompletedText ;
        private string FlashPlayerNotFoundText ;
        private string FlashPlayerTooOldText ;
        private string WindowsUpdateFlashPlayerText ;

        /// <summary>
        /// Set by loadUISettings when no saved settings load, and read later in OnSourceInitialized
        /// to open the help window; this depends on the constructor running before the window
        /// source exists.
        /// </summary>
        private bool isFirstTimeStartup = false;

        public MainWindow()
        {
            // When this is a second instance, the constructor returns before InitializeComponent,
            // so the window has no content, no handlers and a null hostViewModel.
            if (App.IsDuplicateStartup)
            {
                return;
            }

            InitializeComponent();

            //load language 
            QuitGameBeforeServiceOn1Text = (string)this.FindResource("QuitGameBeforeServiceOn1Text");
            QuitGameBeforeServiceOn2Text = (string)this.FindResource("QuitGameBeforeServiceOn2Text");
            SelectVideoBeforeServiceOnText = (string)this.FindResource("SelectVideoBeforeServiceOnText");
            ServiceOnFailedText = (string)this.FindResource("ServiceOnFailedText");
            UrlVerifyFailedText = (string)this.FindResource("UrlVerifyFailedText");
            VideoIsExistedText = (string)this.FindResource("VideoIsExistedText");
            OverlayWindowWasHideText = (string)this.FindResource("OverlayWindowWasHideText");
            AppUpdateIsAvailableText = (string)this.FindResource("AppUpdateIsAvailableText");
            FileUpdateIsInterruptedText = (string)this.FindResource("FileUpdateIsInterruptedText");
            FileUpdateIsCompletedText = (string)this.FindResource("FileUpdateIsCompletedText");
            FlashPlayerNotFoundText = (string)this.FindResource("FlashPlayerNotFoundText");
            FlashPlayerTooOldText = (string)this.FindResource("FlashPlayerTooOldText");
            WindowsUpdateFlashPlayerText = (string)this.FindResource("WindowsUpdateFlashPlayerText");

            App.CurrentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase).Replace(@"file:\", "");
            // Searches every subdirectory; the first match found sets InGameDirectory, and if none
            // exists InGameDirectory keeps whatever value it had.
            var files = Directory.GetFiles(App.CurrentDirectory, "Supports.xml", SearchOption.AllDirectories);
            if (files != null && files.Length > 0)
            {
                App.InGameDirectory = Path.GetDirectoryName(files[0]);               
            }

            // view model and event handle
            try
            {
                // Only a missing file or a failed load ends the app here; any other exception
                // thrown while loading is not caught by this block.
                hostViewModel = new InGameHostViewModel();
                hostViewModel.LoadSupportedGameCollection();

            }catch(System.IO.FileNotFoundException )
            {
                System.Windows.MessageBox.Show("Fatal error! Can not found important file!", "Dragon Eye will be shutdown");
                Application.Current.Shutdown();
                // Returning here leaves every handler below unattached, so the window does nothing
                // until shutdown completes.
                return;
            }catch(System.IO.FileLoadException )
            {
                System.Windows.MessageBox.Show("Fatal error! Supported file reading failed!", "Dragon Eye will be shutdown");
                Application.Current.Shutdown();
                return;
            }

            // The view model passes the new volume as a boxed int in sender; setting the slider
            // raises ValueChanged, so a changed value is also sent back through
            // SendOverlaySettingsAsync.
            hostViewModel.OnOverlayVolumeChangedFromService += (sender, e) => { this.VolumeSlider.Value = (int)sender ; } ;
            hostViewModel.OnOverlayVisibleChangedFromService += (sender, e) => {
                // A value of 0 brings the main window forward and opens a modal warning; any other
                // value closes that warning if it is still open.
                if ((int)sender == 0 ) {
                    var hwndSource = PresentationSource.FromVisual(this) as System.Windows.Interop.HwndSource;
                    if (hwndSource != null && hwndSource.Handle != IntPtr.Zero)
                    {
                        InGameCommonLibrary.Native.ShowWindowAsync(hwndSource.Handle, 1); //SW_SHOWNORMAL
                        InGameCommonLibrary.Native.SetForegroundWindow(hwndSource.Handle);
                    }
                    this.ManualHideOverlayWarningDialog = new WarningWindow(OverlayWindowWasHideText, false,null,null);
                    this.ManualHideOverlayWarningDialog.Owner = this;
                    // ShowDialog blocks inside this handler until the dialog closes, either by the
                    // user or by a later non-zero notification that calls Close on it.
                    this.ManualHideOverlayWarningDialog.ShowDialog();
                }else
                {
                    if (this.ManualHideOverlayWarningDialog != null)
                    {
                        this.ManualHideOverlayWarningDialog.Close();
                        this.ManualHideOverlayWarningDialog = null;
                    }
                }
            };

            hostViewModel.OnAppUpdateStateChangedFromService += (sender, e) => {

                // State 14 unchecks the service box first, which raises the Unchecked handler and
                // sends a service stop request before the warning appears.
                if ((int)sender == 14)
                {
                    ServiceEnabledCheckBox.IsChecked = false;
                    this.WarningDialog = new WarningWindow(FileUpdateIsInterruptedText, true, null, null);
                    this.WarningDialog.Owner = this;
                    this.WarningDialog.ShowDialog();
                }

                if ((int)sender == 16)
                {
                    this.WarningDialog = new WarningWindow(FileUpdateIsCompletedText, true, null, null);
                    this.WarningDialog.Owner = this;
                    this.WarningDialog.ShowDialog();
                }
            };

            hostViewModel.OnEnvironmentNotifyFromService += (sender, e) => {

                // Version 6.2 or 6.3 counts as isWin8, version 10.0 sets isWinHigher, and 6.1 or
                // lower leaves both false, which selects the plug-in website branch.
                var isWin8 = (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor > 1);
                var isWinHigher = (Environment.OSVersion.Version.Major > 6);

                //  index indicated what environment need warning
                //
                //  0   - Flash Player plug-in does not exist
                //  1   - Flash Player is too old 
                //  2   - DirectX end-user runtime components issue

                if ((int)sender == 0)
                {
                    if (isWin8)
                    {
                        // On the isWin8 branch the update link is built from the system folder
                        // path plus a rundll32 command line.
                        this.WarningDialog = new WarningWindow(WindowsUpdateFlashPlayerText, true, "Windows Update", new Uri(System.Environment.GetFolderPath(Environment.SpecialFolder.System) + "/rundll32.exe url.dll,FileProtocolHandler wuapp.exe"));
                    }
                    else if (isWinHigher)
                    {
                        this.WarningDialog = new WarningWindow(WindowsUpdateFlashPlayerText, false, "Windows Update", new Uri("ms-settings:windowsupdate"));
                    }else
                    {
                        this.WarningDialog = new WarningWindow(FlashPlayerNotFoundText, false, "Adobe Flash Player website", new Uri("https://helpx.adobe.com/flash-player.html"));
                    }

                    this.WarningDialog.Owner = this;
                    this.WarningDialog.ShowDialog();

                    //no way to go
                    Application.Current.Shutdown();
                }

                if ((int)sender == 1)
                {
                    if (isWin8)
                    {
                        this.WarningDialog = new WarningWindow(WindowsUpdateFlashPlayerText, true, "Windows Update", new Uri(System.Environment.GetFolderPath(Environment.SpecialFolder.System) + "/rundll32.exe url.dll,FileProtocolHandler wuapp.exe"));
                    }
                    else if (isWinHigher)
                    {
                        this.WarningDialog = new WarningWindow(WindowsUpdateFlashPlayerText, true, "Windows Update", new Uri("ms-settings:windowsupdate"));
                    }
                    else
                    {
                        this.WarningDialog = new WarningWindow(FlashPlayerTooOldText, true, "Adobe Flash Player website", new Uri("https://helpx.adobe.com/flash-player.html"));
                    }
                    
                    this.WarningDialog.Owner = this;
                    this.WarningDialog.ShowDialog();
                }

                if ((int)sender == 2)
                {
                    // This message is a literal string, not one of the localized resource texts
                    // loaded above.
                    this.WarningDialog = new WarningWindow("Please install Microsoft DirectX end-user runtime before using Dragon Eye!", false, "Microsoft Download Center", new Uri("http://www.microsoft.com/download/details.aspx?id=8109"));
                    this.WarningDialog.Owner = this;
                    this.WarningDialog.ShowDialog();
                    //no way to go
                    Application.Current.Shutdown();
                }
            };

            // Binding to the view model's collection means view indexes match collection indexes,
            // which the add handler relies on when it selects an existing item.
            LiveStreamView.ItemsSource = hostViewModel.LiveStreamCollection;

            // A 32-bit process on a 64-bit OS shows, for example, "OS64:True Proc64:False
            // PtrSize:4".
            DebugTextBlock.Text = "OS64:" + System.Environment.Is64BitOperatingSystem.ToString() +
                                         " Proc64:" + System.Environment.Is64BitProcess.ToString() +
                                         " PtrSize:" + IntPtr.Size.ToString();

            CloseButton.Click += (sender, e) => { Application.Current.Shutdown(); };
            MinimizeButton.Click += (sender, e) => { this.WindowState = WindowState.Minimized; };
            // DragMove lets the custom title area move the window while the left button is held.
            TitleThumb.PreviewMouseLeftButtonDown += (sender, e) => { DragMove(); };
            ShowHelpButton.Click += (sender, e) => { this.showHelpWindow(); };

            ServiceEnabledCheckBox.Checked += (sender, e) =>
            {
                // Checking the box runs two guards in turn; each one unchecks the box again, which
                // raises the Unchecked handler and sends a stop request, and then shows a warning.
                if (!hostViewModel.IsInGameProcessReady() )
                {
                    this.ServiceEnabledCheckBox.IsChecked = false;
                    this.WarningDialog = new WarningWindow(ServiceOnFailedText, false, null, null);
                    this.WarningDialog.Owner = this;
                    this.WarningDialog.ShowDialog();
                    return;
                }

                if (LiveStreamView.Items.Count == 0  )
                {
                    this.ServiceEnabledCheckBox.IsChecked = false;
                    this.WarningDialog = new WarningWindow(SelectVideoBeforeServiceOnText, false, null, null);
                    this.WarningDialog.Owner = this;
                    this.WarningDialog.ShowDialog();
                    return;
                }

                // With no selection, the first stream is chosen; this happens before the
                // SelectionChanged handler is attached, so it does not send a URL on its own.
                if (LiveStreamView.SelectedIndex == -1)
                {
                    LiveStreamView.SelectedIndex = 0;
                }

                // The handler is attached on every check and detached on every uncheck, so
                // selection changes are forwarded to the overlay only while the service is on.
                this.LiveStreamView.SelectionChanged += LiveStreamView_SelectionChanged;

                var liveStream = LiveStreamView.SelectedItem as LiveStream;
                // The continuation runs on the UI thread through
                // FromCurrentSynchronizationContext, which is what allows it to show a dialog and
                // change the checkbox.
                hostViewModel.SendServiceStartAsync(liveStream).ContinueWith(antecedent =>
                {
                    if (!antecedent.Result)
                    {
                        this.WarningDialog = new WarningWindow(ServiceOnFailedText, false, null, null);
                        this.WarningDialog.Owner = this;
                        this.WarningDialog.ShowDialog();
                        this.ServiceEnabledCheckBox.IsChecked = false;
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());

            };

            ServiceEnabledCheckBox.Unchecked += (sender, e) =>
            {
                this.LiveStreamView.SelectionChanged -= LiveStreamView_SelectionChanged;

                // No scheduler is given here, so this continuation runs on a pool thread and only
                // writes to Trace.
                hostViewModel.SendServiceStopAsync().ContinueWith(antecedent =>
                {
                    if (!antecedent.Result)
                    {
                        Trace.WriteLine("fail to stop in game service");
                    }
                });

            };

            LiveStreamAddTextBox.GotFocus += (sender, e) =>
            {
                // The TextBlock acts as a hint placed over the text box; it dims while the box has
                // focus and hides once the text is not blank.
                LiveStreamAddTextBlock.Opacity = 0.5;
            };

            LiveStreamAddTextBox.LostFocus += (sender, e) =>
            {
                LiveStreamAddTextBlock.Opacity = 1.0;
            };

            LiveStreamAddTextBox.TextChanged += (sender, e) =>
            {
                if (!string.IsNullOrWhiteSpace(LiveStreamAddTextBox.Text))
                {
                    LiveStreamAddTextBlock.Visibility = Visibility.Hidden;
                }
                else
                {
                    LiveStreamAddTextBlock.Visibility = Visibility.Visible;
                }
            };

            LiveStreamAddButton.Click += async (sender, e) =>
            {
                // Leading and trailing spaces are trimmed, so a URL made only of whitespace is
                // ignored.
                var url = this.LiveStreamAddTextBox.Text.Trim();
                
                if (url.Length > 0 )
                {
                    try
                    {
                        // The view model returns -1 when it adds a new stream, or otherwise the
                        // index of the matching existing stream, and it throws ArgumentException
                        // when the URL fails verification.
                        var existingIndex = await hostViewModel.AddLiveStreamFromUrlAsync(url);
                        if (existingIndex != -1)
                        {
                            this.WarningDialog = new WarningWindow(VideoIsExistedText, false, null, null);
                            this.WarningDialog.Owner = this;
                            this.WarningDialog.ShowDialog();

                            // The existing item is selected and scrolled into view; if the service
                            // is on, this selection also sends its URL through
                            // LiveStreamView_SelectionChanged.
                            this.LiveStreamView.SelectedItem = this.LiveStreamView.Items[existingIndex];
                            this.LiveStreamView.ScrollIntoView(this.LiveStreamView.SelectedItem);
                        }else
                        {
                            this.LiveStreamAddTextBox.Text = "";

                            // A count of 1 after adding means the list was empty before, so the
                            // new stream becomes the selection.
                            if(this.LiveStreamView.Items.Count == 1)
                            {
                                LiveStreamView.SelectedIndex = 0;
                            }
                        }
                    }
                    catch (ArgumentException )
                    {
                        this.WarningDialog = new WarningWindow(UrlVerifyFailedText, false, null, null);
                        this.WarningDialog.Owner = this;
                        this.WarningDialog.ShowDialog();
                    }
                }
            };

            // SelectionChanged does not fire when the user clicks an item that is already
            // selected, so this preview handler resends that item's URL; it runs whether or not
            // the service box is checked.
            LiveStreamView.PreviewMouseDown += async (object sender, MouseButtonEventArgs e) =>
            {
                ListView view = sender as ListView;
                // A press on a button inside a row, such as the delete button, is left to that
                // button's own Click handler.
                Button button = FindVisualChildren<Button>(view, e);

                //click on button , return
                if (button != null)
                {
                    return;
                }

                var item = FindVisualChildren<ListViewItem>(view, e);

                // IsSelected is read before the click changes the selection, so a first click on
                // an unselected row is handled by SelectionChanged, not here.
                if (item != null && item.IsSelected)
                {
                    var selected = item.Content as LiveStream;
                    if (selected == null)
                    {
                        return;
                    }

                    try
                    {
                        await hostViewModel.SendOverlayVideoUrlAsync(selected);
                    }catch(Exception)
                    {
                        this.WarningDialog = new WarningWindow(ServiceOnFailedText, false, null, null);
                        this.WarningDialog.Owner = this;
                        this.WarningDialog.ShowDialog();
                    }

                }
            };

            VolumeSlider.ValueChanged += (sender, e) =>
            {
                hostViewModel.SendOverlaySettingsAsync("volume", (int)VolumeSlider.Value).ContinueWith(antecedent =>
                {
                    if (!antecedent.Result)
                    {
                        Trace.WriteLine("fail to change overlay volume");
                    }
                });
            };

            // One handler serves all size buttons; the button's Tag holds its numeric code, so a
            // Tag of "2" sends size 2.
            RoutedEventHandler radioButtonSize = (sender, e) =>
            {
                var tag = sender is RadioButton ? ((RadioButton)sender).Tag as string : "";
                var size = int.Parse(tag);
                hostViewModel.SendOverlaySettingsAsync("size", size).ContinueWith(antecedent =>
                {
                    if (!antecedent.Result)
                    {
                        Trace.WriteLine("fail to change overlay size");
                    }
                });
            };
            // The three size buttons correspond to the OverlaySize values 0, 1 and 2 restored in
            // loadUISettings.
            SizeWQVGAButton.Checked += radioButtonSize;
            SizeHVGAWButton.Checked += radioButtonSize;
            SizeWVGAButton.Checked += radioButtonSize;

            RoutedEventHandler radioButtonLocId = (sender, e) =>
            {
                var tag = sender is RadioButton ? ((RadioButton)sender).Tag as string : "";
                var locId = int.Parse(tag);
                hostViewModel.SendOverlaySettingsAsync("locid", locId).ContinueWith(antecedent =>
                {
                    if (!antecedent.Result)
                    {
                        Trace.WriteLine("fail to change overlay location");
                    }
                }); 
            };
            // There is no button for location 4, matching the location values that loadUISettings
            // restores.
            LocId0Button.Checked += radioButtonLocId;
            LocId1Button.Checked += radioButtonLocId;
            LocId2Button.Checked += radioButtonLocId;
            LocId3Button.Checked += radioButtonLocId;
            LocId5Button.Checked += radioButtonLocId;
            LocId6Button.Checked += radioButtonLocId;
            LocId7Button.Checked += radioButtonLocId;
            LocId8Button.Checked += radioButtonLocId;

            TransSlider.ValueChanged += (sender, e) =>
            {
                // The slider shows transparency while the overlay expects opacity, so a slider
                // value of 30 sends an alpha of 70.
                int alpha = 100 - (int)TransSlider.Value;

                hostViewModel.SendOverlaySettingsAsync("alpha", alpha).ContinueWith(antecedent =>{
                    if (!antecedent.Result)
                    {
                            Trace.WriteLine("fail to change overlay alpha");
                    }
                });
            };

            // Restoring the settings after the handlers are attached means each value that changes
            // a control is also sent to the overlay, while the list selection made here sends
            // nothing because SelectionChanged is not yet attached.
            loadUISettings();

            // start in game service and overlay window
            try
            {
                // The service must start before the overlay window; a Win32Exception from either
                // call is shown as the access-control message, and any other exception as the
                // general failure text.
                hostViewModel.StartupInGameService();
                hostViewModel.StartupOverlayWindow();
            }
            catch (Win32Exception )
            {
                this.WarningDialog = new WarningWindow("You must allow Dragon Eye service to work through User Access Control!", false, null, null);
                // These dialogs have no Owner, so CenterScreen is used to position them.
                this.WarningDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                this.WarningDialog.ShowDialog();
                Application.Current.Shutdown();
                return;
            }
            catch (Exception )
            {
                this.WarningDialog = new WarningWindow(ServiceOnFailedText, false, null, null);
                this.WarningDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                this.WarningDialog.ShowDialog();
                Application.Current.Shutdown();
                return;
            }
            // When the in-game process reports ready, the window comes to the front and the
            // checkbox copies ServiceEnabled; setting it to true raises the Checked handler, which
            // runs its guards and then starts the service with the selected stream.
            hostViewModel.WaitInGameProcessStartupAsync().ContinueWith(antecedent =>
            {
                if (antecedent.Result)
                {
                    var hwndSource = PresentationSource.FromVisual(this) as System.Windows.Interop.HwndSource;
                    if (hwndSource != null && hwndSource.Handle != IntPtr.Zero)
                    {
                        InGameCommonLibrary.Native.ShowWindowAsync(hwndSource.Handle, 1); //SW_SHOWNORMAL
                        InGameCommonLibrary.Native.SetForegroundWindow(hwndSource.Handle);
                    }

                    if (hostViewModel.ServiceEnabled == 1)
                    {
                        ServiceEnabledCheckBox.IsChecked = true;
                    }
                    else
                    {
                        ServiceEnabledCheckBox.IsChecked = false;
                    }
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Restores the stream list, volume, size, location and transparency from the view model;
        /// it is called once, from the constructor.
        /// </summary>
        private void loadUISettings()
        {
            var configLoadingResult = hostViewModel.LoadInGameSettings();

            // A false result marks the first run, which loads the default stream list instead of
            // the user's saved list.
            if (configLoadingResult == false )
            {
                //first time startup
                isFirstTimeStartup = true;
            }

            var selectedIndex = -1;
            if (isFirstTimeStartup)
            {
                selectedIndex = hostViewModel.LoadLiveStreamCollectionFromDefault(null);
            }else
            {
                selectedIndex = hostViewModel.LoadLiveStreamCollectionFromUserSaved();
            }

            // An index of -1 leaves the list with no selection; the service checkbox handler later
            // falls back to the first item.
            if (selectedIndex != -1)
            {
                LiveStreamView.SelectedIndex = selectedIndex;
            }

            // volume setting
            this.VolumeSlider.Value = hostViewModel.OverlayVolume;

            // size setting
            if (hostViewModel.OverlaySize == 0)
            {
                SizeWQVGAButton.IsChecked = true;
            }else if (hostViewModel.OverlaySize == 1)
            {
                SizeHVGAWButton.IsChecked = true;
            }else if (hostViewModel.OverlaySize == 2)
            {
                SizeWVGAButton.IsChecked = true;
            }

            // location select
            if (hostViewModel.OverlayLocId == 0)
            {
                LocId0Button.IsChecked = true;
            }
            else if (hostViewModel.OverlayLocId == 1)
            {
                LocId1Button.IsChecked = true;
            }
            else if (hostViewModel.OverlayLocId == 2)
            {
                LocId2Button.IsChecked = true;
            }
            else if (hostViewModel.OverlayLocId == 3)
            {
                LocId3Button.IsChecked = true;
            }
            else if (hostViewModel.OverlayLocId == 5)
            {
                LocId5Button.IsChecked = true;
            }
            else if (hostViewModel.OverlayLocId == 6)
            {
                LocId6Button.IsChecked = true;
            }
            else if (hostViewModel.OverlayLocId == 7)
            {
                LocId7Button.IsChecked = true;
            }
            else if (hostViewModel.OverlayLocId == 8)
            {
                LocId8Button.IsChecked = true;
            }

            // alpha setting
            TransSlider.Value = 100 - hostViewModel.OverlayAlpha;
        }


        /// <summary>
        /// The window handle exists at this point, which is why the view model receives the window
        /// here rather than in the constructor; isFirstTimeStartup was already set by
        /// loadUISettings.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            this.hostViewModel.OnInitialized(this);

            if (isFirstTimeStartup)
            {
                this.showHelpWindow();
            }
        }

        /// <summary>
        /// Gives the view model a chance to act before the window closes, but only when the
        /// constructor actually created it.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (hostViewModel != null)
            {
                hostViewModel.OnClosing();
            }
            base.OnClosing(e);
        }

        /// <summary>
        /// The button's Tag carries the stream id, which is used to look up the stream; an id that
        /// is not found ends the handler without doing anything.
        /// </summary>
        private async void LiveStreamViewItemDeleteButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var button = (System.Windows.Controls.Button)sender;

            var removedItem = hostViewModel.GetLiveStream((string)button.Tag);
            if (removedItem == null)
            {
                return;
            }

            // Cloning deleted item because it may be the current item which running in game
            var removedItemClone = removedItem.Clone<LiveStream>();

            //when user delete item, just remove it from live stream collection 
            hostViewModel.RemoveLiveStream(removedItemClone.Id);

            // When the deleted stream was the selected one, or nothing is selected, the overlay is
            // sent the clone with an empty Url; setting Url on the clone leaves the original
            // object unchanged.
            var selectedItem = this.LiveStreamView.SelectedItem as LiveStream;
            if (selectedItem == null || removedItemClone.Id.Equals(selectedItem.Id) )
            {
                removedItemClone.Url = "";
                try
                {
                    await hostViewModel.SendOverlayVideoUrlAsync(removedItemClone);
                }
                catch (Exception)
                {
                    this.WarningDialog = new WarningWindow(ServiceOnFailedText, false, null, null);
                    this.WarningDialog.Owner = this;
                    this.WarningDialog.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Attached only while the service checkbox is checked; it sends the newly selected
        /// stream's URL to the overlay and shows a warning if sending throws.
        /// </summary>
        private async void LiveStreamView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A selection change that only removes items, such as a deletion or clearing the
            // selection, has nothing to send.
            if (e.AddedItems == null || e.AddedItems.Count == 0)
            {
                return;
            }

            ListView view = sender as ListView;
            var selected = view.SelectedItem as LiveStream;
            if (selected == null)
            {
                return;
            }

            try
            {
                await hostViewModel.SendOverlayVideoUrlAsync(selected);
            }
            catch (Exception)
            {
                this.WarningDialog = new WarningWindow(ServiceOnFailedText, false, null, null);
                this.WarningDialog.Owner = this;
                this.WarningDialog.ShowDialog();
            }
        }

        /// <summary>
        /// Opens the help window modally over the list of supported games, with its top-left corner
        /// aligned to MainGrid's top-left corner on screen.
        /// </summary>
        private void showHelpWindow()
        {
            // Create the window
            HelpWindow dlg = new HelpWindow(hostViewModel.SupportedGameCollection);

            // Configure the window placement
            // http://stackoverflow.com/questions/2118202/how-to-determine-absolute-position-of-an-element-on-wpf-page
            System.Windows.Point locationFromScreen = MainGrid.PointToScreen(new System.Windows.Point(0, 0));
            PresentationSource source = PresentationSource.FromVisual(MainGrid);
            // PointToScreen returns device pixels, but Left and Top use device-independent units;
            // at 150% scaling, a point at (300, 150) becomes (200, 100).
            locationFromScreen = source.CompositionTarget.TransformFromDevice.Transform(locationFromScreen);

            dlg.Owner = this;
            dlg.Left = locationFromScreen.X;
            dlg.Top = locationFromScreen.Y;

            // Open the dialog box modally 
            dlg.ShowDialog();
        }
    }

    public partial class MainWindow
    {
        /// <summary>
        /// Finds the visual children of dependency object.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="depObj">The dep obj.</param>
        /// <param name="e">The mouse event args.</param>
        /// <returns></returns>
        public static T FindVisualChildren<T>(System.Windows.DependencyObject depObj, MouseEventArgs e) where T : System.Windows.DependencyObject
        {
            // Searches depth first, testing each child before descending into it, and returns the
            // first element of type T that the hit test finds under the mouse position of the
            // event.
            if (depObj != null)
            {
                for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    System.Windows.DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(depObj, i);
                    // The position is taken relative to the child itself, so the hit test succeeds
                    // only when the pointer lies inside that child's own bounds.
                    if (child != null && child is T && System.Windows.Media.VisualTreeHelper.HitTest((System.Windows.UIElement)child, e.GetPosition((System.Windows.UIElement)child)) != null)
                    {
                        return (T)child;
                    }
                    T childItem = FindVisualChildren<T>(child, e);
                    if (childItem != null)
                    {
                        return childItem;
                    }
                }
            }
            // A null result, for example when the click falls on empty space in the list, tells
            // the callers that no element of that type was under the pointer.
            return null;
        }
    }
}
